/*
 * Builds one inbox entry from a mail message and routes its buttons to the mail scene controller.
 * setupMail copies the title, text and id, and picks the header icon and title color by mail type.
 * It picks the new or read icon by status and keeps the reward for event mails. For final and
 * skipped-advance reward mails it also spawns reward icons. Start connects the four buttons to
 * methods that pass this item to mMailSceneController, which must be assigned before any click.
 * setMessageAsRead swaps the status icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MailItemHelper : MonoBehaviour
{
    string messageID;
    public string type;
    public bool active;
    public int localMessageID;

    public Transform headerIcon;
    public Transform messageTypeIcon;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI subjectText;
    public TextMeshProUGUI messageText;
    public Transform rewardHolder;
    public Transform footer;

    public GameObject personIconPrefab;
    public GameObject groupIconPrefab;
    public GameObject newMailIconPrefab;
    public GameObject readMailIconPrefab;
    public GameObject developerIconPrefab;
    public GameObject eventIconPrefab;

    public Button activateButton;
    public Button deleteMessageButton;
    public Button replyButton;
    public Button claimRewardsButton;

    public MailSceneController mMailSceneController;
    /// <summary>
    /// Starts true; only setupMail sets it false, for status "new", and setMessageAsRead sets it
    /// true again.
    /// </summary>
    public bool isRead = true;
    static Dictionary<string, int> wc;

    /// <summary>
    /// Set only for event mail types that carry rewardInfo; otherwise it stays null and is passed
    /// on as null by claimRewards.
    /// </summary>
    MailReward reward;

    void Start()
    {
        activateButton.onClick.AddListener(activateThisMail);
        deleteMessageButton.onClick.AddListener(removeThisMail);
        replyButton.onClick.AddListener(reply);
        claimRewardsButton.onClick.AddListener(claimRewards);
    }

    public void setupMail(MailMessage mail)
    {
        titleText.text = mail.title;
        messageText.text = mail.text;
        messageID = mail.messageId;

        // Relies on the footer's child order: child 0 is shown and child 1 is hidden at setup.
        footer.GetChild(0).gameObject.SetActive(true);
        footer.GetChild(1).gameObject.SetActive(false);
        // These defaults stand for any type the switch does not name.
        GameObject headerPrefab = personIconPrefab;
        GameObject messagePrefab = newMailIconPrefab;
        type = mail.type;
        // An Animator must be on this object, because the event and named cases call SetBool on
        // it.
        Animator buttonAnimator = this.GetComponent<Animator>();
        // Only the exact string "new" counts as unread; any other status, including null, gets the
        // read icon.
        if (mail.status == "new")
        {
            isRead = false;
            messagePrefab = newMailIconPrefab;
        }
        else
        {
            
            messagePrefab = readMailIconPrefab;
        }
        switch (mail.type)
        {
            
            // This case keeps the reward but spawns no icons, unlike the two event cases below.
            // All three event types set "Normal" to false.
            case "eventReward":
                titleText.color = ClientConfig.eventFontColor;
                headerPrefab = eventIconPrefab;
                if (mail.rewardInfo != null)
                {
                    reward = mail.rewardInfo;
                }
                buttonAnimator.SetBool("Normal", false);
                break;
            case "eventFinalreward":
                titleText.color = ClientConfig.eventFontColor;
                headerPrefab = eventIconPrefab;
                if (mail.rewardInfo != null)
                {
                    reward = mail.rewardInfo;
                }
                buttonAnimator.SetBool("Normal", false);
                setRewardsToWindow(reward, rewardHolder);
                break;
            case "eventSkippedAdvanceReward":
                titleText.color = ClientConfig.eventFontColor;
                headerPrefab = eventIconPrefab;
                if (mail.rewardInfo != null)
                {
                    reward = mail.rewardInfo;
                }
                buttonAnimator.SetBool("Normal", false);
                setRewardsToWindow(reward, rewardHolder);
                break;
            case "feedbackReply":
                titleText.color = ClientConfig.developerFontColor;
                headerPrefab = developerIconPrefab;
                buttonAnimator.SetBool("Normal", true);
                break;
            case "developer":
                titleText.color = ClientConfig.userFontColor;
                headerPrefab = personIconPrefab;
                buttonAnimator.SetBool("Normal", true);
                break;
            case "info":
                titleText.color = ClientConfig.developerFontColor;
                headerPrefab = developerIconPrefab;
                buttonAnimator.SetBool("Normal", true);
                break;
            case "playerFeedback":
                titleText.color = ClientConfig.userFontColor;
                headerPrefab = personIconPrefab;
                buttonAnimator.SetBool("Normal", true);
                break;
            // Unknown types keep the default icons and the title color and leave the animator
            // untouched.
            default:
                break;
        }
        
        // Each call adds new icon children under the holders without removing old ones; zero local
        // position centers them.
        GameObject headerInstance = Instantiate(headerPrefab, headerIcon);
        headerInstance.transform.localPosition = new Vector3(0, 0, 0);
        GameObject messageInstance = Instantiate(messagePrefab, messageTypeIcon);
        messageInstance.transform.localPosition = new Vector3(0, 0, 0);
        
    }

    /// <summary>
    /// Uses the same coins, qual, tile order as the event window but also forces each icon to
    /// 142×158. A null reward adds nothing.
    /// </summary>
    public void setRewardsToWindow(MailReward reward, Transform parent)
    {
        if (reward != null)
        {
            for (int i = 0; i < reward.rewards.Length; i++)
            {
                CampaignReward innerreward = reward.rewards[i];
                GameObject rewardResource = null;
                if (innerreward.coins != 0)
                {
                    rewardResource = (GameObject)Resources.Load("EventRewards/coins");
                    rewardResource = Instantiate(rewardResource);
                }
                else if (innerreward.qual != 0)
                {
                    rewardResource = (GameObject)Resources.Load("EventRewards/qual");
                    rewardResource = Instantiate(rewardResource);
                }
                else if (innerreward.tile != null)
                {
                    rewardResource = (GameObject)Resources.Load("EventRewards/tile");
                    rewardResource = Instantiate(rewardResource);
                }
                if (rewardResource != null)
                {
                    rewardResource.transform.SetParent(parent, false);
                    rewardResource.GetComponent<RectTransform>().sizeDelta = new Vector2(142, 158);
                    EventUiReward itemScript = rewardResource.GetComponent<EventUiReward>();
                    if (itemScript != null)
                    {
                        itemScript.setReward(innerreward);
                    }
                }
            }
        }
    }

    public void setMessageAsRead()
    {
        // Destroy takes effect at the end of the frame, and this assumes the status icon is the
        // holder's first child.
        Destroy(messageTypeIcon.GetChild(0).gameObject);
        GameObject messageInstance = Instantiate(readMailIconPrefab, messageTypeIcon);
        messageInstance.transform.localPosition = new Vector3(0, 0, 0);
        isRead = true;
    }

    public string getMessageID()
    {
        return messageID;
    }

    public void activateThisMail()
    {
        mMailSceneController.activateMessage(this);
    }
    public void removeThisMail()
    {
        mMailSceneController.removeMessageFromInbox(this);
    }
    public void reply()
    {
        // The reply data is set before the view switch, so it is in place when view 3 opens.
        mMailSceneController.setupReply(titleText.text, messageText.text);
        mMailSceneController.switchView(3);
    }
    
    public void claimRewards()
    {
        // Passes the stored reward, which is null unless setupMail saw an event mail with
        // rewardInfo, along with this item.
        mMailSceneController.claimRewards(reward, this);
    }
}
