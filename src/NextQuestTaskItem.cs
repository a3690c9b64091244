/*
 * A task-list entry that counts down to the next quest. setupItem sets the localized title and
 * restarts a coroutine that rewrites the content text every second from
 * DailyRewardsController.nextQuestTime. Once that time is negative, it requests fresh player data
 * and stops itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

public class NextQuestTaskItem : TaskItem
{
    private DailyRewardsController rewardsController;

    void Awake()
    {
        // The controller is fetched in Awake so it is set before any setupItem call starts the
        // coroutine.
        rewardsController = Engine.Instance.dailyRewardsController;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void setupItem()
    {
        title.text = Localization.getLocalization("next_quest");
        content.text = string.Empty;
        // Stopping first keeps a single updater running when setupItem is called again.
        StopAllCoroutines();
        StartCoroutine(updateTime());
    }

    IEnumerator updateTime()
    {
        while (true)
        {
            TimeSpan left = rewardsController.nextQuestTime;
            content.text = left.timeSpan2string();
            // Only a negative span triggers this; exactly zero is shown and waits one more tick.
            if(left.CompareTo(TimeSpan.Zero) < 0){
                Engine.Instance.connection.requestPlayerData();
                // Stopping all coroutines ends this loop at its yield, so the player data is
                // requested once per setupItem.
                this.StopAllCoroutines();
            }
            yield return new WaitForSeconds(1);
        }
    }
}
