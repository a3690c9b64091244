/*
 * Drives a three-page screen of tasks and quests, chest offers and achievements. It fills each
 * page from engine-wide controllers, keeps the reward badge on each tab up to date, and routes
 * purchases and reward claims to the shop and player controllers. Start does its setup only when
 * the engine reports that the splash screen has started, and ends by launching a countdown to the
 * daily reset that updates once a second. Tab buttons and swipes both end in changeView;
 * ViewSnapHandler reaches it through scrollButtons with the dragged flag set, so the page is not
 * moved a second time.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class TaskSceneController : MonoBehaviour
{

    /// <summary>
    /// Filled once by populateChestView; playerUpdated sums their maxPurchaseAmount for the keys
    /// badge.
    /// </summary>
    public List<ChestItem> chestItems = new List<ChestItem>();
    public TextMeshProUGUI currentView;
    public TextMeshProUGUI subheaderText;
    public TextMeshProUGUI subheaderTime;
    public Button backButton;
    public Button keysButton;
    public Button tasksButton;
    public Button achievementsButton;

    public Image tasksRewardCountIcon;
    public TextMeshProUGUI tasksRewardCountnumber;
    public Image achievementRewardCountIcon;
    public TextMeshProUGUI achievementRewardCountnumber;
    public Image keysRewardCountIcon;
    public TextMeshProUGUI keysRewardCountnumber;

    public RectTransform taskContent;
    public RectTransform keysContent;
    public RectTransform achievementsContent;
    /// <summary>
    /// Scroll area of the tasks page, moved by scrolltasks.
    /// </summary>
    private ScrollRectNested taskScroll;
    public GameObject taskScroller;
    public GameObject achievementsScroller;
    public GameObject keysScroller;
    public GameObject achievementsPrefab;
    public GameObject taskPrefab;
    public GameObject chestPrefab;
    public GameObject nextQuestPrefab;
    private Animator taskAnimator;
	private Animator achievementsAnimator;
	private Animator keysAnimator;
    private int windowState = Animator.StringToHash("State");
    private int windowAnimate = Animator.StringToHash("Animate");
    /// <summary>
    /// Found in the scene at Start; changeView tells it to show page 0, 1 or 2.
    /// </summary>
    private ViewSnapHandler snapHandler;
    /// <summary>
    /// Item whose claim is still waiting for a reply; while it is non-null, further claims are
    /// ignored until rewardClaimed or claimFailed runs.
    /// </summary>
    private TaskItem toBeClaimed;
    private ShopController shop;
    /// <summary>
    /// Set by purchaseOffer and closed by purchaseSuccess or purchaseFail.
    /// </summary>
    private DialogBase waitingdialog;
    private PlayerController playerCont;
    public GameObject currentChest;
    public GameObject modality;
    private DailyRewardsController rewardsController;
    /// <summary>
    /// Handle of the countdown started in Start; updateSubheader uses it to stop itself.
    /// </summary>
    private Coroutine updateSubheaderCo;


    // Start is called before the first frame update
    void Start()
    {
        // Runs before the splash check, so the modal blocker is hidden even when the rest of setup
        // is skipped.
        setModality(false);

        // When this check fails, playerCont stays null, which is how OnDestroy and
        // OnApplicationQuit know there is nothing to unsubscribe.
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            currentChest = null;
            playerCont = Engine.Instance.playerController;
            shop = Engine.Instance.shopController;
            snapHandler = FindObjectOfType<ViewSnapHandler>();
            taskAnimator = taskScroller.GetComponent<Animator>();
            achievementsAnimator = achievementsScroller.GetComponent<Animator>();
            keysAnimator = keysScroller.GetComponent<Animator>();
			taskScroll = taskScroller.GetComponent<ScrollRectNested>();
			


			// RemoveAllListeners drops only listeners added at runtime; any set in the inspector
			// still run.
			keysButton.onClick.RemoveAllListeners();
            keysButton.onClick.AddListener(() =>
            {
                changeView(TaskType.Key, false);
            });

            tasksButton.onClick.RemoveAllListeners();
            tasksButton.onClick.AddListener(() =>
            {
                changeView(TaskType.Task, false);
            });

            achievementsButton.onClick.RemoveAllListeners();
            achievementsButton.onClick.AddListener(() =>
            {
                changeView(TaskType.Achievement, false);
            });


            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
            {
                changeView(TaskType.Back, false);
            });


            rewardsController = Engine.Instance.dailyRewardsController;
            // Order matters here. The view is set first, and the chest rows are built before
            // playerUpdated so that its keys badge can count them.
            changeView(TaskType.Task, false);
            populateChestView();
            playerUpdated();
            playerCont.onRewardClaimed += rewardClaimed;
            playerCont.onRewardClaimFailed += claimFailed;
            rewardsController.onDailyRewardsUpdated += playerUpdated;
            shop.onPurchaseSuccess += purchaseSuccess;
            shop.onPurchaseFailed += purchaseFail;
            Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;


            updateSubheaderCo = StartCoroutine(updateSubheader());
        }
    }

    void onBackButtonPress() {
        Engine.Instance.sceneHelper.LoadScene("MainMenu");
    }

    public void setModality(bool enabled)
    {
        modality.SetActive(enabled);
    }

    /// <summary>
    /// Refreshes the reset label and the countdown from rewardsController.dailiesTimeLeft once a
    /// second.
    /// </summary>
    IEnumerator updateSubheader()
    {
        while (true)
        {
            var left = rewardsController.dailiesTimeLeft;
            subheaderText.text = Localization.getLocalization("dailies_reset");
            subheaderTime.text = ValmeniaUtilities.timeSpan2string(left);

            // A negative time means the daily reset has passed. Player data is requested once and
            // the loop ends, also on the first pass, before the handle is assigned.
            if (left.CompareTo(System.TimeSpan.Zero)<0)
            {
                Engine.Instance.connection.requestPlayerData();
                if (updateSubheaderCo != null)
                {
                    StopCoroutine(updateSubheaderCo);
                }
                yield break;
            }

            // WaitForSeconds uses scaled time, so the countdown slows or pauses along with
            // Time.timeScale.
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// If the bought product carries a chest, an open-chest dialog is shown. Otherwise a generic
    /// success dialog is titled with the localized product name. In both cases the waiting dialog
    /// from purchaseOffer is then closed.
    /// </summary>
    void purchaseSuccess(OfferConfig offer, Product product)
    {
        print(offer.productId + " was succesfully purchased");
        if (product != null && product.chest != null)
        {
            DialogOpenChestsDetails chestDetails = new DialogOpenChestsDetails();
            chestDetails.chest = product.chest;
            DialogSystem.instance.createDialog(chestDetails);
        }
        else
        {
            DialogConfirmDetails details = new DialogConfirmDetails();
            details.title = Localization.getLocalization("product_" + offer.productId);
            details.content = Localization.getLocalization("dialog_purchase_success_content");
            DialogSystem.instance.createDialog(details);
        }
        waitingdialog.close();
    }
    /// <summary>
    /// The failure cause is itself used as a localization key, and its translation fills the
    /// "cause" parameter of the failure text.
    /// </summary>
    void purchaseFail(OfferConfig offer, string cause)
    {
        print(cause);
        DialogConfirmDetails details = new DialogConfirmDetails();
        details.title = Localization.getLocalization("product_" + offer.productId);
        details.content = Localization.getLocalization("dialog_purchase_failed_content",
            new LocalizationParameter[] { new LocalizationParameter
                {
                    Key = "cause",
                    Value = Localization.getLocalization(cause)
                } });
        DialogSystem.instance.createDialog(details);
        waitingdialog.close();
    }
    /// <summary>
    /// Creates one row on the keys page for each chest offer in the connection config, in config
    /// order. Each row's buy event goes straight to purchaseOffer.
    /// </summary>
    void populateChestView()
    {
        for (int i = 0; i < Engine.Instance.connection.config.offers.chests.Length; i++)
        {
            GameObject obj = Instantiate(chestPrefab, keysContent);
            ChestItem item = obj.GetComponent<ChestItem>();
            item.setOffer(Engine.Instance.connection.config.offers.chests[i]);
            item.onBuyOffer += purchaseOffer;
            chestItems.Add(item);
        }
    }

    void confirmPurchaseOffer(OfferConfig offer)
    {
        if (shop.canAfford(offer))
        {
            DialogConfirmPurchaseDetails details = new DialogConfirmPurchaseDetails();
            details.offer = offer;
            details.title = Localization.getLocalization("dialog_purchase_title");
            details.content = Localization.getLocalization("dialog_purchase_content");
            details.buttonYes = new DialogButtonDetails
            {
                buttonTitle = Localization.getLocalization("btn_yes"),
                action = () => purchaseOffer(offer)
            };
            details.buttonNo = new DialogButtonDetails
            {
                buttonTitle = Localization.getLocalization("btn_no"),
            };
            DialogSystem.instance.createDialog(details);
        }
    }
    /// <summary>
    /// Keeps the waiting dialog so that the purchase result handlers can close it, and only then
    /// starts the shop purchase.
    /// </summary>
    void purchaseOffer(OfferConfig offer)
    {
        var details = new DialogWaitingDetails();
        waitingdialog = DialogSystem.instance.createDialog(details);
        shop.purchaseProduct(offer);
    }
    /// <summary>
    /// Rebuilds the task and achievement pages from scratch and recomputes the three tab badges.
    /// Each badge's number and icon show only when its count is above zero; for example, 2 task
    /// rewards plus 1 quest reward show 3 on the tasks tab.
    /// </summary>
    void playerUpdated()
    {

        // Destroy takes effect at the end of the frame, so the old rows remain children until then
        // while the new rows are added after them.
        clearScrollers(taskContent);
        clearScrollers(achievementsContent);

        populateTasks(rewardsController.tasks, taskContent);
        // Quests go after the tasks in the same container, which is why the Quest view scrolls to
        // the bottom.
        populateTasks(rewardsController.quests, taskContent);
        populateTasks(rewardsController.achievement, achievementsContent);
        checkNextQuest();


        int count = playerCont.tasksRewards.Count + playerCont.questRewards.Count;
        tasksRewardCountnumber.text = count.ToString();
        tasksRewardCountnumber.enabled = count > 0;
        tasksRewardCountIcon.enabled = count > 0;

        count = playerCont.achievementsRewards.Count;
        achievementRewardCountnumber.text = count.ToString();
        achievementRewardCountnumber.enabled = count > 0;
        achievementRewardCountIcon.enabled = count > 0;


        // The keys badge is the total of maxPurchaseAmount across all chest rows.
        count = 0;
        foreach (var item in chestItems)
        {
            count += item.maxPurchaseAmount();
        }
        keysRewardCountnumber.text = count.ToString();
        keysRewardCountnumber.enabled = count > 0;
        keysRewardCountIcon.enabled = count > 0;

    }
    /// <summary>
    /// Passes the claimed level to the row that asked for it, and rows of type "real" also refresh
    /// their trophies. A reply that arrives with no claim pending is only printed. Either way the
    /// pending slot is cleared.
    /// </summary>
    void rewardClaimed(ServerMessageRewardClaimed msg)
    {
        print(msg);
        if(toBeClaimed != null)
        {
            toBeClaimed.rewardClaimed(msg.level);
            if (toBeClaimed.type == "real")
            {
                toBeClaimed.updateTrophies();
            }
        }
        toBeClaimed = null;
    }
    /// <summary>
    /// A claim starts only for a non-null reward and only when no other claim is pending; otherwise
    /// the request is dropped.
    /// </summary>
    public void claimRewards(TaskItem item, Reward reward)
    {
        if (reward != null && toBeClaimed == null)
        {
            toBeClaimed = item;
            playerCont.claimReward(reward);
        }
    }


    /// <summary>
    /// Forwards the quest id to the connection's change-quest request.
    /// </summary>
    public void removeQuest(TaskItem item, string questId)
    {
        Engine.Instance.connection.requestChangeQuest(questId);
    }


	/// <summary>
	/// Eases the task scroll from its current position to the target (1 is the top, 0 the bottom)
	/// over 0.2 seconds. At 60 fps, t grows by about 0.083 each frame and passes 1 after roughly 12
	/// frames. The final assignment lands exactly on the target, because the last interpolation
	/// step can overshoot.
	/// </summary>
	IEnumerator scrolltasks(float to)
	{
		float start = taskScroll.verticalNormalizedPosition;
		float t = 0;
		float time = 0.2f;
		while (t < 1)
		{
			t += Time.deltaTime / time;
			taskScroll.verticalNormalizedPosition = Mathf.LerpUnclamped(start, to, t);
			yield return null;
		}
		taskScroll.verticalNormalizedPosition = to;
	}
	
	/// <summary>
	/// Sets the tab highlights, the page and the header for the chosen type. Task and Quest both
	/// show page 0 and differ only in scroll direction. When dragged is true the swipe handler has
	/// already moved the page, so moveToView is skipped.
	/// </summary>
	public void changeView(TaskType type, bool dragged = false)
    {
        switch (type)
        {
  			case TaskType.Task:
                taskMode(true);
                achievementsMode(false);
                keysMode(false);
				StartCoroutine(scrolltasks(1));
				if (!dragged)
                {

                    snapHandler.moveToView(0);
                }
                currentView.text = Localization.getLocalization("Tasks and quests");
                subheaderText.enabled = true;
                subheaderTime.enabled = true;
                break;
            case TaskType.Quest:
                taskMode(true);
                achievementsMode(false);
                keysMode(false);
				StartCoroutine(scrolltasks(0));
				if (!dragged)
                {

                    snapHandler.moveToView(0);
                }
                currentView.text = Localization.getLocalization("Tasks and quests");
                subheaderText.enabled = true;
                subheaderTime.enabled = true;
				break;
            case TaskType.Key:
                taskMode(false);
                achievementsMode(false);
                keysMode(true);
				if (!dragged)
                {
                    snapHandler.moveToView(1);
                }
                currentView.text = Localization.getLocalization(" Chest rewards");
                subheaderText.enabled = false;
                subheaderTime.enabled = false;
				break;
            case TaskType.Achievement:
                taskMode(false);
                achievementsMode(true);
                keysMode(false);
				if (!dragged)
                {
                    snapHandler.moveToView(2);
                }
                currentView.text = Localization.getLocalization("Achievements");
                subheaderText.enabled = false;
                subheaderTime.enabled = false;
				break;
            // Back leaves for the main menu, as the platform back button does.
            case TaskType.Back:
                Engine.Instance.sceneHelper.LoadScene("MainMenu");
                break;
            default:
                break;
        }

    }
    

    /// <summary>
    /// Destroys every child of parent; since destruction is deferred to the end of the frame, the
    /// loop still visits every child.
    /// </summary>
    public void clearScrollers(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Turns each entry into a row: type "real" uses the achievement prefab, while "task" and
    /// "quest" use the task prefab. Entries of any other type are skipped. All fields are copied in
    /// before setupItem runs, and the controller reference is assigned after it.
    /// </summary>
    public void populateTasks(List<TaskItemInfo> list, Transform parent)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type == "real")
            {
                GameObject obj = Instantiate(achievementsPrefab, parent);
                AchievementItem item = obj.GetComponent<AchievementItem>();
                item.type = list[i].type;
                item.id = list[i].id;
                item.trophys = list[i].trophys;
                item.current = list[i].current;
                item.achievement = list[i].achievement;
                item.achievementProgress = list[i].achievementProgress;
                item.unclaimedRewards = list[i].unclaimedRewards;
                item.type = list[i].type;
                item.goTarget = list[i].goTarget;
                item.allowRefresh = list[i].allowRefresh;
                item.setupItem();
                item.tasksceneController = this;
            }
            else if (list[i].type == "task" || list[i].type == "quest")
            {
                GameObject obj = Instantiate(taskPrefab, parent);
                TaskItem item = obj.GetComponent<TaskItem>();
                item.type = list[i].type;
                item.id = list[i].id;
                item.trophys = list[i].trophys;
                item.current = list[i].current;
                item.achievement = list[i].achievement;
                item.achievementProgress = list[i].achievementProgress;
                item.unclaimedRewards = list[i].unclaimedRewards;
                item.type = list[i].type;
                item.goTarget = list[i].goTarget;
                item.allowRefresh = list[i].allowRefresh;
                item.setupItem();
                item.tasksceneController = this;
            }
        }
    }

    /// <summary>
    /// Appends a next-quest row after the existing rows when two or fewer quests are listed; for
    /// example, with 2 quests it appears, and with 3 it does not.
    /// </summary>
    void checkNextQuest()
    {
        if (rewardsController.quests.Count <= 2)
        {
            GameObject obj = Instantiate(nextQuestPrefab, taskContent);
            obj.transform.localScale = new Vector3(1f, 1f, 1f);
            NextQuestTaskItem item = obj.GetComponent<NextQuestTaskItem>();
            item.setupItem();
            item.tasksceneController = this;
        }
    }

    /// <summary>
    /// Called by ViewSnapHandler. The page index is cast directly to TaskType, so the enum's
    /// numeric values decide which view a swipe selects.
    /// </summary>
    public void scrollButtons(int view)
    {
        changeView((TaskType)view, true);
    }

    /// <summary>
    /// Shows or hides the second child under the tasks button's parent; the achievements and keys
    /// variants rely on the same hierarchy.
    /// </summary>
    void taskMode(bool enabled)
    {
        tasksButton.transform.parent.GetChild(1).gameObject.SetActive(enabled);
    }
    void achievementsMode(bool enabled)
    {
        achievementsButton.transform.parent.GetChild(1).gameObject.SetActive(enabled);
    }
    void keysMode(bool enabled)
    {
        keysButton.transform.parent.GetChild(1).gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Clears the pending claim so that a new one can start.
    /// </summary>
    void claimFailed(string cause)
    {
        Debug.Log("OnMessageClaimFailed: " + cause);
        toBeClaimed = null;
    }
    /// <summary>
    /// Makes the same unsubscriptions as OnDestroy; removing a handler that is already gone is a
    /// no-op for ordinary C# events.
    /// </summary>
    private void OnApplicationQuit()
    {
        print("OnApplicationQuit");
        if (playerCont != null)
        {
            playerCont.onRewardClaimed -= rewardClaimed;
            playerCont.onRewardClaimFailed -= claimFailed;
            rewardsController.onDailyRewardsUpdated -= playerUpdated;
            shop.onPurchaseSuccess -= purchaseSuccess;
            shop.onPurchaseFailed -= purchaseFail;
        }
    }
    /// <summary>
    /// playerCont is set only after the splash check passes, so it shows whether Start subscribed.
    /// The back-button handler is removed separately, guarded by Engine.Instance.
    /// </summary>
    private void OnDestroy()
    {
        print("OnDestroy");
        if (playerCont != null)
        {
            playerCont.onRewardClaimed -= rewardClaimed;
            playerCont.onRewardClaimFailed -= claimFailed;
            rewardsController.onDailyRewardsUpdated -= playerUpdated;
            shop.onPurchaseSuccess -= purchaseSuccess;
            shop.onPurchaseFailed -= purchaseFail;
        }
        if (Engine.Instance != null)
        {
            Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        }
    }

    /// <summary>
    /// Plays the claim-keys sound the given number of times, 0.1 seconds apart; with 0 repeats it
    /// plays nothing.
    /// </summary>
    public void claimKeysSound(uint repeats)
    {
        StartCoroutine(claimKeysSoundCR(repeats));
    }

    IEnumerator claimKeysSoundCR(uint repeats)
    {
        for (uint i = 0u; i < repeats; i++)
        {
            AudioManager.Instance.PlaySound(SfxSingle.claim_keys, 1f, 0);
            yield return new WaitForSeconds(0.1f);
        }
        yield return null;
    }
}
