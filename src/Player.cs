using System;
using System.Collections.Generic;

/// <summary>
/// The player's account as the server sends it; also saved to disk by OfflineDataController.
/// campaign maps a campaign id to the highest tier finished.
/// </summary>
[Serializable]
public class Player
{
    public string pId { get; set; }
    public string nick { get; set; }
    public string avatar { get; set; }
    public string group { get; set; }
    public uint qual { get; set; }
    public uint buyCounter { get; set; }
    public SoftCurrency soft { get; set; }
    public Progress progress { get; set; }
    public Ranking ranking { get; set; }
    public DailyRewards dailyRewards { get; set; }
    public Dictionary<string, Achievement> achievements { get; set; }
    public Reward[] rewards { get; set; }
    public Dictionary<string, uint> campaign { get; set; }
    public string nextCampaign { get; set; }
}

[Serializable]
public class Progress
{
    public uint level { get; set; }
}

/// <summary>
/// League standing. lastResult is "win" or "lose" followed by the star count, e.g. "win3"; league
/// counts from 1, 0 meaning none yet.
/// </summary>
[Serializable]
public class Ranking
{
    public uint score { get; set; }
    public uint previousScore { get; set; }
    public string lastResult { get; set; }
    public uint games { get; set; }
    public uint league { get; set; }
    public uint currentRank { get; set; }
}

[Serializable]
public class SoftCurrency
{
    public uint coins { get; set; }
    public uint abilityPoints { get; set; }
    public ChestTokens chestTokens { get; set; }
}

/// <summary>
/// Keys for the common, uncommon, rare and epic chests.
/// </summary>
[Serializable]
public class ChestTokens
{
    public uint ctCom { get; set; }
    public uint ctUnc { get; set; }
    public uint ctRare { get; set; }
    public uint ctEpic { get; set; }
}

/// <summary>
/// An unclaimed reward: an achievement, quest or task id with its level, or a league reward when
/// league is set.
/// </summary>
[Serializable]
public class Reward
{
    public string rewardId { get; set; }
    public uint level { get; set; }
    public string league { get; set; }
}

[Serializable]
public class MailReward : Reward
{
    public CampaignReward[] rewards { get; set; }
}

/// <summary>
/// type is info, developer, feedbackReply, playerFeedback, eventReward, eventFinalreward or
/// eventSkippedAdvanceReward; status new or shown; timeStamp in seconds since 1970 (UTC).
/// </summary>
[Serializable]
public class MailMessage
{
    public string messageId { get; set; }
    public string type { get; set; }
    public string status { get; set; }
    public string title { get; set; }
    public string text { get; set; }
    public uint timeStamp { get; set; }
    public MailReward rewardInfo { get; set; }
}

/// <summary>
/// The player's progress in one achievement: the level reached and the count towards the next.
/// </summary>
[Serializable]
public class Achievement
{
    public uint level { get; set; }
    public int current { get; set; }
}

/// <summary>
/// type is real (achievement), quest, task or campaign. data[i].limit is the count that reaches
/// level i + 1, and rewards[i] what that level pays.
/// </summary>
[Serializable]
public class AchievementConfig
{
    public string type { get; set; }
    public string goTarget { get; set; }
    public AchievementLevel[] data { get; set; }
    public AchievementReward[][] rewards { get; set; }
}

[Serializable]
public class AchievementLevel
{
    public uint limit { get; set; }
}

[Serializable]
public class AchievementReward
{
    public uint qual { get; set; }
    public uint chestTokens { get; set; }
}

[Serializable]
public class RankingsItem
{
    public string pId { get; set; }
    public string nick { get; set; }
    public uint score { get; set; }
    public uint league { get; set; }
}

[Serializable]
public class AbilityToken
{
}

/// <summary>
/// One finished match in the battle log.
/// </summary>
[Serializable]
public class LogItem
{
    public DateTime time { get; set; }
    public string result { get; set; }
    public string playerName { get; set; }
    public string playerAvatar { get; set; }
    public uint playerCurrentScore { get; set; }
    public uint playerNewScore { get; set; }
    public int scoreChange { get; set; }
    public string opponentName { get; set; }
    public string opponentAvatar { get; set; }
    public uint opponentScore { get; set; }
}

[Serializable]
public class BattlelogData
{
    public List<LogItem> games { get; set; }

    public BattlelogData()
    {
        games = new List<LogItem>();
    }
}

[Serializable]
public class TutorialData
{
    public TutorialPart part { get; set; }
    public TutorialPhase phase { get; set; }
    public DateTime time { get; set; }
}

/// <summary>
/// The player's units by tile id, the ids in the battle deck and the rest in the collection, and
/// the collection ids left after the filters.
/// </summary>
[Serializable]
public class DeckEditorModel
{
    public Dictionary<string, UnitTile> allUnits { get; set; }
    public List<string> deck { get; set; }
    public List<string> collection { get; set; }
    public List<string> filteredCollection { get; set; }

    public DeckEditorModel()
    {
        allUnits = new Dictionary<string, UnitTile>();
        deck = new List<string>();
        collection = new List<string>();
        filteredCollection = new List<string>();
    }
}

/// <summary>
/// A value put in place of "#{Key}" in a localized text.
/// </summary>
public struct LocalizationParameter
{
    public string Key;
    public string Value;
}
