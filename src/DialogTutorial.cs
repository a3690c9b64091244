/*
 * Shows one step of a tutorial. A mask widens to reveal the step's section, and balls for earlier
 * steps appear at once. The current step's ball fades in and briefly carries a yellow-ball
 * overlay, and an animator trigger fires after half a second. Steps other than 5 get a confirm
 * button. With button details, a tap plays a go-away animation and then runs the given action and
 * closes; without details, it closes directly. Step 5 hides the button.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogTutorialDetails : DialogBaseDetails
{
    /// <summary>
    /// 1-5
    /// </summary>
    public int part;

    public DialogButtonDetails buttonYes;

    public DialogTutorialDetails()
        : base(DialogType.tutorial)
    {
        this.opacity = 0.8f;
    }
}

public class DialogTutorial : DialogBase
{
    private int currentPart;

    public RectTransform mask;
    public Button buttonYes;
    public TextMeshProUGUI buttonYesText;

    public ChestRewardTutorial chest;

    public GameObject[] images;

    public GameObject[] balls;

    public GameObject yellowBallPrefab;

    private Animator anim;

    private DialogTutorialDetails confirmDetail;

    /// <summary>
    /// Animator parameter names are hashed once, so `SetTrigger` does not hash strings on every
    /// call.
    /// </summary>
    private int turnChangeHash = Animator.StringToHash("TurnChange");
    private int goAwayHash = Animator.StringToHash("GoAway");

    public override void setDetails(DialogBaseDetails details)
    {
        // The animator is fetched first because the go-away and turn-change coroutines both rely
        // on it.
        anim = GetComponentInChildren<Animator>();

        base.setDetails(details);
        confirmDetail = details as DialogTutorialDetails;
        currentPart = confirmDetail.part;
        chest.setPart(currentPart);

        // Step 5 wires no button at all, since the button is hidden further down.
        if (currentPart != 5)
        {
            if (confirmDetail.buttonYes != null)
            {
                DialogButtonDetails btnDetail = confirmDetail.buttonYes;
                buttonYesText.text = btnDetail.buttonTitle;
                buttonYes.onClick.RemoveAllListeners();
                buttonYes.onClick.AddListener(
                    () => { playGoAwayAnimation(btnDetail.action); });
            }
            else
            {
                buttonYesText.text = "ok";
                // Without button details the button reads "ok" and closes at once, with no go-away
                // animation.
                buttonYes.onClick.AddListener(this.close);
            }
        }

        // Each step widens the mask over one span of x values: step 2 from 80 to 200, step 3 from
        // 230 to 350, step 4 from 380 to 500 and step 5 from 530 to 650. Step 1 has no mask
        // animation.
        if (currentPart == 2)
        {
            StartCoroutine(animateParts(80, 200, 1));
        }

        if (currentPart == 3)
        {
            StartCoroutine(animateParts(230, 350, 1));
        }

        if (currentPart == 4)
        {
            StartCoroutine(animateParts(380, 500, 1));
        }

        if (currentPart == 5)
        {
            buttonYes.gameObject.SetActive(false);
            StartCoroutine(animateParts(530, 650, 1));
        }

        StartCoroutine(spawnBalls(currentPart));

        StartCoroutine(delayMissionComplete());
    }

    IEnumerator spawnBalls(int part)
    {
        // A step above the number of balls ends the coroutine before anything is shown.
        if (part < 0 || part > balls.Length)
        {
            yield break;
        }

        // Balls for earlier steps appear fully opaque at once; for step 3, these are balls 0 and
        // 1.
        for (int i = 0; i < part - 1; i++)
        {
            balls[i].gameObject.SetActive(true);
            balls[i].GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }

        // The first step fades its ball in immediately over 1.5 s. Later steps wait 0.9 s and fade
        // over 0.5 s, following the earlier balls that are already visible.
        if (part == 1)
        {
            balls[part - 1].gameObject.SetActive(true);
            StartCoroutine(balls[part - 1].GetComponent<Graphic>()
                .fade(1f, 1.5f, ValmeniaTweenCurve.cosine));
            yield return new WaitForSeconds(1.0f);
        }
        else
        {
            yield return new WaitForSeconds(0.9f);
            balls[part - 1].gameObject.SetActive(true);
            StartCoroutine(balls[part - 1].GetComponent<Graphic>()
                .fade(1f, 0.5f, ValmeniaTweenCurve.cosine));
            yield return new WaitForSeconds(0.3f);
        }

        // The yellow overlay is centred on the current ball and removed after 1.5 s.
        GameObject ballClone = Instantiate(yellowBallPrefab);
        ballClone.transform.SetParent(balls[part - 1].transform, false);
        ballClone.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(1.5f);
        Destroy(ballClone);
    }

    /// <summary>
    /// Listeners are cleared before hiding, so a tap on the button while hiding does nothing.
    /// </summary>
    public override void close()
    {
        buttonYes.onClick.RemoveAllListeners();
        HideAndClose();
    }

    private void playGoAwayAnimation(UnityAction action)
    {
        // The button's tap leaves with this dialog, so a second tap during the wait does nothing.
        buttonYes.onClick.RemoveAllListeners();
        StartCoroutine(playGoAwayAnimationCR(action));
    }

    /// <summary>
    /// The button image and text fade out over 0.5 s while the go-away animation plays. The
    /// caller's action runs only after 2 s, and then the dialog closes.
    /// </summary>
    IEnumerator playGoAwayAnimationCR(UnityAction action)
    {
        anim.SetTrigger(goAwayHash);
        StartCoroutine(buttonYes.GetComponent<Image>()
            .fade(0f, 0.5f, ValmeniaTweenCurve.cosine));
        StartCoroutine(buttonYesText.GetComponent<Graphic>()
            .fade(0f, 0.5f, ValmeniaTweenCurve.cosine));

        yield return new WaitForSeconds(2.0f);

        action.Invoke();
        close();
    }

    IEnumerator delayMissionComplete()
    {
        yield return new WaitForSeconds(0.5f);
        anim.SetTrigger(turnChangeHash);
    }

    /// <summary>
    /// Keeps the mask's current height and moves only its width. Because `LerpUnclamped` can
    /// overshoot on the last frame, the width is set exactly to `to` afterwards.
    /// </summary>
    IEnumerator animateParts(float from, float to, float time)
    {
        yield return new WaitForSeconds(0.4f);
        Vector2 start = new Vector2(from, mask.sizeDelta.y);
        Vector2 end = new Vector2(to, mask.sizeDelta.y);

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime / time;
            mask.sizeDelta = Vector2.LerpUnclamped(start, end, t);
            yield return null;
        }

        mask.sizeDelta = end;
    }
}
