// Tasks, quests and achievements: a finished daily task claimed through PlayerController and
// ConnectionManager from the game-server stand-in, with DailyRewardsController's lists and the keys
// balance after it; a claim the stand-in refuses in the task scene; the back button after leaving it.
using UnityEngine;

public class TaskTests
{
    // The stand-in's new player has 2 common and 1 uncommon key; the day's fast key is a common one,
    // the slow key an uncommon one, and the task "tac_claimKeys" (two key claims) pays 1 common key.

    /// <summary>Claims both daily keys, which finishes the task "tac_claimKeys".</summary>
    static void FinishKeysTask(GameRun run, PlayerController player)
    {
        player.claimTokens("slow");
        player.claimTokens("fast");
        Assert.True(run.RunUntil(() => player.tasksRewards.Count == 1, 10), "the task is not finished");
        Assert.Equal(3u, player.chestTokens.ctCom);
    }

    [Fact]
    public void FinishedTaskClaimedThroughPlayerControllerPaysItsKeyAndLeavesTheList()
    {
        using GameRun run = GameRun.AtMainMenu();
        PlayerController player = Engine.Instance.playerController;
        DailyRewardsController dailies = Engine.Instance.dailyRewardsController;

        FinishKeysTask(run, player);
        TaskItemInfo task = dailies.tasks.Single(t => t.id == "tac_claimKeys");
        Assert.True(task.done);
        Assert.Equal(2, task.current);
        Reward reward = Assert.Single(task.unclaimedRewards);
        Assert.Equal(6, dailies.tasks.Count);
        Assert.Equal(3, dailies.quests.Count);
        Assert.Equal(5, dailies.achievement.Count);

        ServerMessageRewardClaimed claimed = null;
        PlayerController.OnRewardClaimed onClaimed = m => claimed = m;
        player.onRewardClaimed += onClaimed;
        player.claimReward(reward);
        Assert.True(run.RunUntil(() => claimed != null, 10), "no answer to the claim");
        player.onRewardClaimed -= onClaimed;

        Assert.Equal("tac_claimKeys", claimed.rewardId);
        Assert.Equal(4u, player.chestTokens.ctCom);
        Assert.Empty(player.tasksRewards);
        // done and claimed: the task leaves the list; the claim counts for "claim three tasks"
        Assert.DoesNotContain(dailies.tasks, t => t.id == "tac_claimKeys");
        Assert.True(run.RunUntil(() => dailies.tasks.Single(t => t.id == "tac_tasks").current == 1, 10), "the claim is not counted");
    }

    [Fact]
    public void RefusedClaimInTheTaskSceneKeepsTheBalanceAndDoesNotHoldBackTheNextClaim()
    {
        using GameRun run = GameRun.AtMainMenu();
        PlayerController player = Engine.Instance.playerController;
        FinishKeysTask(run, player);
        Engine.Instance.sceneHelper.LoadScene("TaskScene");
        TaskItem row = null;
        Assert.True(run.RunUntil(() => (row = UnityEngine.Object.FindObjectsOfType<TaskItem>().FirstOrDefault(i => i.id == "tac_claimKeys")) != null, 10), "no task row");
        TaskSceneController scene = GameRun.Find<TaskSceneController>();

        string cause = null;
        PlayerController.OnRewardClaimFailed onFailed = c => cause = c;
        player.onRewardClaimFailed += onFailed;
        // a level of the task that the stand-in does not hold
        scene.claimRewards(row, new Reward { rewardId = "tac_claimKeys", level = 2 });
        Assert.True(run.RunUntil(() => cause != null, 10), "no answer to the claim");
        player.onRewardClaimFailed -= onFailed;
        Assert.Equal("rewardNotFound", cause);
        Assert.Equal(3u, player.chestTokens.ctCom);

        // the row's CLAIM button after the refusal
        Assert.True(row.claimButton.interactable);
        row.claimButton.onClick.Invoke();
        Assert.True(run.RunUntil(() => player.chestTokens.ctCom == 4, 10), "the next claim is ignored");
    }

    [Fact]
    public void TaskSceneLeftByBackNoLongerAnswersTheBackButton()
    {
        using GameRun run = GameRun.AtMainMenu();
        Engine.Instance.sceneHelper.LoadScene("TaskScene");
        Assert.True(run.RunUntil(() => GameRun.Find<TaskSceneController>() != null, 10), "no task scene");
        run.Type("key Escape", "wait 1");
        Assert.Equal("MainMenu", GameRun.ActiveScene);
        // the main menu has no back handler of its own: back leaves it as it is
        GameObject title = GameObject.Find("Title");
        run.Type("key Escape", "wait 1");
        Assert.True(title != null, "back loaded the main menu again");
    }
}
