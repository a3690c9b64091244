using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mail scene: an inbox with one MailItemHelper per message, newest on top, and a feedback
/// chat with the developers. views are the scene's pages: 0 the inbox, 1 the feedback chat, 2 a
/// new feedback message, 3 a reply to a mail (MailItemHelper.reply opens it).
/// </summary>
public class MailSceneController : MonoBehaviour
{
    public GameObject[] views;

    public Transform inboxContent;
    public GameObject mailItemPrefab;

    public Transform chatContent;
    public GameObject chatItemPrefab;
    public FeedbackWIndowHelper chatWindow;
    public FeedbackHelper feedback;

    public TMPro.TextMeshProUGUI replyTitle;
    public TMPro.TextMeshProUGUI replyText;

    private const int chatView = 1;

    private MailController mMail;
    private PlayerController mPlayer;
    private MailItemHelper mActiveItem;
    private MailItemHelper mClaimingItem;
    private string mReplyTitle;
    private int mView;

    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            mMail = Engine.Instance.mailController;
            mPlayer = Engine.Instance.playerController;
            mMail.onInboxUpdate += refresh;
            mPlayer.onRewardClaimed += rewardClaimed;
            mPlayer.onRewardClaimFailed += rewardClaimFailed;
            ServerMessageFeedbackFailed.onMessage += feedbackFailed;
            Engine.Instance.platformInterface.backButtonPress += backButton;
            refresh();
            switchView(0);
        }
    }

    void OnDestroy()
    {
        if (mMail != null)
        {
            mMail.onInboxUpdate -= refresh;
            mPlayer.onRewardClaimed -= rewardClaimed;
            mPlayer.onRewardClaimFailed -= rewardClaimFailed;
            ServerMessageFeedbackFailed.onMessage -= feedbackFailed;
        }
        if (Engine.Instance != null)
        {
            Engine.Instance.platformInterface.backButtonPress -= backButton;
        }
    }

    /// <summary>
    /// Rebuilds the inbox and the chat from MailController's lists. A mail shows its claim button
    /// only while its reward waits to be claimed; messages that come in while the chat is open are
    /// read there.
    /// </summary>
    private void refresh()
    {
        mActiveItem = null;
        mClaimingItem = null;
        clear(inboxContent);
        if (inboxContent != null && mailItemPrefab != null)
        {
            for (int i = mMail.messages.Count - 1; i >= 0; i--)
            {
                MailItemHelper item = Instantiate(mailItemPrefab, inboxContent).GetComponent<MailItemHelper>();
                item.mMailSceneController = this;
                item.localMessageID = i;
                item.setupMail(mMail.messages[i]);
                item.claimRewardsButton.gameObject.SetActive(rewardPending(mMail.messages[i].rewardInfo));
            }
        }

        clear(chatContent);
        if (chatContent != null && chatItemPrefab != null)
        {
            foreach (MailMessage mail in mMail.feedbackMessages)
            {
                ChatItemHelper chat = Instantiate(chatItemPrefab, chatContent).GetComponent<ChatItemHelper>();
                chat.messageId = mail.messageId;
                chat.setupChatItem(mail, DateTimeOffset.FromUnixTimeSeconds(mail.timeStamp).LocalDateTime);
            }
        }
        if (mView == chatView)
        {
            mMail.setChatMessagesAsShown();
            scrollChat();
        }
    }

    private bool rewardPending(MailReward reward)
    {
        if (reward == null)
        {
            return false;
        }
        foreach (List<Reward> list in new[] { mPlayer.otherRewards, mPlayer.pvpEventRewards, mPlayer.campaignRewards })
        {
            if (list.Exists(r => r.rewardId == reward.rewardId && r.level == reward.level))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The chat window scrolls from the next frame on, after its own Start has run, unless the chat
    /// was left in the meantime.
    /// </summary>
    private void scrollChat()
    {
        if (chatWindow != null && chatWindow.gameObject.activeInHierarchy)
        {
            StartCoroutine(scrollChatLater());
        }
    }

    private IEnumerator scrollChatLater()
    {
        yield return null;
        if (chatWindow.gameObject.activeInHierarchy)
        {
            yield return chatWindow.scrollDown();
        }
    }

    private static void clear(Transform content)
    {
        if (content != null)
        {
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Opens the tapped mail and shows its buttons, or closes it when it was open. Only one mail is
    /// open at a time; an unread mail is marked read here and at the server.
    /// </summary>
    public void activateMessage(MailItemHelper item)
    {
        if (mActiveItem != null && mActiveItem != item)
        {
            setOpen(mActiveItem, false);
        }
        setOpen(item, !item.active);
        mActiveItem = item.active ? item : null;

        if (item.active && !item.isRead)
        {
            item.setMessageAsRead();
            mMail.sendMessageShownMessage(item.getMessageID());
        }
    }

    /// <summary>
    /// An open mail swaps the footer's first child (the closed look) for its second (the buttons).
    /// </summary>
    private static void setOpen(MailItemHelper item, bool open)
    {
        item.active = open;
        if (item.footer != null && item.footer.childCount > 1)
        {
            item.footer.GetChild(0).gameObject.SetActive(!open);
            item.footer.GetChild(1).gameObject.SetActive(open);
        }
    }

    /// <summary>
    /// Deletes the mail at the server and from the inbox.
    /// </summary>
    public void removeMessageFromInbox(MailItemHelper item)
    {
        string id = item.getMessageID();
        mMail.sendRemoveMessage(id);
        mMail.messages.RemoveAll(m => m.messageId == id);
        mMail.updateInbox();
    }

    /// <summary>
    /// Prepares an answer to a mail: its title becomes "Re: title" and its text is quoted.
    /// </summary>
    public void setupReply(string title, string text)
    {
        mReplyTitle = "Re: " + title;
        if (replyTitle != null)
        {
            replyTitle.text = mReplyTitle;
        }
        if (replyText != null)
        {
            replyText.text = text;
        }
    }

    /// <summary>
    /// Shows views[view] and hides the others. The chat marks its messages read and scrolls to the
    /// newest; the inbox drops a reply that was not sent.
    /// </summary>
    public void switchView(int view)
    {
        mView = view;
        if (views != null)
        {
            for (int i = 0; i < views.Length; i++)
            {
                if (views[i] != null)
                {
                    views[i].SetActive(i == view);
                }
            }
        }

        if (view == 0)
        {
            mReplyTitle = null;
        }
        else if (view == chatView)
        {
            mMail.setChatMessagesAsShown();
            scrollChat();
        }
    }

    /// <summary>
    /// Sends text to the developers, as the answer set up by setupReply or as new feedback, and
    /// shows the chat. The server's answer brings the message back into the chat.
    /// </summary>
    public void sendFeedback(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        mMail.sendFeedbackMessage(mReplyTitle ?? "Feedback", text);
        mReplyTitle = null;
        switchView(chatView);
    }

    /// <summary>
    /// The Send button of the new feedback view: sends the typed text.
    /// </summary>
    public void sendFeedback()
    {
        sendFeedback(feedback.text.text);
    }

    /// <summary>
    /// Claims the mail's reward; its button stays off while the claim is answered. A mail without a
    /// reward, or a claim while another is open, does nothing.
    /// </summary>
    public void claimRewards(MailReward reward, MailItemHelper item)
    {
        if (reward == null || mClaimingItem != null)
        {
            return;
        }
        mClaimingItem = item;
        item.claimRewardsButton.interactable = false;
        mMail.claimReward(reward);
    }

    private void rewardClaimed(ServerMessageRewardClaimed msg)
    {
        if (mClaimingItem != null)
        {
            mClaimingItem.claimRewardsButton.gameObject.SetActive(false);
            mClaimingItem = null;
        }
    }

    private void rewardClaimFailed(string cause)
    {
        if (mClaimingItem == null)
        {
            return;
        }
        mClaimingItem.claimRewardsButton.interactable = true;
        mClaimingItem = null;
        showFailure("dialog_claim_failed_title", cause);
    }

    /// <summary>
    /// The server refused the feedback (e.g. an empty text).
    /// </summary>
    private void feedbackFailed(ServerMessageFeedbackFailed msg)
    {
        showFailure("dialog_feedback_failed_title", msg.cause);
    }

    /// <summary>
    /// A confirm dialog with the localized title and the localized cause.
    /// </summary>
    private static void showFailure(string titleKey, string cause)
    {
        DialogConfirmDetails details = new DialogConfirmDetails();
        details.title = Localization.getLocalization(titleKey);
        details.content = Localization.getLocalization(cause);
        DialogSystem.instance.createDialog(details);
    }

    /// <summary>
    /// Goes back to the inbox from the other views, and from the inbox to the main menu.
    /// </summary>
    public void backButton()
    {
        if (mView != 0)
        {
            switchView(0);
        }
        else
        {
            Engine.Instance.sceneHelper.LoadScene("MainMenu");
        }
    }
}
