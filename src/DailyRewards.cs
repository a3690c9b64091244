using System;
using System.Collections.Generic;

/// <summary>
/// The player's daily quests, tasks and key tokens. Each timeLeft is in seconds from the moment
/// the server sent it.
/// </summary>
[Serializable]
public class DailyRewards
{
    public DailyRewardQuests quests { get; set; }
    public DailyRewardTasks tasks { get; set; }
    public DailyRewardDailyTokens dailyTokens { get; set; }
}

/// <summary>
/// The active quests by quest id; changedToday tells whether a quest was already swapped today.
/// </summary>
[Serializable]
public class DailyRewardQuests
{
    public uint timeLeft { get; set; }
    public bool changedToday { get; set; }
    public Dictionary<string, DailyTask> active { get; set; }
}

/// <summary>
/// The daily tasks, one per task id.
/// </summary>
[Serializable]
public class DailyRewardTasks
{
    public uint timeLeft { get; set; }
    public DailyTask tac_claimChest { get; set; }
    public DailyTask tac_claimKeys { get; set; }
    public DailyTask tac_quests { get; set; }
    public DailyTask tac_sacrifice { get; set; }
    public DailyTask tac_stars { get; set; }
    public DailyTask tac_tasks { get; set; }
}

[Serializable]
public class DailyTask
{
    public int current { get; set; }
}

/// <summary>
/// The two key claims: slow and fast.
/// </summary>
[Serializable]
public class DailyRewardDailyTokens
{
    public DailyToken slow { get; set; }
    public DailyToken fast { get; set; }
}

/// <summary>
/// timeLeft is the seconds until the token can be claimed, 0 or less when it can.
/// </summary>
[Serializable]
public class DailyToken
{
    public int timeLeft { get; set; }
}
