/*
 * Runs a key-claim button with a countdown. Start does its setup only when the splashscreen check
 * passes: it subscribes to PlayerController events, makes claim the click handler, reads the token
 * timer for the current mode and starts a coroutine that ticks once per second. The coroutine
 * rounds the remaining time from DailyRewardsController up to whole seconds. When the claim
 * becomes ready, the coroutine sets the Animator bool, enables the button and stops. Claiming
 * requests the tokens and puts this helper and other into pressed; a claim result or a player-data
 * update resets to normal and works out the state again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

public class KeyClaimHelper : MonoBehaviour
{
    public KeyClaimMode currentMode;
    public KeyClaimState currentState;

    string readyText;

    public int timer;
    public TextMeshProUGUI timerText;

    private Button claimButton;
    private Animator anim;
    private PlayerController pController;
    private DailyRewardsController dailyRewardsController;

    /// <summary>
    /// The hash of the Animator bool parameter "Ready" is computed once, when the component is
    /// created.
    /// </summary>
    int ready = Animator.StringToHash("Ready");

    DailyToken tokens;

    /// <summary>
    /// Another helper that is also set to pressed when this one claims, so both buttons stay locked
    /// while a claim is pending. It must be assigned before claim runs.
    /// </summary>
    public KeyClaimHelper other;

    void Start()
    {
        anim = GetComponent<Animator>();
        currentState = KeyClaimState.normal;
        // If this check fails, no events, button or timer are set up, and the helper stays in
        // normal with no countdown.
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            readyText = Localization.getLocalization("text_ready");
            pController = Engine.Instance.playerController;
            dailyRewardsController = Engine.Instance.dailyRewardsController;
            pController.onPlayerDataUpdated += updateClaim;
            pController.onTokenClaimed += tokenClaimSuccess;
            pController.onTokenClaimFailed += tokenClaimFailed;
            claimButton = GetComponent<Button>();
            // Clearing the runtime listeners first leaves claim as the only listener this code
            // adds.
            claimButton.onClick.RemoveAllListeners();
            claimButton.onClick.AddListener(() => claim());
            // The button stays disabled until setUpClaim and the timer find the claim ready.
            claimButton.interactable = false;
            setUpClaim();
            StartCoroutine(updateTimer());
        }
    }

    void OnApplicationQuit()
    {
        StopAllCoroutines();
        if (pController == null)
            return;
        pController.onTokenClaimed -= tokenClaimSuccess;
        pController.onTokenClaimFailed -= tokenClaimFailed;
        pController.onPlayerDataUpdated -= updateClaim;
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        if (pController == null)
            return;
        pController.onTokenClaimed -= tokenClaimSuccess;
        pController.onTokenClaimFailed -= tokenClaimFailed;
        pController.onPlayerDataUpdated -= updateClaim;
    }

    /// <summary>
    /// This will setup the claim handler to set the correct timer state
    /// </summary>
    public void setUpClaim()
    {
        // Any mode other than slow or fast leaves tokens and timer unchanged.
        switch (currentMode)
        {
            case KeyClaimMode.slow:
                tokens = pController.dailyTokens.slow;
                timer = tokens.timeLeft;
                break;
            case KeyClaimMode.fast:
                tokens = pController.dailyTokens.fast;
                timer = tokens.timeLeft;
                break;
            default:
                break;
        }

        setState(checkState());
    }

    /// <summary>
    /// This will check the state of the claim  and return the corresponding state
    /// </summary>
    /// <returns>KeyClaimState</returns>
    public KeyClaimState checkState()
    {
        // A pending press blocks ready even when the timer is zero. For example, timer 0 while
        // pressed gives normal, until a server event resets the state to normal.
        if (timer <= 0 && currentState != KeyClaimState.pressed)
        {
            return KeyClaimState.ready;
        }
        else
            return KeyClaimState.normal;
    }

    /// <summary>
    /// With this you can set the state of the claim handler
    /// </summary>
    public void setState(KeyClaimState state)
    {
        switch (state)
        {
            case KeyClaimState.normal:
                anim.SetBool(ready, false);
                currentState = KeyClaimState.normal;
                claimButton.interactable = false;
                break;
            case KeyClaimState.pressed:
                anim.SetBool(ready, false);
                currentState = KeyClaimState.pressed;
                claimButton.interactable = false;
                break;
            case KeyClaimState.ready:
                anim.SetBool(ready, true);
                // StopAllCoroutines ends updateTimer, and any other coroutine on this component,
                // once the claim is ready.
                StopAllCoroutines();
                currentState = KeyClaimState.ready;
                claimButton.interactable = true;
                timerText.text = readyText;
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// This claims the token you damn dirty addict
    /// </summary>
    public void claim()
    {
        // Clicks are ignored unless the claim is ready, so a second click while pressed sends
        // nothing.
        if (currentState == KeyClaimState.ready)
        {
            AudioManager.Instance.PlaySound(SfxSingle.claim_keys);
            pController.claimTokens(currentMode.ToString());
            setState(KeyClaimState.pressed);
            other.setState(KeyClaimState.pressed);
        }
    }

    public void updateClaim()
    {
        // Resetting to normal first lifts the pressed block in checkState. Only then can
        // setUpClaim and the restarted timer reach ready.
        setState(KeyClaimState.normal);
        setUpClaim();
        StartCoroutine(updateTimer());
    }

    void tokenClaimSuccess(ServerMessageDailyTokenClaimed msg)
    {
        // Unlike updateClaim, a claim result starts no new updateTimer.
        setState(KeyClaimState.normal);
        setUpClaim();
    }

    void tokenClaimFailed(string cause)
    {
        setState(KeyClaimState.normal);
        setUpClaim();
    }

    IEnumerator updateTimer()
    {
        while (currentState != KeyClaimState.ready)
        {
            // The shown time comes from the rewards controller; the timer field follows it and
            // decides the state, so the claim turns ready when the countdown reaches zero.
            TimeSpan left = currentMode.Equals(KeyClaimMode.fast) ? dailyRewardsController.nextFastTokenClaim : dailyRewardsController.nextSlowTokenClaim;
            // Ceiling turns 0.2 s left into 1 s, so the claim stays not ready. An overdue value of
            // -0.5 s becomes 0, and the claim turns ready.
            timer = (int)Math.Ceiling(left.TotalSeconds);
            if (checkState() == KeyClaimState.ready)
            {
                setState(KeyClaimState.ready);
                yield break;
            }
            timerText.text = left.timeSpan2string();
            yield return new WaitForSeconds(1);
        }
    }
}
