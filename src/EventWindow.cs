/*
 * Fills an event panel with a title, text, league rank progress, reward icons and a countdown
 * label. setupEventWindow wires the two buttons to the scene controller that Start finds, then
 * writes the text, the progress bar and the two reward rows. setTimerToWindow seeds the countdown
 * on its first call. After that, Update counts it down every frame and relabels it about once a
 * minute by calling setTimerToWindow again with the remaining whole seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventWindow : MonoBehaviour
{
    /// <summary>
    /// Stays false until the first setTimerToWindow call; once true, later calls only relabel and
    /// no longer reset currentTimer.
    /// </summary>
    bool timerRunning = false;
    /// <summary>
    /// Seconds added up since the label was last refreshed.
    /// </summary>
    float delay;
    public float currentTimer;

    public TextMeshProUGUI eventName;
    public TextMeshProUGUI currentRank;
    public TextMeshProUGUI progress;
    public TextMeshProUGUI nextRank;
    public TextMeshProUGUI eventText;
    public TextMeshProUGUI eventTimer;

    public Transform redBar;
    public Transform rankHolder;
    public Transform eventHolder;

    public Button playButton;
    public Button infoViewButton;

    EventSceneController eventSceneManager;

    void Start()
    {
        eventSceneManager = FindObjectOfType<EventSceneController>();
    }

    void Update()
    {
        if(timerRunning)
        {
            currentTimer = currentTimer - Time.deltaTime;
            delay = delay + Time.deltaTime;
            // The label refreshes only after more than 60 seconds have added up, so the minutes
            // shown can trail by up to a minute. The Max with 0 keeps a negative remainder out of
            // the uint cast.
            if(delay > 60f)
            {
                setTimerToWindow((uint)Mathf.Max(currentTimer, 0f));
                delay = 0f;
            }
        }
    }

    public void setupEventWindow(TextAndTitleConfig info, OngoingLeagueEventInfo leagueInfo, int progress, List<CampaignReward> advanceRewards, List<CampaignReward> finalRewards)
    {
        setupButtons();

        eventName.text = info.title;
        eventText.text  = info.text;
        setProgressInformationToWindow(leagueInfo, progress);
        setRewardsToWindow(advanceRewards, rankHolder);
        setRewardsToWindow(finalRewards, eventHolder);
    }

    void setupButtons()
    {
        // Clearing first keeps repeated setup calls from stacking duplicate handlers on the same
        // button.
        playButton.onClick.RemoveAllListeners();
        // The delegate reads eventSceneManager when clicked, not when added, so the controller
        // found in Start is used even if setup runs before Start.
        playButton.onClick.AddListener(delegate { eventSceneManager.executeAction(EventSceneController.EventSceneAction.Startevent); });

        infoViewButton.onClick.RemoveAllListeners();
        infoViewButton.onClick.AddListener(delegate { eventSceneManager.executeAction(EventSceneController.EventSceneAction.Infoview); });
    }


    void setProgressInformationToWindow(OngoingLeagueEventInfo leagueInfo, int currentProgress)
    {
        string currentRankString = getLeagueLevelString(leagueInfo.leagueLevel);
        // Lower level numbers are higher leagues (level 1 is Champion), so the next rank is one
        // level number down.
        string nextRankString = getLeagueLevelString(leagueInfo.leagueLevel - 1);
        string progressString = currentProgress + "/" + leagueInfo.eventLeagueMaxScore;

        // At level 1 or below there is no rank to reach, so the progress and next-rank labels are
        // blanked and the bar is drawn full.
        if(leagueInfo.leagueLevel <= 1)
        {
            progressString = string.Empty;
            nextRankString = string.Empty;
            redBar.localScale = new Vector3(1f, 1f, 1f);
        }
        else
        {
            // The bar fills by progress within the league's score range. For example, min 100, max
            // 300 and progress 250 give 150 / 200 = 0.75. Clamp01 pins scores outside the range to
            // 0 or 1.
            float progressMultiplier = Mathf.Clamp01((((float)currentProgress - (float)leagueInfo.eventLeagueMinScore) / ((float)leagueInfo.eventLeagueMaxScore - (float)leagueInfo.eventLeagueMinScore)));
            redBar.localScale = new Vector3(progressMultiplier, 1f, 1f);
        }

        currentRank.text = currentRankString;
        progress.text = progressString;
        nextRank.text = nextRankString;
    }

    /// <summary>
    /// Levels 2–4 map to Diamond 1–3, 5–7 to Iron 1–3, and so on down to Bone at 14–16; for
    /// example, level 6 gives "Iron league 2". Below 2 is Champion and 17 or more gives "-".
    /// </summary>
    string getLeagueLevelString(int level)
    {
        if(level < 2)
        {
            return "Champion league ";
        }
        if (level < 5)
        {
            return "Diamond league " + (level - 1);
        }
        if (level < 8)
        {
            return "Iron league " + (level - 4);
        }
        if (level < 11)
        {
            return "Bronze league " + (level - 7);
        }
        if (level < 14)
        {
            return "Stone league " + (level - 10);
        }
        if (level < 17)
        {
            return "Bone league " + (level - 13);
        }
        return "-";
    }

    void setTextToWindow(string eventTextString)
    {
        eventText.text = eventTextString;
    }

    public void setTimerToWindow(uint timer)
    {
        if(!timerRunning)
        {
            currentTimer = timer;
            timerRunning = true;
        }
        System.TimeSpan t = System.TimeSpan.FromSeconds(timer);
        string timerString = string.Empty;
        // From one day upward only whole days show. For example, 90061 s gives "1d" and 3700 s
        // gives "01:01" as hours and minutes.
        if (t.Days > 0)
        {
            Debug.Log("Days: " + t.Days);
            timerString = string.Format("{0:D1}d", t.Days);
        }
        else {
            timerString = string.Format("{0:D2}:{1:D2}", t.Hours, t.Minutes);
        }
        

        eventTimer.text = timerString;
    }

    public void setRewardsToWindow(List<CampaignReward> rewards, Transform parent)
    {
        // Each reward gets a prefab chosen by its first set field, in the order coins, qual, tile.
        // A reward with none of these set spawns nothing.
        for (int i = 0; i < rewards.Count; i++)
        {
            CampaignReward reward = rewards[i];
            GameObject rewardResource = null;
            if (reward.coins != 0)
            { 
                rewardResource = (GameObject)Resources.Load("EventRewards/coins");
                rewardResource = Instantiate(rewardResource);
            }
            else if (reward.qual != 0)
            {
                rewardResource = (GameObject)Resources.Load("EventRewards/qual");
                rewardResource = Instantiate(rewardResource);
            }
            else if (reward.tile != null)
            {
                rewardResource = (GameObject)Resources.Load("EventRewards/tile");
                rewardResource = Instantiate(rewardResource);
            }
            if (rewardResource != null)
            {
                // worldPositionStays is false, so the prefab keeps its own local layout values
                // under the new parent.
                rewardResource.transform.SetParent(parent, false);
                EventUiReward itemScript = rewardResource.GetComponent<EventUiReward>();
                if (itemScript != null)
                {
                    itemScript.setReward(reward);
                }
            }
        }
    }
    
}
