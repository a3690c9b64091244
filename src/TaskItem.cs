/*
 * Base list entry for tasks, quests and achievement-style items. After its fields are set,
 * setupItem sorts the unclaimed rewards by level and fills in the text and progress for "task" and
 * "quest". It then shows either a claim button or the go button. claimReward sends the
 * lowest-level unclaimed reward to TaskSceneController, and rewardClaimed removes rewards of a
 * given level and runs setup again. Start may offer a confirm dialog to replace a quest; accepting
 * it asks the connection to change the quest and destroys the item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;
 
public class TaskItem : MonoBehaviour
{
    public string type { get; set; }
    public string id { get; set; }
    public int trophys { get; set; }
    public int current { get; set; }
    public string goTarget { get; set; }

    public AchievementConfig achievement { get; set; }
    public Achievement achievementProgress { get; set; }
    /// <summary>
    /// setupItem sorts this list by ascending level, so index 0 is the reward that claimReward
    /// sends.
    /// </summary>
    public List<Reward> unclaimedRewards = new List<Reward>();

    public TextMeshProUGUI title;
    public TextMeshProUGUI content;
    public TextMeshProUGUI progress;
    public TextMeshProUGUI rewardText;
    public TextMeshProUGUI buttonText;
    public TextMeshProUGUI taskTypeText;

    public GameObject highlight;
    public Button goButton;
    public Button claimButton;
    public Button refreshButton;
    public Image image;
    public Sprite[] images;
    /// <summary>
    /// setupItem sets this when progress reaches the limit. Start reads it, so its value at that
    /// moment decides whether refresh is offered.
    /// </summary>
    public bool done;

    public bool allowRefresh = true;

    public TaskSceneController tasksceneController;

    // Use this for initialization
    void Start()
    {
        // Refresh is offered only for a quest that has not been changed today, allows refresh and
        // is not done. Other quests and tasks hide the button, and other types leave it as it is.
        if (refreshButton != null && type == "quest" && !Engine.Instance.playerController.player.dailyRewards.quests.changedToday && allowRefresh && !done)
        {
            refreshButton.onClick.RemoveAllListeners();
            refreshButton.onClick.AddListener(() =>
            {
                DialogConfirmDetails d = new DialogConfirmDetails();
                d.opacity = 0.8f;
                d.title = Localization.getLocalization("dialog_refresh_quest_title");
                d.content = Localization.getLocalization("dialog_refresh_quest_text");
                d.buttonNo = new DialogButtonDetails()
                {
                    buttonTitle = Localization.getLocalization("btn_cancel"),
                };
                // Only the OK button has an action; cancel just closes the dialog with no request.
                d.buttonYes = new DialogButtonDetails()
                {
                    buttonTitle = Localization.getLocalization("btn_ok"),
                    action = new UnityEngine.Events.UnityAction(() =>
                    {
                        refreshQuest();
                    })
                };

                DialogSystem.instance.createDialog(d);
            });
            refreshButton.gameObject.SetActive(true);
        }
        else
        if (refreshButton != null && (type == "quest" || type == "task"))
        {
            refreshButton.gameObject.SetActive(false);
        }
    }

    public virtual void setupItem()
    {
        // Sorting on every call keeps the lowest level first after rewards are added or removed.
        unclaimedRewards.Sort(delegate (Reward r1, Reward r2)
        {
            return r1.level.CompareTo(r2.level);
        });

        if (type != null)
        {
            if (type == "task" || type == "quest")
            {
                if(type == "quest")
                {
                    image.sprite = images[0];
                }
                // Only the first data entry's limit counts. For example, current 5 with limit 5
                // marks the item done.
                if (current >= achievement.data[0].limit)
                {
                    done = true;
                    goButton.GetComponentInChildren<TextMeshProUGUI>().text = "DONE";
                }
                else
                {
                    goButton.onClick.AddListener(() => go());
                }
                title.text = Localization.getLocalization(id + "_title");
                content.text = Localization.getLocalization(id + "_text");
                // The reward label shows the chest tokens of the first reward in the first reward
                // group.
                rewardText.text = achievement.rewards[0][0].chestTokens.ToString();
                taskTypeText.text = type;
                progress.text = current + "/" + achievement.data[0].limit;
            }
        }

        // When rewards are waiting, the claim button replaces the go button and the item is
        // highlighted.
        if (unclaimedRewards.Count > 0)
        {
            highlight.SetActive(true);
            claimButton.gameObject.SetActive(true);
            claimButton.interactable = true;
            claimButton.GetComponentInChildren<TextMeshProUGUI>().text = "CLAIM!";
            goButton.gameObject.SetActive(false);
        }
        else
        {
            // For the "real" type the claim button stays visible but disabled; other types hide
            // it.
            if (type != "real")
            {
                claimButton.gameObject.SetActive(false);
            }
            else
            {
                claimButton.interactable = false;
            }
            highlight.SetActive(false);
        }

        claimButton.GetComponentInChildren<TextMeshProUGUI>().text = "CLAIM";

        // Clearing before adding keeps a single claim handler no matter how often setupItem runs.
        claimButton.onClick.RemoveAllListeners();
        claimButton.onClick.AddListener(() => claimReward());
    }

    public void claimReward()
    {
        // Does nothing when no reward is waiting.
        if (unclaimedRewards.Count > 0)
        {
            if (type == "real")
            {
                print("<color=red>[DEBUG] claimReward (ACHI) was pushed and sound claim_currency should have played</color>");
                AudioManager.Instance.PlaySound(SfxSingle.claim_currency);
            }
            else
            {
                print("<color=red>[DEBUG] claimReward (TASK) was pushed and sound claim_keys should have played x" + achievement.rewards[0][0].chestTokens + "</color>");
                tasksceneController.claimKeysSound(achievement.rewards[0][0].chestTokens);
            }
            // Only the lowest-level reward is sent. The button stays disabled until rewardClaimed
            // runs setupItem again.
            tasksceneController.claimRewards(this, unclaimedRewards[0]);
            claimButton.interactable = false;
        }
    }

    public void rewardClaimed(uint level)
    {
        // Walking backwards lets RemoveAt skip no entries; every reward at that level is removed,
        // duplicates included.
        for (int i = unclaimedRewards.Count - 1; i >= 0; i--)
        {
            if (unclaimedRewards[i].level == level)
            {
                unclaimedRewards.RemoveAt(i);
            }
        }
        setupItem();
    }

    public void go()
    {
        // A null or unknown goTarget falls to default and does nothing.
        switch (goTarget)
        {
            case "pvpGame":
                Engine.Instance.sceneHelper.LoadScene("EventScene");
                break;
            case "deckEditor":
                Engine.Instance.sceneHelper.LoadScene("DeckEditor");
                break;
            case "chests":
                tasksceneController.changeView(TaskType.Key);
                break;
            case "quests":
                tasksceneController.changeView(TaskType.Quest);
                break;
            case "tasks":
                tasksceneController.changeView(TaskType.Task);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Empty virtual hooks that subclasses can override; the base versions do nothing.
    /// </summary>
    public virtual void updateUnclaimedRewards()
    { }

    public virtual void showTrophies(int trophies)
    { }

    public void refreshQuest()
    {
        Engine.Instance.connection.requestChangeQuest(id);
        // The item is destroyed right after the request is sent, without waiting for the server's
        // reply.
        Destroy(gameObject);
    }

    public virtual void updateTrophies()
    { }
}
