using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The league event scene: fills the event window from the config's current event and the
/// player's league, asks the server for the time left, and runs the window's buttons.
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

    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            ServerMessageSeasonTimeLeft.onMessage += seasonTimeLeft;
            Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;

            EventInfo info = Engine.Instance.connection.config == null ? null : Engine.Instance.connection.config.currentEvent;
            OngoingLeagueEventInfo league = Engine.Instance.playerController.ongoingEvent;
            Player player = Engine.Instance.playerController.player;
            if (eventWindow != null && info != null && league != null && player != null)
            {
                // The config holds no reward lists for the event, so both rows stay empty.
                eventWindow.setupEventWindow(info.texts, league, (int)player.ranking.score,
                    new List<CampaignReward>(), new List<CampaignReward>());
            }
            Engine.Instance.connection.requestSeasonTimeLeft();
        }
    }

    void OnDestroy()
    {
        ServerMessageSeasonTimeLeft.onMessage -= seasonTimeLeft;
        if (Engine.Instance != null)
        {
            Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        }
    }

    private void seasonTimeLeft(ServerMessageSeasonTimeLeft message)
    {
        if (eventWindow != null)
        {
            eventWindow.setTimerToWindow(message.timeLeft);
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
