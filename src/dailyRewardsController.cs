/*
 * Turns the game config's achievement entries, plus the player's achievement, daily quest and
 * daily task state, into three display lists: quests, tasks and achievements. Start subscribes to
 * player-controller events and two static server-message events. Each player data update rebuilds
 * all three lists through updateDailies and then raises onDailyRewardsUpdated. A reward claim only
 * trims pending rewards from the matching items. Server quest and token messages overwrite the
 * player's quests and tasks in place, and the countdown properties subtract the time since the
 * last rebuild from the server-supplied seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// One display row: the config id and type, current progress, whether progress reached the first
/// limit, and the rewards still waiting to be claimed.
/// </summary>
public class TaskItemInfo {
    public string type { get; set; }//quest, real, task
    public string id { get; set; }//reward id
    public int trophys { get; set; }
    /// <summary>
    /// Compared with achievement.data[0].limit to set done; for quest rows built only from a
    /// pending reward it holds the limit of that reward's level instead.
    /// </summary>
    public int current { get; set; }
    public string goTarget { get; set; }
    public bool done { get; set; }
    /// <summary>
    /// True for rows built from the config loop, false for rows created only because a quest reward
    /// is still unclaimed.
    /// </summary>
    public bool allowRefresh { get; set; }

    public AchievementConfig achievement { get; set; }
    public Achievement achievementProgress { get; set; }

    /// <summary>
    /// Initialized here so updateDailies can append straight away; rewardClaimed removes entries
    /// from it by level.
    /// </summary>
    public List<Reward> unclaimedRewards = new List<Reward>();
}


public class DailyRewardsController : MonoBehaviour {

    public delegate void OnDailyRewardsUpdated();
    /// <summary>
    /// Raised after every rebuild in playerUpdated and after a claim that matched at least one row.
    /// </summary>
    public event OnDailyRewardsUpdated onDailyRewardsUpdated;

    private List<TaskItemInfo> mQuests;
    private List<TaskItemInfo> mTasks;
    private List<TaskItemInfo> mAchievement;

    public List<TaskItemInfo> quests { get { return mQuests; } }
    public List<TaskItemInfo> tasks { get { return mTasks; } }
    public List<TaskItemInfo> achievement { get { return mAchievement; } }

    /// <summary>
    /// Starts true in Awake and again at each updateDailies call; cleared there when any listed
    /// active quest, or any task when tasks data exists, is not done; achievements never affect it.
    /// </summary>
    public bool allDone { get; private set; }

    /// <summary>
    /// Seconds from tasks.timeLeft, counted from the moment of the last successful updateDailies,
    /// e.g. timeLeft 3600 with 600 s elapsed gives 50 minutes; nothing clamps it, so it goes
    /// negative once time runs out; zero before the first rebuild or without a player.
    /// </summary>
    public TimeSpan dailiesTimeLeft {
        get {
            Player player = mPlayerController.player;
            if (player != null && mDdailyRewards != null) {
                DateTime now = DateTime.Now;
                TimeSpan spanTook = now - dailiesReceived;
                TimeSpan fullTime = TimeSpan.FromSeconds(mDdailyRewards.tasks.timeLeft);
                return fullTime - spanTook;
            }

            return TimeSpan.FromSeconds(0);
        }
    }

    /// <summary>
    /// Same countdown as dailiesTimeLeft, but based on quests.timeLeft.
    /// </summary>
    public TimeSpan nextQuestTime {
        get {
            Player player = mPlayerController.player;
            if (player != null && mDdailyRewards != null) {
                DateTime now = DateTime.Now;
                TimeSpan spanTook = now - dailiesReceived;
                TimeSpan fullTime = TimeSpan.FromSeconds(mDdailyRewards.quests.timeLeft);
                return fullTime - spanTook;
            }

            return TimeSpan.FromSeconds(0);
        }
    }

    /// <summary>
    /// Same countdown, based on the fast daily token's timeLeft.
    /// </summary>
    public TimeSpan nextFastTokenClaim {
        get {
            Player player = mPlayerController.player;
            if (player != null && mDdailyRewards != null) {
                DateTime now = DateTime.Now;
                TimeSpan spanTook = now - dailiesReceived;
                TimeSpan fullTime = TimeSpan.FromSeconds(mDdailyRewards.dailyTokens.fast.timeLeft);
                return fullTime - spanTook;
            }

            return TimeSpan.FromSeconds(0);
        }
    }

    /// <summary>
    /// Same countdown, based on the slow daily token's timeLeft.
    /// </summary>
    public TimeSpan nextSlowTokenClaim {
        get {
            Player player = mPlayerController.player;
            if (player != null && mDdailyRewards != null) {
                DateTime now = DateTime.Now;
                TimeSpan spanTook = now - dailiesReceived;
                TimeSpan fullTime = TimeSpan.FromSeconds(mDdailyRewards.dailyTokens.slow.timeLeft);
                return fullTime - spanTook;
            }

            return TimeSpan.FromSeconds(0);
        }
    }

    private PlayerController mPlayerController;
    private DailyRewards mDdailyRewards;
    /// <summary>
    /// Local time of the last successful rebuild and the common baseline of all four countdowns;
    /// the server-message handlers do not reset it.
    /// </summary>
    private DateTime dailiesReceived;


    /// <summary>
    /// Creates the lists before any Start runs, so the getters and rewardClaimed never meet null
    /// lists.
    /// </summary>
    public void Awake() {
        mQuests = new List<TaskItemInfo>();
        mTasks = new List<TaskItemInfo>();
        mAchievement = new List<TaskItemInfo>();
        allDone = true;
    }

    /// <summary>
    /// Calls playerUpdated once directly so the lists exist before the first data event arrives.
    /// </summary>
    private void Start() {
        mPlayerController = Engine.Instance.playerController;
        mPlayerController.onPlayerDataUpdated += playerUpdated;
        mPlayerController.onRewardClaimed += rewardClaimed;
        playerUpdated();

        ServerMessageDailyRewardsQuestUpdate.onMessage += updateDailyRewardsQuestData;
        ServerMessageDailyTokenClaimed.onMessage += updateDailyRewardsUsingTokenData;

    }

    /// <summary>
    /// The player controller check covers a component destroyed before Start assigned it.
    /// </summary>
    private void OnDestroy() {
        ServerMessageDailyRewardsQuestUpdate.onMessage -= updateDailyRewardsQuestData;
        ServerMessageDailyTokenClaimed.onMessage -= updateDailyRewardsUsingTokenData;
        if (mPlayerController != null) {
            mPlayerController.onPlayerDataUpdated -= playerUpdated;
            mPlayerController.onRewardClaimed -= rewardClaimed;
        }
    }


    private void playerUpdated() {
        updateDailies();
        if (onDailyRewardsUpdated != null) { onDailyRewardsUpdated(); }
    }

    /// <summary>
    /// Replaces only the parts of the player's daily data that the message carries. Then it shows a
    /// toast if the changed quest reached its first limit. Last, it forwards the message to the
    /// player controller.
    /// </summary>
    private void updateDailyRewardsQuestData(ServerMessageDailyRewardsQuestUpdate msg) {
        Player player = mPlayerController.player;
        if (player != null) {
            DailyRewards dR = player.dailyRewards;
            if (msg.dailyRewards.quests != null) {
                dR.quests = msg.dailyRewards.quests;
            }

            if (msg.dailyRewards.tasks != null) {
                dR.tasks = msg.dailyRewards.tasks;
            }

            string changedId = msg.changedQuestId;
            if (changedId != null) {
                // Reads from dR.quests after the replacement above, so the check sees the new
                // progress.
                DailyTask changedQuest = dR.quests.active[changedId];
                AchievementConfig config = Engine.Instance.connection.config.achievements[changedId];
                if (changedQuest != null && config != null) {
                    // Only the first level's limit triggers the toast; e.g. limit 5 with current 5
                    // or more shows it.
                    if (changedQuest.current >= config.data[0].limit) {
                        // The toast is shown after 0.5 s through the engine timer, titled by the
                        // localization key formed from the id plus "_title".
                        Engine.Instance.StartTimer(0.5f, () => {
                            IngameToastSystem.instance.createAndShowBasicToast(Localization.getLocalization(changedId + "_title"),
                                toastIconType.quest, 5f);
                        });
                    }
                }
            }
        }
        // Forwarded even when no player is loaded.
        mPlayerController.updateDailyRewards(msg);
    }

    /// <summary>
    /// Only overwrites quests and tasks; the lists and timers are not rebuilt here and change on
    /// the next player data update.
    /// </summary>
    private void updateDailyRewardsUsingTokenData(ServerMessageDailyTokenClaimed msg) {
        Player player = mPlayerController.player;
        if (player != null) {
            DailyRewards dR = player.dailyRewards;
            if (msg.dailyRewards.quests != null) {
                dR.quests = msg.dailyRewards.quests;
            }

            if (msg.dailyRewards.tasks != null) {
                dR.tasks = msg.dailyRewards.tasks;
            }
        }
    }

    /// <summary>
    /// Finds, in each of the three lists, the first row whose id equals the claimed reward id, and
    /// removes every pending reward with the claimed level. Quest and task rows disappear once done
    /// with nothing left to claim. For example, a done quest with level 1 and 2 rewards stays after
    /// claiming level 1 and is removed after level 2.
    /// </summary>
    private void rewardClaimed(ServerMessageRewardClaimed msg) {
        Debug.Log("Dailies: rewardClaimed");
        bool changedData = false;

        TaskItemInfo taskItem = null;

        taskItem = mQuests.Find((TaskItemInfo info) => {
            return info.id == msg.rewardId;
        });
        if (taskItem != null) {
            Debug.Log("Dailies: found in quests");
            taskItem.unclaimedRewards.RemoveAll((Reward rew) => {
                return rew.level == msg.level;
            });
            changedData = true;

            if (taskItem.done && taskItem.unclaimedRewards.Count <= 0) {
                Debug.Log("Dailies: remove from quests");
                mQuests.Remove(taskItem);
            }
        }

        taskItem = mTasks.Find((TaskItemInfo info) => {
            return info.id == msg.rewardId;
        });
        if (taskItem != null) {
            Debug.Log("Dailies: found in tasks");
            taskItem.unclaimedRewards.RemoveAll((Reward rew) => {
                return rew.level == msg.level;
            });
            changedData = true;

            if (taskItem.done && taskItem.unclaimedRewards.Count <= 0) {
                Debug.Log("Dailies: remove from tasks");
                mTasks.Remove(taskItem);
            }
        }

        // Achievement rows are trimmed but never removed from the list.
        taskItem = mAchievement.Find((TaskItemInfo info) => {
            return info.id == msg.rewardId;
        });
        if (taskItem != null) {
            taskItem.unclaimedRewards.RemoveAll((Reward rew) => {
                return rew.level == msg.level;
            });
            changedData = true;
        }

        // No event fires when the reward id matched no row.
        if (changedData) {
            Debug.Log("Dailies: changed");
            if (onDailyRewardsUpdated != null) { onDailyRewardsUpdated(); }
        }
    }

    /// <summary>
    /// Rebuilds all three lists from scratch, but only when both the player and the config exist;
    /// otherwise the lists keep their contents while allDone is reset to true.
    /// </summary>
    public void updateDailies() {
        Debug.Log("Dailies: updateDailies");
        allDone = true;
        Player player = mPlayerController.player;
        ServerMessageGameConfig config = Engine.Instance.connection.config;

        if (player != null && config != null) {

            // The new baseline for the countdown properties.
            dailiesReceived = DateTime.Now;
            mDdailyRewards = player.dailyRewards;

            mAchievement.Clear();
            mTasks.Clear();
            mQuests.Clear();

            if (config.achievements != null) {
                foreach (KeyValuePair<string, AchievementConfig> entry in config.achievements) {
                    TaskItemInfo item = new TaskItemInfo();
                    item.id = entry.Key;
                    item.achievement = entry.Value;
                    item.type = entry.Value.type;
                    item.goTarget = entry.Value.goTarget;
                    item.allowRefresh = true;
                    item.done = false;

                    // "real" rows are always listed; progress and achievement rewards are attached
                    // only when the player has an entry under the same key.
                    if (item.type == "real") {
                        if (player.achievements != null) {
                            foreach (KeyValuePair<string, Achievement> achieve in player.achievements) {
                                if (item.id == achieve.Key) {
                                    item.achievementProgress = achieve.Value;
                                    foreach (Reward rew in mPlayerController.achievementsRewards) {
                                        if (rew.rewardId == item.id) {
                                            item.unclaimedRewards.Add(rew);
                                        }
                                    }
                                }
                            }
                        }

                        mAchievement.Add(item);
                    } else if (item.type == "quest") {
                        foreach (Reward rew in mPlayerController.questRewards) {
                            if (rew.rewardId == item.id) {
                                item.unclaimedRewards.Add(rew);
                            }
                        }
                        
                        if (mDdailyRewards.quests != null && mDdailyRewards.quests.active != null) {
                            foreach (KeyValuePair<string, DailyTask> daily in mDdailyRewards.quests.active) {
                                if (item.id == daily.Key) {
                                    item.current = daily.Value.current;
                                    if(item.current >= item.achievement.data[0].limit) {
                                        item.done = true;
                                    }
                                    if(!item.done || item.unclaimedRewards.Count > 0) {
                                        mQuests.Add(item);
                                    }
                                    if(!item.done) {
                                        allDone = false;
                                    }
                                }
                            }
                        }
                    } else {
                        // Any type other than "real" or "quest" is handled as a task, and is
                        // skipped entirely when tasks data is missing. Progress comes from one of
                        // six named fields chosen by id, and any other id keeps current at 0.
                        if (mDdailyRewards.tasks != null) {
                            if (item.id == "tac_claimChest") {
                                if (mDdailyRewards.tasks.tac_claimChest != null) {
                                    item.current = mDdailyRewards.tasks.tac_claimChest.current;
                                }
                            } else if (item.id == "tac_claimKeys") {
                                if (mDdailyRewards.tasks.tac_claimKeys != null) {
                                    item.current = mDdailyRewards.tasks.tac_claimKeys.current;
                                }
                            } else if (item.id == "tac_quests") {
                                if (mDdailyRewards.tasks.tac_quests != null) {
                                    item.current = mDdailyRewards.tasks.tac_quests.current;
                                }
                            } else if (item.id == "tac_sacrifice") {
                                if (mDdailyRewards.tasks.tac_sacrifice != null) {
                                    item.current = mDdailyRewards.tasks.tac_sacrifice.current;
                                }
                            } else if (item.id == "tac_stars") {
                                if (mDdailyRewards.tasks.tac_stars != null) {
                                    item.current = mDdailyRewards.tasks.tac_stars.current;
                                }
                            } else if (item.id == "tac_tasks") {
                                if (mDdailyRewards.tasks.tac_tasks != null) {
                                    item.current = mDdailyRewards.tasks.tac_tasks.current;
                                }
                            }

                            foreach (Reward rew in mPlayerController.tasksRewards) {
                                if (rew.rewardId == item.id) {
                                    item.unclaimedRewards.Add(rew);
                                }
                            }

                            // Example: limit 3 and current 3 marks it done, so it is listed only
                            // with a pending reward; current 2 lists it and clears allDone.
                            if (item.current >= item.achievement.data[0].limit) {
                                item.done = true;
                            }
                            if(!item.done || item.unclaimedRewards.Count > 0) {
                                mTasks.Add(item);
                            }

                            if(!item.done) {
                                allDone = false;
                            }
                        }
                    }
                }

                // Second pass over quest rewards. A reward whose quest has no row, for example
                // because the quest is no longer active, gets a new done row. Rewards for existing
                // rows are appended unless IndexOf already finds them.
                Dictionary<string, AchievementConfig> achievements = config.achievements;
                foreach (Reward rew in mPlayerController.questRewards) {
                    TaskItemInfo existing = mQuests.Find((TaskItemInfo item) => {
                        return item.id == rew.rewardId;
                    });

                    if (existing == null) {
                        AchievementConfig achConfig = achievements[rew.rewardId];

                        TaskItemInfo item = new TaskItemInfo();
                        item.id = rew.rewardId;
                        item.achievement = achConfig;
                        item.type = achConfig.type;
                        item.goTarget = achConfig.goTarget;
                        item.allowRefresh = false;
                        item.done = true;
                        item.unclaimedRewards.Add(rew);

                        // Reward levels count from 1, so level 2 shows data[1].limit as its
                        // progress.
                        item.current = (int)achConfig.data[rew.level - 1].limit;

                        // Inserted at the front, so reward-only quests are shown before the active
                        // ones.
                        mQuests.Insert(0, item);
                    } else if (existing.unclaimedRewards.IndexOf(rew) < 0) {
                        existing.unclaimedRewards.Add(rew);
                    }
                }
            }
        }
    }
}
