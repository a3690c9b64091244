/*
 * Runs the waiting screen between a match request and the match itself. Start subscribes to static
 * server message events and the platform back button, then either starts the engine's match or
 * returns to the previous scene. Arriving game data moves on to the Match scene; matchmaking
 * failure and a confirmed end go back; a failed campaign start opens the campaign map. OnDestroy
 * removes the subscriptions so later messages don't reach a destroyed page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingPageHandler : MonoBehaviour {
	public GameObject title;
	public Button btnContinue;
	public GameObject spinnerImage;
	public GameObject progressBarPrefab;
	public Sprite[] tutorials;
	public Image tutorialScreen;

	/// <summary>
	/// connection and player are set only when the splash check in Start passes; onBackButtonPress
	/// calls methods on connection.
	/// </summary>
	private ConnectionManager connection;
	private PlayerController player;

	private MatchController mMatchController;

	private void OnGameData(ServerMessageGameData message) {
		toMatch();
	}
	private void OnMatchMakingFailed(ServerMessageMatchMakingFailed message){
		Engine.Instance.sceneHelper.LoadPreviousScene();
	}
    private void OnPlayCampaignFailed(ServerMessagePlayCampaignFailed message) {
        Engine.Instance.sceneHelper.LoadScene("CampaignMap");
    }
	private void OnMatchmakingEnded(ServerMessageMatchMakingEnded message) {
		print ("<color=magenta>OnMatchmakingEnded->LoadPreviousScene()</color>" );
		Engine.Instance.sceneHelper.LoadPreviousScene ();
	}
	/// <summary>
	/// A failed end request keeps the page open, so the player stays in matchmaking.
	/// </summary>
	private void OnMatchmakingEndFailed(ServerMessageEndMatchMakingFailed message) {
		print  ("<color=magenta>OnMatchmakingEndFailed->Do nothing</color>");
	}
    // Use this for initialization
    void Start() {
		// The Continue button starts hidden on every load.
		btnContinue.gameObject.SetActive(false);
        // Subscriptions and the match start happen only after this check; if it fails, the page
        // only sets its tutorial picture.
        if (Engine.Instance.checkIfSplashscreenStarted()) {
            connection = Engine.Instance.connection;
            player = Engine.Instance.playerController;
			mMatchController = Engine.Instance.matchController;
           
    		ServerMessageGameData.onMessage += OnGameData;
    		ServerMessageMatchMakingFailed.onMessage += OnMatchMakingFailed;
    		ServerMessageMatchMakingEnded.onMessage += OnMatchmakingEnded;
			ServerMessageEndMatchMakingFailed.onMessage += OnMatchmakingEndFailed;
			ServerMessagePlayCampaignFailed.onMessage += OnPlayCampaignFailed;
            Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;

			// With a match controller, the match starts and the page then waits for
			// ServerMessageGameData to load the Match scene.
			if (Engine.Instance.matchController != null) {
				print ("<color=red>[DEBUG] Match found. Start match.</color>");
				Engine.Instance.matchController.startMatch ();
			} else {
				Debug.Log ("No match found");
				print ("<color=red>[DEBUG] No match found</color>");
                Engine.Instance.sceneHelper.LoadPreviousScene();
			}
        }
        // Runs even when the splash check fails; the tutorial branch does not need player, and
        // without it the picture is a random one.
        setTutorialScreen();

	}
    /// <summary>
    /// Pressing back or cancel asks the server to stop both matchmaking and waiting. The page
    /// doesn't leave here; it leaves when the matching end message arrives.
    /// </summary>
    private void onBackButtonPress() {
		print ("<color=magenta>connection.stopMatchmaking()</color>" );
        connection.stopMatchmaking();
        connection.stopWaitingForMatch();

    }
    public void cancelButton() {
        onBackButtonPress();
    }
	public void toMatch() {
		Engine.Instance.sceneHelper.LoadScene ("Match");
	}
    /// <summary>
    /// Loops without end, each pass waiting on a two-second sine scale tween to 1.2; it stops only
    /// through StopCoroutine or when the object goes away.
    /// </summary>
    private IEnumerator btnPulse(Button btn) {
        while (true) {
            yield return ValmeniaTween.scale(btn.transform, new Vector3(1.2f, 1.2f, 1), 2.0f, ValmeniaTweenCurve.sine);
        }
    }
    /// <summary>
    /// Removing a handler that Start never added leaves a C# event unchanged, so this is fine even
    /// when the splash check failed.
    /// </summary>
    private void OnDestroy() {
		ServerMessageGameData.onMessage -= OnGameData;
		ServerMessageMatchMakingFailed.onMessage -= OnMatchMakingFailed;
		ServerMessageMatchMakingEnded.onMessage -= OnMatchmakingEnded;
		ServerMessageEndMatchMakingFailed.onMessage -= OnMatchmakingEndFailed;
		ServerMessagePlayCampaignFailed.onMessage -= OnPlayCampaignFailed;
        
        // The engine may already be gone during teardown, so the back-button handler is removed
        // only when it still exists.
        if (Engine.Instance != null) {
            Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        }
    }
    private void setTutorialScreen() {
        // With no match, or a tutorial match, the spinner and title are hidden and the picture is
        // left as it is.
        if (Engine.Instance.matchController == null || Engine.Instance.matchController.matchType == MatchController.MatchType.Tutorial) {
            spinnerImage.SetActive(false);
            title.SetActive(false);
        } else if (player != null && player.player.ranking.games < 3) {
            tutorialScreen.sprite = tutorials[player.player.ranking.games];
        } else {
            // The int overload of Random.Range excludes its upper bound, so the index always stays
            // inside the array.
            int rand = Random.Range(0, tutorials.Length);
            tutorialScreen.sprite = tutorials[rand];
        }
    }
}
