using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The league event scene: fills the event window from the config's current event and the
/// player's league (with that league's rewards) and lists the boosted units, asks the server for
/// the time left, and runs the window's buttons. The battle-log rows show the saved games, newest
/// first; the ranking rows the rankings asked for on opening, the player's row with a background.
/// </summary>
public class EventSceneController : MonoBehaviour
{
    public enum EventSceneAction
    {
        Startevent,
        Infoview
    }

    public EventWindow eventWindow;
    public GameObject infoView;
    public BoostedUnitItem boostedUnitPrefab;
    public Transform boostedUnitsHolder;
    public BattlelogHelper[] battlelogRows;
    public RankRowHelper[] rankRows;

    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            ServerMessageSeasonTimeLeft.onMessage += seasonTimeLeft;
            ServerMessageRankings.onMessage += rankings;
            Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;

            EventInfo info = Engine.Instance.connection.config == null ? null : Engine.Instance.connection.config.currentEvent;
            Player player = Engine.Instance.playerController.player;
            // On a first run the player arrives before the config, so the league is not worked out
            // yet: the player's ranking gives it now.
            if (Engine.Instance.playerController.ongoingEvent == null && info != null && player != null)
            {
                Engine.Instance.playerController.updateRanking(player.ranking);
            }
            OngoingLeagueEventInfo league = Engine.Instance.playerController.ongoingEvent;
            if (eventWindow != null && info != null && league != null && player != null)
            {
                eventWindow.setupEventWindow(info.texts, league, (int)player.ranking.score,
                    leagueRewards(info.advanceRewards, league.leagueLevel), leagueRewards(info.finalRewards, league.leagueLevel));
            }
            if (league != null && league.boostedUnits != null && boostedUnitPrefab != null)
            {
                foreach (BoostedUnit unit in league.boostedUnits)
                {
                    BoostedUnitItem item = Instantiate(boostedUnitPrefab, boostedUnitsHolder);
                    item.unitName.text = Localization.getLocalization("unit_name_" + unit.tile);
                }
            }
            List<LogItem> games = OfflineDataController.loadBattleLog().games;
            for (int i = 0; i < battlelogRows.Length && i < games.Count; i++)
            {
                battlelogRows[i].setupItem(games[games.Count - 1 - i]);
            }
            Engine.Instance.connection.requestSeasonTimeLeft();
            Engine.Instance.connection.requestRankings();
        }
    }

    void OnDestroy()
    {
        ServerMessageSeasonTimeLeft.onMessage -= seasonTimeLeft;
        ServerMessageRankings.onMessage -= rankings;
        if (Engine.Instance != null)
        {
            Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        }
    }

    /// <summary>
    /// The rewards of a league (1 = the top) from a per-league table; none when the table has no
    /// entry for it.
    /// </summary>
    private static List<CampaignReward> leagueRewards(CampaignReward[][] table, int league)
    {
        if (table == null || league < 1 || league > table.Length || table[league - 1] == null)
        {
            return new List<CampaignReward>();
        }
        return new List<CampaignReward>(table[league - 1]);
    }

    private void seasonTimeLeft(ServerMessageSeasonTimeLeft message)
    {
        if (eventWindow != null)
        {
            eventWindow.setTimerToWindow(message.timeLeft);
        }
    }

    private void rankings(ServerMessageRankings message)
    {
        string pId = Engine.Instance.playerController.player.pId;
        for (int i = 0; i < rankRows.Length && i < message.topPlayers.Length; i++)
        {
            RankingsItem item = message.topPlayers[i];
            rankRows[i].updateInfo((i + 1).ToString(), item.nick, item.league.ToString(), item.score.ToString(), null, item.pId == pId, Color.black);
        }
    }

    /// <summary>
    /// Startevent starts a duel through matchmaking, which comes back here; Infoview shows or hides
    /// the event info.
    /// </summary>
    public void executeAction(EventSceneAction action)
    {
        switch (action)
        {
            case EventSceneAction.Startevent:
                Engine.Instance.createDuelMatch();
                Engine.Instance.sceneHelper.LoadScene("MatchMaking");
                break;
            case EventSceneAction.Infoview:
                if (infoView != null)
                {
                    infoView.SetActive(!infoView.activeSelf);
                }
                break;
        }
    }

    /// <summary>
    /// Closes the info view first, then leaves for the main menu.
    /// </summary>
    private void onBackButtonPress()
    {
        if (infoView != null && infoView.activeSelf)
        {
            infoView.SetActive(false);
        }
        else
        {
            Engine.Instance.sceneHelper.LoadScene("MainMenu");
        }
    }
}
