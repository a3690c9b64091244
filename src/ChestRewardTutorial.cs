/*
 * Plays the tutorial's chest animation on a Spine SkeletonGraphic. setPart always loads the wooden
 * (Common) animation names and then starts a coroutine that replays the idle animation three
 * times. For part 5 it then plays the open animation, shows a localized "connecting" label, waits
 * on the TutorialMatchController and asks it to show the reward dialog. The controller is looked
 * up in Start, so part 5 relies on Start having run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using Spine;
using Spine.Unity;
using DG.Tweening;

public class ChestRewardTutorial : MonoBehaviour
{
    public GameObject animationObject;
    public ChestType chestType;
    public chestAnimations anims;
    public SkeletonGraphic spine;
    public ChestState currentState;
    public TextMeshProUGUI connecting;
    TutorialMatchController mTutorialMatchController;

    void Start()
    {
        // Returns the first active TutorialMatchController. finalPart uses this reference without
        // a null check.
        mTutorialMatchController = FindObjectOfType<TutorialMatchController>();
    }

    /// <summary>
    /// Writes the idle and open animation names into anims. Uncommon also moves animationObject,
    /// and Rare and Epic also scale or move it; setting another type later does not undo these
    /// changes. Unknown types leave anims as it was.
    /// </summary>
    void setupChestByType(ChestType chestType)
    {
        switch (chestType)
        {
            case ChestType.Common:
                anims.idle =  "idle_wood";
                anims.open = "open_wood";
                break;
            case ChestType.Uncommon:
                anims.idle = "idle_iron";
                anims.open = "open_iron";
                animationObject.transform.localPosition = new Vector2(16.52f, animationObject.transform.localPosition.y);
                    break;
            case ChestType.Rare:
                anims.idle = "idle_permia";
                anims.open = "open_permia";
                animationObject.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
                break;
            case ChestType.Epic:
                anims.idle = "idle_jade";
                anims.open = "open_jade";
                animationObject.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
                animationObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(animationObject.GetComponent<RectTransform>().anchoredPosition.x, 86.18f);
                break;
            default:
                break;
        }
    }

    public void setPart(int part)
    {
        // The chestType field is ignored here: the names are always the wooden ones, set before
        // the coroutine reads anims.
        setupChestByType(ChestType.Common);
        // Part numbers outside 1 to 5 start no coroutine.
        switch (part)
        {
            case 1:
            case 2:
            case 3:
            case 4:
                StartCoroutine(normalPart());
                break;
            case 5:
                StartCoroutine(finalPart());
                break;
        }
    }

    IEnumerator normalPart()
    {
        // The 1.5 time scale stays on the AnimationState after the coroutine ends, so later
        // animations also play faster.
        spine.AnimationState.TimeScale = 1.5f;
        // Three non-looping idle plays, 0.75 s apart, take about 2.25 s in all.
        spine.AnimationState.SetAnimation(0, anims.idle, false);
        yield return new WaitForSeconds(0.75f);
        spine.AnimationState.SetAnimation(0, anims.idle, false);
        yield return new WaitForSeconds(0.75f);
        spine.AnimationState.SetAnimation(0, anims.idle, false);
        yield return new WaitForSeconds(0.75f);
    }

    IEnumerator finalPart()
    {
        // Yielding the nested coroutine makes the open animation wait until all three idle plays
        // are done.
        yield return normalPart();
        spine.AnimationState.SetAnimation(0, anims.open, false);
        yield return new WaitForSeconds(2f);
        connecting.text = Localization.getLocalization("connecting");
        connecting.gameObject.SetActive(true);

        // The wait ends as soon as either the controller stops waiting for inventory or its
        // tempDeck holds 7 or more cards.
        while (mTutorialMatchController.waitingForInventory && mTutorialMatchController.tempDeck.Count < 7)
        {
            yield return new WaitForEndOfFrame();
        }
        mTutorialMatchController.showRewardDialog();
    }


    /// <summary>
    /// Open does the same as Default and hides the animation object. Hold and unknown states change
    /// nothing. Animated shows the object and plays idle once.
    /// </summary>
    public void setState(ChestState state)
    {
        switch (state)
        {
            case ChestState.Default:
                animationObject.SetActive(false);
                break;
            case ChestState.Animated:
                animationObject.SetActive(true);
                spine.AnimationState.SetAnimation(0, anims.idle, false);
                break;
            case ChestState.Open:
                setState(ChestState.Default);
                break;
            case ChestState.Hold:
                break;
            default:
                break;
        }

    }
}
