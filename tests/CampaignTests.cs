// Campaign matches against the seeded game-server stand-in: a campaign game played to its end and
// the progress that CampaignController then reports; the unlock rule (every prerequisite needs one
// finished tier), whose refusal by the stand-in takes the player back to the campaign map.

public class CampaignTests
{
    /// <summary>The game at the main menu, with the stand-in seeded and its bot quick.</summary>
    static GameRun StartAtMainMenu() => GameRun.AtMainMenu(s =>
    {
        s.Seed = 1;
        s.FirstMoveDelay = 0.1;
        s.BotDelay = 0.05;
    });

    static void PlayCampaign(string campaignId)
    {
        Engine.Instance.createCampaignMatch(campaignId);
        Engine.Instance.sceneHelper.LoadScene("MatchMaking");
    }

    [Fact]
    public void CampaignMatchPlayedToItsEnd_CampaignControllerReportsTheNewProgress()
    {
        using GameRun run = StartAtMainMenu();
        CampaignController campaigns = Engine.Instance.campaignController;
        // The difficulties the stand-in sends after the registration, and again on request with the event.
        Assert.True(run.RunUntil(() => campaigns.GetDifficulty("campaign1", 1) != null, 5), "no difficulties");
        Assert.Equal("easy", campaigns.GetDifficulty("campaign1", 1));
        Assert.Equal("normal", campaigns.GetDifficulty("campaign1", 2));
        bool raised = false;
        CampaignController.OnCampaignDifficulties onDifficulties = () => raised = true;
        campaigns.onCampaignDifficulties += onDifficulties;
        Engine.Instance.connection.requestCampaignDifficulties();
        Assert.True(run.RunUntil(() => raised, 5), "onCampaignDifficulties not raised");
        campaigns.onCampaignDifficulties -= onDifficulties;
        Assert.Equal(0, campaigns.CampaignProgress("campaign1"));
        Assert.Equal(3, campaigns.CampaignTiersTomax("campaign1"));

        // Tier one on autoplay: the seeded stand-in meets the same game each run, which the player wins.
        PlayCampaign("campaign1");
        MatchController match = Engine.Instance.matchController;
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "Match" && match.hasGamedata, 10), "no campaign game");
        Assert.Equal(MatchController.MatchType.Campaign, match.matchType);
        Assert.NotNull(match.gameData.campaignGameId);
        Assert.Equal("Bandit Chief", match.getOpponentName());
        match.SendAutoplay(true);
        Assert.True(run.RunUntil(() => match.isGameEnded, 20), "the campaign game did not end");
        Assert.True(match.hasPlayerWon());

        // The first-time reward of tier one, and the progress the stand-in recorded.
        MatchReward reward = Assert.Single(match.endRewards);
        Assert.Equal(100u, reward.coins);
        Assert.True(run.RunUntil(() => campaigns.CampaignProgress("campaign1") == 1, 5), "no new progress");
        Assert.Equal(2, campaigns.CampaignTiersTomax("campaign1"));
        Assert.Equal(3, campaigns.CampaignMaxTier("campaign1"));
        Assert.Equal(30u, Assert.Single(campaigns.GetCampaignRewards("campaign1", 1)).coins);
        Assert.Equal(new uint[] { 150, 0 }, campaigns.GetCampaignRewards("campaign1", 2).Select(r => r.coins));
        Assert.True(campaigns.IsUnlocked("campaign2"));
        Assert.Equal("campaign1", Engine.Instance.playerController.player.nextCampaign);
    }

    [Fact]
    public void IsUnlocked_NeedsOneFinishedTierOfEveryPrerequisite_TheStandInRefusesALockedOne()
    {
        using GameRun run = StartAtMainMenu();
        CampaignController campaigns = Engine.Instance.campaignController;
        Dictionary<string, uint> progress = Engine.Instance.playerController.player.campaign;

        // No prerequisites, or no definition at all: open.
        Assert.True(campaigns.IsUnlocked("campaign1"));
        Assert.True(campaigns.IsUnlocked("noSuchCampaign"));

        // A prerequisite without a finished tier: locked, and the stand-in refuses it too, which
        // takes the player from the spinner back to the campaign map.
        Assert.False(campaigns.IsUnlocked("campaign2"));
        PlayCampaign("campaign2");
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "CampaignMap", 5), "a refused campaign stays on the spinner");
        progress["campaign1"] = 0;
        Assert.False(campaigns.IsUnlocked("campaign2"));
        progress["campaign1"] = 1;
        Assert.True(campaigns.IsUnlocked("campaign2"));

        // Several prerequisites: each one needs its finished tier.
        progress["campaign2"] = 3;
        Assert.False(campaigns.IsUnlocked("campaign4"));
        progress["campaign3"] = 1;
        Assert.True(campaigns.IsUnlocked("campaign4"));
    }
}
