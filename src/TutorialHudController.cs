/*
 * Drives the tutorial HUD: a mission banner whose number and text follow the match controller's
 * current part, a "my units" label, and hint cards that slide in from the right and out to the
 * left. Start caches the match controller and platform interface, fills the message table from
 * localization and slides the banner in; showHint indexes that table, so it needs Start to have
 * run first. The handle*Messages methods turn a rejected placement (unit name, hex id, current
 * part) into a hint and, in some cases, an analytics event. lastHint, currentHint and
 * hintCoroutine are shared by showHint, delayedHideHint and hideTexts to decide whether a new card
 * is needed and which timers to cancel.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHudController : MonoBehaviour
{
    /// <summary>
    /// Message of the hint last recorded. None means no hint has been recorded yet. showHint
    /// compares against it to avoid spawning a duplicate card.
    /// </summary>
    private TutorialMessage lastHint = TutorialMessage.None;

    /// <summary>
    /// Filled once in Start. A message with no entry makes showHint throw KeyNotFoundException.
    /// </summary>
    private Dictionary<TutorialMessage, string> messages = new Dictionary<TutorialMessage, string>();

    /// <summary>
    /// Count of mountain failures in part three, sent with each analytics event.
    /// </summary>
    private int mAnalyticsMountainFails;
    public RectTransform mission;

    public TextMeshProUGUI missionMain;

    public TextMeshProUGUI missionText;

    public RectTransform tutorialHint;

    public TextMeshProUGUI hintText;

    public RectTransform myUnits;

    public TextMeshProUGUI myUnitsText;

    /// <summary>
    /// The card on screen. It is replaced whenever showHint spawns a new one.
    /// </summary>
    public GameObject currentHint;

    public GameObject hintPrefab;

    /// <summary>
    /// Handle of the pending delayedHideHint timer. It is set to null when the timer is cancelled.
    /// </summary>
    private Coroutine hintCoroutine;

    private TutorialMatchController mTutorialMatchController;

    private PlatformInterface mPlatformInterface;

    /// <summary>
    /// Incremented on every showHint call. This class never decreases it.
    /// </summary>
    internal int allowTileColoring;

    // Use this for initialization
    private void Start()
    {
        currentHint = null;
        if (hintCoroutine != null)
        {
            StopCoroutine(hintCoroutine);
            hintCoroutine = null;
        }

        mTutorialMatchController = FindObjectOfType<TutorialMatchController>();
        mPlatformInterface = Engine.Instance.platformInterface;
        messages.Add(TutorialMessage.Drag, Localization.getLocalization("tutorial_tip_drag"));
        messages.Add(TutorialMessage.Higher, Localization.getLocalization("tutorial_tip_higher"));
        messages.Add(TutorialMessage.Matching, Localization.getLocalization("tutorial_tip_matching"));
        messages.Add(TutorialMessage.CaptureMultiple, Localization.getLocalization("tutorial_message_capture_multiple"));
        messages.Add(TutorialMessage.UseFlying, Localization.getLocalization("tutorial_message_flying"));
        messages.Add(TutorialMessage.UseSwimming, Localization.getLocalization("tutorial_message_swimming"));
        messages.Add(TutorialMessage.TryAgain, Localization.getLocalization("tutorial_message_tryagain"));
        messages.Add(TutorialMessage.BoostSwamp, Localization.getLocalization("tutorial_message_boost_swamp"));
        messages.Add(TutorialMessage.PenaltySwamp, Localization.getLocalization("tutorial_message_penalty_swamp"));
        messages.Add(TutorialMessage.PenaltyDesert, Localization.getLocalization("tutorial_message_penalty_desert"));
        messages.Add(TutorialMessage.timed_2, Localization.getLocalization("tutorial_tip_timed_2"));
        messages.Add(TutorialMessage.timed_4, Localization.getLocalization("tutorial_tip_timed_4"));
        messages.Add(TutorialMessage.timed_5, Localization.getLocalization("tutorial_tip_timed_5"));
        myUnitsText.text = Localization.getLocalization("tutorial_message_myunits");
        setMissionText();
        showMission();
    }

    public void setMissionText()
    {
        // A single parameter reused by every case. Each case fills Value with its part number
        // before formatting the heading.
        var parameters = new LocalizationParameter[] { new LocalizationParameter { Key = "number" } };

        // Parts not listed here, such as None, leave both texts unchanged.
        switch (mTutorialMatchController.currentPart)
        {
            case TutorialPart.One:
                parameters[0].Value = "1";
                missionMain.text = Localization.getLocalization("tutorial_mission_number", parameters);
                missionText.text = Localization.getLocalization("tutorial_mission_text_1");
                break;
            case TutorialPart.Two:
                parameters[0].Value = "2";
                missionMain.text = Localization.getLocalization("tutorial_mission_number", parameters);
                missionText.text = Localization.getLocalization("tutorial_mission_text_2");
                break;
            case TutorialPart.Three:
                parameters[0].Value = "3";
                missionMain.text = Localization.getLocalization("tutorial_mission_number", parameters);
                missionText.text = Localization.getLocalization("tutorial_mission_text_3");
                break;
            case TutorialPart.Four:
                parameters[0].Value = "4";
                missionMain.text = Localization.getLocalization("tutorial_mission_number", parameters);
                missionText.text = Localization.getLocalization("tutorial_mission_text_4");
                break;
            case TutorialPart.Five:
                parameters[0].Value = "5";
                missionMain.text = Localization.getLocalization("tutorial_mission_number", parameters);
                missionText.text = Localization.getLocalization("tutorial_mission_text_5");
                break;
        }
    }


    public void showMission()
    {
        // Slides the banner to local (0, -85) over one second. hideTexts later moves it out to (0,
        // 200).
        StartCoroutine(ValmeniaTween.moveToLocal(mission, new Vector2(0, -85), 1f, ValmeniaTweenCurve.cosine));
    }

    public void showHint(TutorialMessage message)
    {
        // Counted on every call, including calls that spawn no card.
        allowTileColoring++;
        // A repeated hint outside the numbered parts is swapped for Matching. For example, a
        // second Higher becomes Matching, which differs from lastHint, so a new card appears.
        if (lastHint == message && mTutorialMatchController.currentPart == TutorialPart.None)
        {
            if (hintCoroutine != null)
            {
                // StopAllCoroutines also halts tweens and hide slides started by this component,
                // not just the timer.
                StopAllCoroutines();
                hintCoroutine = null;
            }

            message = TutorialMessage.Matching;
        }
        else if (message == TutorialMessage.TryAgain)
        {
            // TryAgain arms the 1.5 s delayedHideHint timer instead of cancelling one.
            hintCoroutine = StartCoroutine(delayedHideHint());
        }
        else if (hintCoroutine != null)
        {
            StopAllCoroutines();
            hintCoroutine = null;
        }

        // A card is spawned only when the message differs from lastHint, so a repeat leaves the
        // current card in place.
        if (lastHint != message)
        {
            hintText.text = messages[message];

            var hintCard = Instantiate(hintPrefab, transform);
            // Each card starts at x 1000 and slides to (0, -175) in 0.35 s. hintHiding later sends
            // it to x -1000.
            hintCard.GetComponent<RectTransform>().anchoredPosition = new Vector2(1000f, -175);
            StartCoroutine(ValmeniaTween.moveToLocal(hintCard.GetComponent<RectTransform>(), new Vector2(0f, -175), 0.35f,
                ValmeniaTweenCurve.cosine));

            if (currentHint != null)
            {
                // Passed before currentHint is reassigned so the coroutine hides the old card,
                // not the new one.
                StartCoroutine(hintHiding(currentHint));
            }

            currentHint = hintCard;
        }

        // A TryAgain that arrives while lastHint is None keeps lastHint at None. delayedHideHint
        // then slides the card out instead of following up with Higher.
        if (lastHint == TutorialMessage.None && message == TutorialMessage.TryAgain)
        {
            lastHint = TutorialMessage.None;
        }
        else
        {
            lastHint = message;
        }
    }

    /// <summary>
    /// The card is checked again after the slide because it may have been destroyed elsewhere
    /// during the 0.35 s.
    /// </summary>
    private IEnumerator hintHiding(GameObject hintCard)
    {
        if (hintCard != null)
        {
            yield return ValmeniaTween.moveToLocal(hintCard.GetComponent<RectTransform>(), new Vector2(-1000f, -175), 0.35f, ValmeniaTweenCurve.cosine);
            if (hintCard != null)
            {
                Destroy(hintCard);
            }
        }
    }

    private IEnumerator delayedHideHint()
    {
        yield return new WaitForSeconds(1.5f);
        // After 1.5 s, a recorded hint leads to a follow-up Higher hint. Otherwise the current
        // card simply slides out.
        if (lastHint != TutorialMessage.None)
        {
            showHint(TutorialMessage.Higher); 
        }
        else
        { 
            StartCoroutine(hintHiding(currentHint));
        }
    }

    /// <summary>
    /// Only deactivates the tutorialHint panel used by showHintCR. Spawned hint cards are not
    /// affected.
    /// </summary>
    public void hideHint()
    {
        tutorialHint.gameObject.SetActive(false);
    }

    public void handleNotFoundMessages(string unitName)
    {
        // Only com_fly_cav1 gets Higher. Every other unit gets UseFlying.
        if (unitName == "com_fly_cav1")
        {
            showHint(TutorialMessage.Higher);
        }
        else
        {
            showHint(TutorialMessage.UseFlying);
        }
    }

    /// <summary>
    /// Chooses a hint from the current part, the unit and the target hex, then notifies the match
    /// controller in every branch.
    /// </summary>
    public void handleIllegalMessages(string unitName, int hexId)
    {
        if (mTutorialMatchController.currentPart == TutorialPart.Three)
        {
            // Part three: com_fly_cav1 gets Higher on any hex. com_walk_inf2 and rare_walk_cav1
            // get Higher on hex 8 and UseFlying on hex 11. Anything else gets CaptureMultiple.
            if (unitName == "com_fly_cav1")
            {
                showHint(TutorialMessage.Higher);
            }
            else if ((unitName == "com_walk_inf2" || unitName == "rare_walk_cav1") && hexId == 8)
            {
                showHint(TutorialMessage.Higher);
            }
            else if ((unitName == "com_walk_inf2" || unitName == "rare_walk_cav1") && hexId == 11)
            {
                showHint(TutorialMessage.UseFlying);
                // Pre-increment, so the first failure reports 1 and later ones report 2, 3 and so
                // on.
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "3landMountain",
                    ++mAnalyticsMountainFails);
            }
            else
            {
                showHint(TutorialMessage.CaptureMultiple);
            }
        }
        else if (mTutorialMatchController.currentPart == TutorialPart.Four)
        {
            // Part four: any unit other than com_fly_cav1 on hex 7 gets UseFlying. com_fly_cav1 on
            // hex 7, and any unit on another hex, get CaptureMultiple.
            if (unitName != "com_fly_cav1" && hexId == 7)
            {
                // The inner hex check repeats the outer one, so only the unit name decides whether
                // the event is sent.
                if (unitName == "unc_swim_inf1" && hexId == 7)
                {
                    mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "4swimmingMountain", 0);
                }

                showHint(TutorialMessage.UseFlying);
            }
            else
            {
                if (unitName == "com_fly_cav1" && hexId == 7)
                {
                    mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "4flyingMountain", 0);
                }

                showHint(TutorialMessage.CaptureMultiple);
            }
        }
        else if (mTutorialMatchController.currentPart == TutorialPart.Five)
        {
            // Part five: only unc_swim_cav1 on hex 2 is reported and gets PenaltyDesert. Every
            // other case gets BoostSwamp.
            if (unitName == "unc_swim_cav1" && hexId == 2)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "5swimmingDesert", 0);
                showHint(TutorialMessage.PenaltyDesert);
            }
            else
            {
                showHint(TutorialMessage.BoostSwamp);
            }
        }
        else
        {
            // Any other part, including None, falls back to Higher.
            showHint(TutorialMessage.Higher);
        }

        mTutorialMatchController.handleIllegalEvent();
    }


    /// <summary>
    /// Returns an iterator that must be driven as a coroutine. It first stops coroutines started on
    /// this component, waits 4 s, then slides the banner up to y 200, the current card left and the
    /// units label down to y -200.
    /// </summary>
    public IEnumerator hideTexts()
    {
        StopAllCoroutines();
        yield return new WaitForSeconds(4);
        StartCoroutine(ValmeniaTween.moveToLocal(mission, new Vector2(0, 200), 1f, ValmeniaTweenCurve.cosine));
        StartCoroutine(hintHiding(currentHint));
        StartCoroutine(ValmeniaTween.moveToLocal(myUnits, new Vector2(0, -200), 1f, ValmeniaTweenCurve.cosine));
    }


    /// <summary>
    /// The 2.5 s wait starts right after the 1 s slide-in begins, so the panel rests at (0, -225)
    /// for about 1.5 s before it slides out to x -1000.
    /// </summary>
    private IEnumerator showHintCR(TutorialMessage message)
    {
        hintText.text = messages[message];
        StartCoroutine(ValmeniaTween.moveToLocal(tutorialHint, new Vector2(0, -225f), 1f, ValmeniaTweenCurve.cosine));

        yield return new WaitForSeconds(2.5f);

        StartCoroutine(ValmeniaTween.moveToLocal(tutorialHint, new Vector2(-1000, -225f), 1f, ValmeniaTweenCurve.cosine));

        yield return null;
    }
}
