/*
 * Shows a chest offer in the shop and runs its opening. setOffer derives the chest type from the
 * product id and picks the sprites, texts, price and Spine animation names for it. When the game
 * came through the splash screen, it also subscribes to player data updates. Each update compares
 * the player's chest tokens for that type with the offer's cost and switches between a plain
 * button and an animated idle chest. Tapping an animated chest plays the opening on a centred copy
 * in a coroutine, registered on TaskSceneController so only one opens at a time, and then fires
 * the purchase.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;


public enum ChestType
{
  Common, Uncommon, Rare, Epic
}

public enum ChestState
{
  Default, Animated, Open, Hold
}

/// <summary>
/// Spine animation names for the idle loop and for the opening, filled in by setupChestByType.
/// </summary>
public struct chestAnimations
{
  public string idle { get; set; }
  public string open { get; set; }
}

public class ChestItem : ShopItem
{
  public Image keyBackground;
  public GameObject animationObject;
  public Button openChestButton;
  public Button doneButton;
  public TextMeshProUGUI title;
  public TextMeshProUGUI content;
  public TextMeshProUGUI price;
  public ChestType chestType;
  public Sprite[] backgrounds;
  public Sprite[] openedBackgrounds;
  public Sprite[] keyBackgrounds;
  public chestAnimations anims;

  SkeletonGraphic spine;

  PlayerController player;

  TaskSceneController taskSceneController;
  /// <summary>
  /// Set together with each setState call in updateState; setStateWithButton reads it to decide
  /// whether a tap opens the chest.
  /// </summary>
  public ChestState currentState;

  /// <summary>
  /// Product ids in ChestType order, so the id at position i belongs to (ChestType)i.
  /// </summary>
  string[] id2index = new string[] { "comChest", "uncChest", "rareChest", "epicChest" };

  void Start()
  {
    if (openChestButton != null)
    {
      openChestButton.onClick.RemoveAllListeners();
      openChestButton.onClick.AddListener(() =>
      {
        setStateWithButton();
      });
      openChestButton.gameObject.SetActive(true);
    }
    taskSceneController = FindObjectOfType<TaskSceneController>();
  }

  /// <summary>
  /// Sets chestType as a side effect; an unknown id returns 0 and leaves chestType as it was.
  /// </summary>
  int indexFor(string id)
  {
    for (int i = 0; i < id2index.Length; i++)
    {
      if (id == id2index[i])
      {
        chestType = (ChestType)i;
        return i;
      }
    }
    return 0;
  }

  public override void setOffer(OfferConfig aOffer)
  {
    base.setOffer(aOffer);
    print(aOffer.type);
    // This index selects the sprites below and, through chestType, the setup done in
    // setupChestByType.
    int index = indexFor(aOffer.productId);
    openChestButton.GetComponent<Image>().sprite = backgrounds[index];
    doneButton.GetComponent<Image>().sprite = openedBackgrounds[index];

    // spine and anims must be ready before updateState runs, because the Animated state plays
    // anims.idle on spine.
    spine = animationObject.GetComponent<SkeletonGraphic>();
    anims = new chestAnimations();
    setupChestByType();

    if (Engine.Instance.checkIfSplashscreenStarted())
    {
      player = Engine.Instance.playerController;
      updateState();
      // Without the splash screen, player stays null and no state update or subscription happens;
      // the handlers below only unsubscribe when player was set.
      player.onPlayerDataUpdated += updateState;
    }
    keyBackground.sprite = keyBackgrounds[index];
    title.text = Localization.getLocalization("product_" + aOffer.productId);
    content.text = Localization.getLocalization("product_" + aOffer.productId+"_content");
  }

  void OnApplicationQuit()
  {
    if (player != null)
      player.onPlayerDataUpdated -= updateState;
  }

  void OnDestroy()
  {
    if (player != null)
      player.onPlayerDataUpdated -= updateState;
  }

  void updateState()
  {
    ChestTokens tokens = player.chestTokens;
    // A chest turns animated once the player holds at least the offer's token cost for its type.
    if (chestType == ChestType.Common && tokens.ctCom >= offer.ctCom)
    {
      currentState = ChestState.Animated;
      setState(ChestState.Animated);
    }
    else if (chestType == ChestType.Uncommon && tokens.ctUnc >= offer.ctUnc)
    {
      currentState = ChestState.Animated;
      setState(ChestState.Animated);
    }
    else if (chestType == ChestType.Rare && tokens.ctRare >= offer.ctRare)
    {
      currentState = ChestState.Animated;
      setState(ChestState.Animated);
    }
    else if (chestType == ChestType.Epic && tokens.ctEpic >= offer.ctEpic)
    {
      currentState = ChestState.Animated;
      setState(ChestState.Animated);
    }
    else {
      currentState = ChestState.Default;
      setState(ChestState.Default);
    }
  }

  /// <summary>
  /// Counts how many chests of this type the tokens pay for: 7 tokens at a cost of 3 give 2. Zero
  /// tokens return 0 before any division.
  /// </summary>
  public int maxPurchaseAmount()
  {
    ChestTokens tokens = player.chestTokens;
    if (chestType == ChestType.Common)
    {
      if (tokens.ctCom == 0) return 0;
      else return Mathf.FloorToInt(tokens.ctCom / offer.ctCom);
    }
    if (chestType == ChestType.Uncommon)
    {
      if (tokens.ctUnc == 0) return 0;
      else return Mathf.FloorToInt(tokens.ctUnc / offer.ctUnc);
    }
    if (chestType == ChestType.Rare)
    {
      if (tokens.ctRare == 0) return 0;
      else return Mathf.FloorToInt(tokens.ctRare / offer.ctRare);
    }
    if (chestType == ChestType.Epic)
    {
      if (tokens.ctEpic == 0) return 0;
      else return Mathf.FloorToInt(tokens.ctEpic / offer.ctEpic);
    }
    else
    {
      return 0;
    }
  }

  void setupChestByType()
  {
    switch (chestType)
    {
      case ChestType.Common:
        price.text = offer.ctCom.ToString();
        anims.idle = "idle_wood";
        anims.open = "open_wood";
        break;
      case ChestType.Uncommon:
        price.text = offer.ctUnc.ToString();
        anims.idle = "idle_iron";
        anims.open = "open_iron";
        // Each type sets its own layout offset or scale on the animation object; Common keeps the
        // prefab's values.
        animationObject.transform.localPosition = new Vector2(16.52f, animationObject.transform.localPosition.y);
        break;
      case ChestType.Rare:
        price.text = offer.ctRare.ToString();
        anims.idle = "idle_permia";
        anims.open = "open_permia";
        animationObject.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
        break;
      case ChestType.Epic:
        price.text = offer.ctEpic.ToString();
        anims.idle = "idle_jade";
        anims.open = "open_jade";
        animationObject.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
        animationObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(animationObject.GetComponent<RectTransform>().anchoredPosition.x, 86.18f);
        break;
    }

  }
  //Starts chest opening process
  void setStateWithButton()
  {
    if (currentState == ChestState.Animated)
    {
      setState(ChestState.Open);
    }
  }
  public void setState(ChestState state)
  {
    switch (state)
    {
      case ChestState.Default:
        openChestButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        animationObject.SetActive(false);
        break;
      case ChestState.Animated:
        // The button image goes fully transparent so the Spine chest shows in its place while the
        // button stays active.
        openChestButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        animationObject.SetActive(true);
        spine.AnimationState.SetAnimation(0, anims.idle, true);
        break;
      case ChestState.Open:
        // A chest already being opened in the scene blocks a second one. In either case this item
        // returns to its plain look, since the copy carries the animation.
        if (taskSceneController.currentChest == null)
        {
          StartCoroutine(chestOpeningProcess());
        }
        setState(ChestState.Default);
        break;
      case ChestState.Hold:
        print("DEBUG_CHESTSTATE_HOLD");
        break;
    }
  }
  IEnumerator chestOpeningProcess()
  {
    // A copy is animated, so the shop item itself can go back to its default look.
    GameObject openChestClone = Instantiate(animationObject, animationObject.transform.position, Quaternion.identity);
    // Recording the copy blocks other openings and lets openChest find it later; modality stays on
    // for the whole opening.
    taskSceneController.currentChest = openChestClone;
    taskSceneController.setModality(true);
    openChestClone.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
    //set up the clone
    openChestClone.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
    //move it to the middle and scale it up
    StartCoroutine(ValmeniaTween.moveTo(openChestClone.transform, new Vector3(Screen.width / 2, Screen.height / 2, 0), 0.15f, ValmeniaTweenCurve.linear));
    // Move and scale run as separate coroutines side by side over 0.15 seconds.
    StartCoroutine(ValmeniaTween.scale(openChestClone.transform, new Vector3(1.75f, 1.75f, 1.75f), 0.15f, ValmeniaTweenCurve.linear));
    SkeletonGraphic skeleton = openChestClone.GetComponent<SkeletonGraphic>();

    //play opening animation
    skeleton.AnimationState.SetAnimation(0, anims.idle, false);
    skeleton.raycastTarget = true;

    // The idle pose plays for 0.25 seconds, then the opening animation gets 2 seconds before the
    // chest is removed and bought.
    yield return new WaitForSeconds(0.25f);
    skeleton.AnimationState.SetAnimation(0, anims.open, false);
    yield return new WaitForSeconds(2);
    openChest();
    yield return null;
  }

  void openChest()
  {
    Destroy(taskSceneController.currentChest);
    // Clearing currentChest lets the next chest open; modality ends only after the purchase has
    // been fired.
    taskSceneController.currentChest = null;

    fireBuyOffer();
    taskSceneController.setModality(false);
  }
}
