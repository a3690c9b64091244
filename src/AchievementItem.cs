/*
 * Fills an achievement row from achievementProgress, achievement.data and a list of unclaimed
 * rewards, and wires its claim button. setupItem sorts the unclaimed rewards and picks which tier
 * to show: the lowest unclaimed one, otherwise the next tier to reach. It then writes the title,
 * reward and progress texts and calls updateTrophies, which turns on one to three trophy objects
 * for the tier's place in its group of three. League achievements show progress as rank strings
 * from getLeagueLevelString instead of raw numbers.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementItem : TaskItem
{
    public GameObject[] trophies;
    public GameObject rewardPrefab;

    public Transform unclaimedRewardsHolder;

    public override void setupItem()
    {

        // Ascending level order puts the lowest unclaimed level at index 0, which both the claim
        // branch and updateTrophies read.
        unclaimedRewards.Sort(
            (r1, r2) => r1.level.CompareTo(r2.level)
            );


        if (type != null && type == "real")
        {
            //setup texts
            title.text = Localization.getLocalization(id + "_title");
            content.text = Localization.getLocalization(id + "_text");
            if (achievementProgress != null)
            {
                // achievementProgress.level counts reached tiers, so cur is the last reached tier
                // and next is the one being worked on, both clamped to valid indices. With 9 tiers
                // and level 3, cur is 2 and next is 3; at level 9 both are 8.
                int cur = Mathf.Clamp((int)achievementProgress.level - 1, 0, achievement.data.Length - 1);
                int next = Mathf.Clamp((int)achievementProgress.level, 0, achievement.data.Length - 1);

                if (unclaimedRewards.Count > 0)
                {
                    // Reward levels are 1-based, so a reward of level 4 reads index 3 of data and
                    // rewards.
                    int claimLevel = (int)unclaimedRewards[0].level - 1;
                    title.text += " " + getCurrentAchievementGroup(claimLevel, achievement.data.Length);
                    rewardText.text = achievement.rewards[claimLevel][0].qual.ToString();
                    // A reward waiting to be claimed means its limit was reached, so the limit is
                    // shown on both sides of the slash.
                    progress.text = achievement.data[claimLevel].limit + "/" + achievement.data[claimLevel].limit;
                    if (id == "rac_league")
                    {
                        progress.text = getLeagueLevelString(achievement.data[claimLevel].limit) + "/" + getLeagueLevelString(achievement.data[claimLevel].limit);
                    }
                    highlight.SetActive(true);
                    claimButton.gameObject.SetActive(true);
                    claimButton.interactable = true;
                    claimButton.GetComponentInChildren<TextMeshProUGUI>().text = "CLAIM!";
                }
                else
                {
                    title.text += " " + getCurrentAchievementGroup(next, achievement.data.Length);
                    rewardText.text = achievement.rewards[next][0].qual.ToString();
                    // Every tier is reached: progress is measured against the last tier's limit
                    // and the button text becomes DONE.
                    if (achievementProgress.level == achievement.data.Length)
                    {
                        progress.text = achievementProgress.current + "/" + achievement.data[cur].limit;
                        if (id == "rac_league")
                        {
                            progress.text = getLeagueLevelString((uint)achievementProgress.current) + "/" + getLeagueLevelString(achievement.data[cur].limit);
                        }
                        done = true;
                        claimButton.GetComponentInChildren<TextMeshProUGUI>().text = "DONE";
                    }
                    else
                    {
                        // level is used directly as the index of the next tier's limit, which is
                        // valid because this branch only runs while level is below data.Length.
                        progress.text = achievementProgress.current + "/" + achievement.data[achievementProgress.level].limit;
                        if (id == "rac_league")
                        {
                            progress.text = getLeagueLevelString((uint)achievementProgress.current) + "/" + getLeagueLevelString(achievement.data[achievementProgress.level].limit);
                        }
                    }
                    claimButton.gameObject.SetActive(false);
                    highlight.SetActive(false);
                }
                updateTrophies();

            }
            else
            {
                // With no progress yet, the first tier's numbers are shown with zero progress.
                trophys = 0;
                title.text += " " + getCurrentAchievementGroup(0, achievement.data.Length);
                rewardText.text = achievement.rewards[0][0].qual.ToString();
                progress.text = 0 + "/" + achievement.data[0].limit;
            }



        }

        // Clearing the listeners first keeps repeated setupItem calls from stacking several claim
        // handlers on the button.
        claimButton.onClick.RemoveAllListeners();
        claimButton.onClick.AddListener(() =>
        {
            claimReward();
        });

    }

    public override void updateUnclaimedRewards()
    {
        // Old entries are removed before one entry per unclaimed reward is created, each labelled
        // with its level.
        foreach (Transform child in unclaimedRewardsHolder)
        {
            Destroy(child.gameObject);
        }
        if (unclaimedRewards.Count > 0)
        {
            for (int i = 0; i < unclaimedRewards.Count; i++)
            {
                GameObject rewardItem = Instantiate(rewardPrefab, unclaimedRewardsHolder);
                rewardItem.GetComponentInChildren<TextMeshProUGUI>().text = "Level " + unclaimedRewards[i].level;
            }
        }
    }

    public override void updateTrophies()
    {
        // Completed tiers modulo 3 give the number of trophies shown: level 4 shows 1 and level 6
        // shows 0.
        int level = Mathf.Clamp((int)achievementProgress.level, 0, achievement.data.Length);
        int trophyCount = level % 3;
        if (unclaimedRewards.Count > 0)
        {
            level = (int)unclaimedRewards[0].level;
            // A pending reward shows its own tier's place instead, from 1 to 3. Level 3 gives (3 -
            // 1) % 3 + 1 = 3, where level % 3 would give 0.
            trophyCount = (level - 1) % 3 + 1;
        }

        showTrophies(trophyCount);
    }

    public override void showTrophies(int trophyCount)
    {
        // The first trophyCount objects are switched on and the rest off.
        for (int i = 0; i < trophies.Length; i++)
        {
            if (trophyCount > i)
            {
                trophies[i].SetActive(true);
            }
            else
            {
                trophies[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a league level to a rank label in steps of three. Levels 0 and 1 give C, 2 to 4 give D1
    /// to D3, and I, Br, S and Bo follow in the same way, so 9 gives Br2. Levels of 17 and above
    /// give 0.
    /// </summary>
    string getLeagueLevelString(uint level)
    {
        if (level < 2)
        {
            return "C";
        }
        if (level < 5)
        {
            return "D" + (level - 1);
        }
        if (level < 8)
        {
            return "I" + (level - 4);
        }
        if (level < 11)
        {
            return "Br" + (level - 7);
        }
        if (level < 14)
        {
            return "S" + (level - 10);
        }
        if (level < 17)
        {
            return "Bo" + (level - 13);
        }
        return "0";
    }

    public string getCurrentAchievementGroup(int level,int max)
    {
        string[] levels = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
        return levels[Mathf.FloorToInt(level/3)];
    }
}
