/*
 * Lays out a feedback input box and the chat view above it while the user types on Android,
 * lifting the box above the on-screen keyboard. toggle(true) turns on the per-frame layout in
 * Update and hides the send button; toggle(false) turns it off and puts the box and text back at
 * fixed positions. Each frame, Update sizes the box to the text height. It then asks
 * moveChatWindow how much of the screen the visible display frame leaves out, shrinks the chat by
 * those amounts and scrolls it to the bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeedbackHelper : MonoBehaviour {

    public Text infotext;
    bool isInputting;
    public RectTransform feedbackBox;
    public TextMeshProUGUI text;
    RectTransform textRect;
    public RectTransform chatRect, mask;
    public RectTransform canvasRect;
    public Button send;
    bool titleFocused, feedbackFocused;
    float startingHeight;
    float newHeight;

    Vector2 writeSize = new Vector2(500, 275);
    Vector2 normalSize = new Vector2(500, 75);


    void Start () {
        textRect = text.GetComponent<RectTransform>();
        // A bottom pivot keeps the text's lower edge fixed, so added lines grow it upward.
        textRect.pivot = new Vector2(.501f, 0);
        // Chat height used when the keyboard is closed and the box is at its minimum.
        startingHeight = 550;
    }

    public void toggle(bool mode)
    {
        if (mode)
        {
            isInputting = true;
            send.gameObject.SetActive(false);
        }
        else
        {
            isInputting = false;
            feedbackBox.anchoredPosition = new Vector3(0, 170, 0);
            text.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 15);
            send.gameObject.SetActive(true);
        }

    }

    void Update()
    {
        if (isInputting)
        {
            // Above 60 units of text, the box and mask track the text height plus 15 padding.
            // Below 60 the box is held at 60, and exactly 60 changes nothing.
            if (textRect.sizeDelta.y > 60)
            {
                feedbackBox.sizeDelta = new Vector2(feedbackBox.sizeDelta.x, textRect.sizeDelta.y + 15);
                mask.sizeDelta = new Vector2(mask.sizeDelta.x, textRect.sizeDelta.y + 15);
            }
            else if (textRect.sizeDelta.y < 60)
            {
                feedbackBox.sizeDelta = new Vector2(feedbackBox.sizeDelta.x, 60);
            }

           
            newHeight = moveChatWindow();

            // When the box is at its minimum and no keyboard space is reported, the chat goes back
            // to its full starting height.
            if (feedbackBox.rect.height < 61 && newHeight == 0)
            {
                chatRect.sizeDelta = new Vector2(chatRect.rect.width, startingHeight);
                chatRect.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
            }
            else if (newHeight > 0f || feedbackBox.rect.height > 85)
            {
                // Example: keyboard value 300 and box height 60 give 550 + 120 − 360 = 310.
                chatRect.sizeDelta = new Vector2(chatRect.rect.width, startingHeight + 120 - (newHeight + feedbackBox.sizeDelta.y));
                chatRect.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
            }
        }
    }
    
    float moveChatWindow()
    {
        int height = 0;
        // Uses Unity's Android Java interop to reach the activity's view and read its visible
        // display frame.
        using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject playerView = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView");
            using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect"))
            {
                playerView.Call("getWindowVisibleDisplayFrame", rect);

                // Pixels hidden by the keyboard. For example, a 1920 screen with a 1200 visible
                // frame gives 720. On a 1600-unit canvas that becomes 720 / 1920 × 1600 = 600
                // canvas units.
                height = (Screen.height - rect.Call<int>("height"));
                print(height);
                float value = (((float)height / (float)Screen.height) * canvasRect.rect.height);
                // The box sits 120 units above the top of the keyboard area; the same value is
                // returned to Update.
                feedbackBox.anchoredPosition = new Vector2(0, value+120);
                infotext.text = (Screen.height.ToString() + " vs " + (value) + " vs " + height);
                return value;
            }
        }

    }
}
