using System;

/// <summary>
/// The running league event. eventLeagues holds the minimum score of each league and
/// topRewardAwardees how many players each reward tier of the top league pays. advanceRewards and
/// finalRewards are indexed by league - 1: what reaching the next league from that one pays, and
/// what the season's end pays in it (EventWindow's two reward rows).
/// </summary>
[Serializable]
public class EventInfo {

    public TextAndTitleConfig texts { get; set; }
    public int[] eventLeagues { get; set; }
    public int[] topRewardAwardees { get; set; }
    public BoostedUnit[] boostedUnits { get; set; }
    public CampaignReward[][] advanceRewards { get; set; }
    public CampaignReward[][] finalRewards { get; set; }
}

[Serializable]
public class TextAndTitleConfig {

    public string title { get; set; }
    public string text { get; set; }
}

/// <summary>
/// A unit boosted during the event, named by its tile name.
/// </summary>
[Serializable]
public class BoostedUnit {

    public string tile { get; set; }
}

/// <summary>
/// expLimits is indexed [rarity - 1][level - 1] and holds the experience each level needs.
/// </summary>
[Serializable]
public class TrainingInfo {

    public int[][] expLimits { get; set; }
    public int similarBonusMult { get; set; }
    public int sacCost { get; set; }
}

/// <summary>
/// The rates at which qual buys missing currency: coins or ability points per qual (ShopController).
/// </summary>
[Serializable]
public class CostsConfig {

    public uint coinsPerQual { get; set; }
    public uint abilityPointsPerQual { get; set; }
}

/// <summary>
/// Sent with the config; the game reads none of its values.
/// </summary>
[Serializable]
public class UnitMaxValuesConfig {
}

/// <summary>
/// Sent with the config; the game reads none of its values.
/// </summary>
[Serializable]
public class UnlockPrequisities {
}

/// <summary>
/// Sent with the config; the game reads none of its values.
/// </summary>
[Serializable]
public class TileDefinitions {
}
