using System;
using System.Collections.Generic;

/// <summary>
/// One campaign of the config, keyed by campaign id in campaignDefinitions.
/// </summary>
[Serializable]
public class CampaignDefinition {

    public CampaignDefinition() {
        // A definition sent without prerequisites reads as one with none, so IsUnlocked can read
        // campaignIds.
        prequisites = new CampaignPrequisites();
    }

    public CampaignPrequisites prequisites { get; set; }
    public uint maxTier { get; set; }
    public CampaignRewards rewards { get; set; }
}

/// <summary>
/// The campaigns that must each have one finished tier before this one opens.
/// </summary>
[Serializable]
public class CampaignPrequisites {

    public string[] campaignIds { get; set; }
}

/// <summary>
/// first holds one reward list per tier, paid when the tier is finished the first time; normal is
/// paid for every later win.
/// </summary>
[Serializable]
public class CampaignRewards {

    public CampaignReward[][] first { get; set; }
    public CampaignReward[] normal { get; set; }
}

/// <summary>
/// Coins, qual or a number of tiles of a rarity. type is not sent: ServerMessageGameConfig derives
/// it from the field that is set.
/// </summary>
[Serializable]
public class CampaignReward {

    public string type { get; set; }
    public uint coins { get; set; }
    public uint qual { get; set; }
    public string tile { get; set; }
    public uint number { get; set; }
    public uint rarity { get; set; }
}

/// <summary>
/// The difficulty names per campaign id, one per tier, as the server last sent them.
/// </summary>
public class CampaignModel {

    public CampaignModel() {
        difficulties = new Dictionary<string, string[]>();
    }

    public Dictionary<string, string[]> difficulties { get; set; }
}
