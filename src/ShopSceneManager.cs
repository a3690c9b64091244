/*
 * Drives the shop scene: it shows one offer category at a time, builds an item per offer and
 * guides purchases through dialogs. Categories come from the shoptypes name list. Paging steps
 * shoptypeIndex, and changeShoptype tells ShopController the offer type, rebuilds the items from
 * its offers and labels the paging buttons with the neighbouring names. Each item's onBuyOffer
 * goes to confirmPurchaseOffer, which opens a plain confirmation, a confirmation with missing
 * currency, or a no-money dialog. Purchases open a waiting dialog, which the success and failure
 * callbacks from ShopController close after showing their result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ShopSceneManager : MonoBehaviour
{
  public GameObject itemContainer;

  public GameObject[] boosterItemPrefabs;

  public GameObject[] abilityItemPrefabs;

  public GameObject[] qualItemPrefabs;

  public TextMeshProUGUI btnNextText;
  public TextMeshProUGUI btnPrevText;

  public string[] shoptypes;

  int shoptypeIndex;

  /// <summary>
  /// Prefab arrays per offer type; the items of a page cycle through the array of the current type.
  /// </summary>
  Dictionary<ShopOfferType, GameObject[]> prefabLists;

  ShopController shop;

  /// <summary>
  /// Items currently on the page, kept so their handlers can be removed before they are destroyed.
  /// </summary>
  List<ShopItem> items;

  /// <summary>
  /// Waiting dialog of the purchase in progress, closed by purchaseSuccess or purchaseFail.
  /// </summary>
  DialogBase waitingdialog;

  PlayerController player;

  SceneHelper sceneHelper;

  [SerializeField]
  GameObject button_Prev;
  [SerializeField]
  GameObject button_Next;

  void Start()
  {
    items = new List<ShopItem>();
    prefabLists = new Dictionary<ShopOfferType, GameObject[]>();
    prefabLists.Add(ShopOfferType.boosters, boosterItemPrefabs);
    prefabLists.Add(ShopOfferType.abilities, abilityItemPrefabs);
    prefabLists.Add(ShopOfferType.qual, qualItemPrefabs);

    // Shop, player and scene helper are only set when the splash screen has run. changeShoptype
    // and the purchase paths use shop, so they depend on this branch having run.
    if (Engine.Instance.checkIfSplashscreenStarted())
    {
      shop = Engine.Instance.shopController;
      player = Engine.Instance.playerController;
      sceneHelper = Engine.Instance.sceneHelper;
      shop.onPurchaseSuccess += purchaseSuccess;
      shop.onPurchaseFailed += purchaseFail;
      Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;

      // shoptypeIndex starts at 0, so the first category in shoptypes is shown.
      changeShoptype(shoptypes[shoptypeIndex]);

      if (sceneHelper.getSceneArguments().Count > 0)
      {
        Hashtable sceneArguments = sceneHelper.getSceneArguments();
        // A "Shop" scene argument picks the category by index, and the cast requires it to be
        // stored as an int. The first category built above is then replaced.
        shoptypeIndex = (int)sceneArguments["Shop"];
        changeShoptype(shoptypes[(int)sceneArguments["Shop"]]);
        button_Prev.SetActive(true);
        button_Next.SetActive(false);
        // The arguments are cleared so a later load of the scene does not reuse the same category.
        sceneHelper.clearArguments();
      }
    }
    if (button_Prev == null)
    {
      Debug.LogError("Previus button is not added");
    }
    if (button_Next == null)
    {
      Debug.LogError("Next button is not added");
    }
  }

  void Update()
  {
  }

  void OnDestroy()
  {
    if (shop != null)
    {
      shop.onPurchaseSuccess -= purchaseSuccess;
      shop.onPurchaseFailed -= purchaseFail;
    }
    // The back button handler is removed whenever an engine instance exists, independent of the
    // shop check above.
    if (Engine.Instance != null)
    {
      Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
    }
  }

  void onBackButtonPress()
  {
    backButton();
  }

  public void backButton()
  {
    Engine.Instance.sceneHelper.LoadScene("MainMenu");
  }

  public void nextShoptype()
  {
    // The incremented index passes through ValmeniaUtilities.wrap with the category count before
    // it is used.
    shoptypeIndex = ValmeniaUtilities.wrap(++shoptypeIndex, shoptypes.Length);
    changeShoptype(shoptypes[shoptypeIndex]);
    // Reaching the last category hides Next, and moving forward always makes Prev available.
    if (shoptypeIndex + 1 == shoptypes.Length && button_Next != null)
    {
      button_Next.SetActive(false);
    }
    if (button_Prev != null && button_Prev.activeSelf == false)
    {
      button_Prev.SetActive(true);
    }
  }
  public void prevShoptype()
  {
    shoptypeIndex = ValmeniaUtilities.wrap(--shoptypeIndex, shoptypes.Length);
    changeShoptype(shoptypes[shoptypeIndex]);
    // Reaching the first category hides Prev, and moving back always makes Next available.
    if (shoptypeIndex == 0 && button_Prev != null)
    {
      button_Prev.SetActive(false);
    }
    if (button_Next != null && button_Next.activeSelf == false)
    {
      button_Next.SetActive(true);
    }
  }

  public void changeShoptype(ShopOfferType shoptype)
  {
    Debug.Log("-----------------changeShoptype: offertype:" + shoptype);
    // The shop's offer type is set before createOffer asks it for offers.
    shop.setOfferType(shoptype);

    createOffer(prefabLists[shoptype]);

    // The labels show the names of the categories one step forward and one step back.
    btnNextText.text =
      shoptypes[ValmeniaUtilities.wrap(shoptypeIndex + 1, shoptypes.Length)];
    btnPrevText.text =
      shoptypes[ValmeniaUtilities.wrap(shoptypeIndex - 1, shoptypes.Length)];
  }

  public void changeShoptype(string shoptype)
  {
    Debug.Log("------------------changeShoptype:" + shoptype);
    // Unknown names fall back to the booster category.
    switch (shoptype)
    {
      case "booster":
        Debug.Log("----------booster--------");
        changeShoptype(ShopOfferType.boosters);
        break;
      case "abilities":
        Debug.Log("---------abilities---------");
        changeShoptype(ShopOfferType.abilities);
        break;
      case "qual":
        Debug.Log("---------qual---------");
        changeShoptype(ShopOfferType.qual);
        break;
      default:
        Debug.Log("---------default---------");
        changeShoptype(ShopOfferType.boosters);
        break;
    }
  }

  void destroyShopItems()
  {
    foreach (ShopItem shopItem in items)
    {
      // The handler is removed before each item is destroyed, so no destroyed item keeps calling
      // into this manager.
      shopItem.onBuyOffer -= this.confirmPurchaseOffer;
      Destroy(shopItem.gameObject);
    }
    items.Clear();
  }

  void createOffer(GameObject[] prefabs)
  {
    destroyShopItems();

    List<OfferConfig> offerList = shop.getOffers();

    for (int i = 0; i < offerList.Count; i++)
    {
      OfferConfig aOffer = offerList[i];
      // Prefabs are used in turn: five offers with two prefabs use 0, 1, 0, 1, 0.
      GameObject itemObject =
        Instantiate<GameObject>(prefabs[i % prefabs.Length]);
      // Passing false keeps the prefab's local layout instead of its world position.
      itemObject.transform.SetParent(itemContainer.transform, false);
      // Narrow screens get smaller items: a 9:16 portrait screen has aspect 0.5625 and is scaled
      // to 0.59.
      if(Camera.main.aspect <= 0.57)
      {
        itemObject.transform.localScale = new Vector3(0.59f, 0.59f, 0.59f);
      }

      ShopItem item = itemObject.GetComponent<ShopItem>();
      item.setOffer(aOffer);

      items.Add(item);

      // Each item is set up with its offer before its buy event is connected.
      item.onBuyOffer += this.confirmPurchaseOffer;
    }
  }

  void confirmPurchaseOffer(OfferConfig offer)
  {
    Debug.Log("-----------confirmPurchaseOffer-------------");
    // An affordable offer gets a plain confirmation whose Yes buys the offer.
    if (shop.canAfford(offer))
    {
      DialogConfirmPurchaseDetails confirmPurchaseDetails = new DialogConfirmPurchaseDetails();
      confirmPurchaseDetails.offer = offer;
      confirmPurchaseDetails.title = Localization.getLocalization("dialog_purchase_title");
      confirmPurchaseDetails.content = Localization.getLocalization("dialog_purchase_content");
      confirmPurchaseDetails.buttonYes = new DialogButtonDetails();
      confirmPurchaseDetails.buttonYes.buttonTitle = Localization.getLocalization("btn_yes");
      confirmPurchaseDetails.buttonYes.action = () =>
      {
        purchaseOffer(offer);
      };
      confirmPurchaseDetails.buttonNo = new DialogButtonDetails();
      confirmPurchaseDetails.buttonNo.buttonTitle = Localization.getLocalization("btn_no");
      DialogSystem.instance.createDialog(confirmPurchaseDetails);
    }
    else if (offer.abilityPoints > 0 || offer.coins > 0)
    {
      // A coin or ability point price the player cannot meet gets a confirmation carrying the
      // missing amounts; Yes buys the missing currency and the offer together.
      Debug.Log("--------Confirm with missing----------");
      MissingCurrency missing = shop.getMissing(offer);

      DialogConfirmPurchaseDetails confirmPurchaseDetails = new DialogConfirmPurchaseDetails();
      confirmPurchaseDetails.offer = offer;
      confirmPurchaseDetails.missing = missing;
      confirmPurchaseDetails.title = Localization.getLocalization("dialog_purchase_title");
      confirmPurchaseDetails.content = Localization.getLocalization("dialog_purchase_content");
      confirmPurchaseDetails.buttonYes = new DialogButtonDetails();
      confirmPurchaseDetails.buttonYes.buttonTitle = Localization.getLocalization("btn_yes");
      confirmPurchaseDetails.buttonYes.action = () =>
      {
        purchaseOfferAndMissing(offer, missing);
      };
      confirmPurchaseDetails.buttonNo = new DialogButtonDetails();
      confirmPurchaseDetails.buttonNo.buttonTitle = Localization.getLocalization("btn_no");

      DialogSystem.instance.createDialog(confirmPurchaseDetails);
    }
    else
    {
      // Otherwise a no-money dialog offers a way to the qual category.
      DialogConfirmDetails details = new DialogConfirmDetails();
      details.title = Localization.getLocalization("dialog_nomoney_title");
      details.content = Localization.getLocalization("dialog_nomoney_content");
      details.buttonYes = new DialogButtonDetails();
      details.buttonYes.buttonTitle = Localization.getLocalization("btn_toshop");
      details.buttonYes.action = () =>
      {
        // The qual category as paging reaches it: its index, labels and paging buttons.
        shoptypeIndex = System.Array.IndexOf(shoptypes, "qual");
        changeShoptype(ShopOfferType.qual);
        button_Prev.SetActive(shoptypeIndex > 0);
        button_Next.SetActive(shoptypeIndex + 1 < shoptypes.Length);
      };
      details.buttonNo = new DialogButtonDetails();
      details.buttonNo.buttonTitle = Localization.getLocalization("btn_cancel");
      DialogSystem.instance.createDialog(details);
    }
  }

  void purchaseOfferAndMissing(OfferConfig offer, MissingCurrency missing)
  {
    Debug.Log("--------purchaseOfferAndMissing----------");
    DialogWaitingDetails waitingDetails = new DialogWaitingDetails();
    // The waiting dialog is stored before the request so the result callback can close it.
    waitingdialog = DialogSystem.instance.createDialog(waitingDetails);
    shop.purchaseProductAndMissing(offer, missing);
  }

  void purchaseOffer(OfferConfig offer)
  {
    DialogWaitingDetails waitingDetails = new DialogWaitingDetails();
    waitingdialog = DialogSystem.instance.createDialog(waitingDetails);
    shop.purchaseProduct(offer);
  }

  void purchaseSuccess(OfferConfig offer, Product product)
  {
    Debug.Log(product.booster);
    // Booster purchases open the pack dialog with the units; anything else gets a generic success
    // message titled with the product name.
    if (product.booster != null)
    {
      DialogOpenBoosterPackDetails openBoosterPackDetails = new DialogOpenBoosterPackDetails();
      openBoosterPackDetails.units = product.booster;
      DialogSystem.instance.createDialog(openBoosterPackDetails);
    }
    else
    {
      DialogConfirmDetails dialog = new DialogConfirmDetails();
      dialog.title = Localization.getLocalization("product_" + product.productId);
      dialog.content = Localization.getLocalization("dialog_purchase_success_content");
      DialogSystem.instance.createDialog(dialog);
    }
    waitingdialog.close();
  }

  void purchaseFail(OfferConfig offer, string cause)
  {
    DialogConfirmDetails dialog = new DialogConfirmDetails();
    dialog.title = Localization.getLocalization("product_" + offer.productId);

    // The localized failure cause fills the "cause" parameter of the failure message.
    LocalizationParameter[] parameters = new LocalizationParameter[1];
    parameters[0].Key = "cause";
    parameters[0].Value = Localization.getLocalization(cause);
    dialog.content = Localization.getLocalization("dialog_purchase_failed_content", parameters);
    DialogSystem.instance.createDialog(dialog);

    waitingdialog.close();
  }
}
