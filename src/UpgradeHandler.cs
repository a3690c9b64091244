/*
 * Drives the unit upgrade screen. It keeps the tile ids chosen as sacrifices for one upgraded
 * tile, asks the deck editor for the resulting sacrificeInfo after each change, and pushes it to
 * the HUD. setShow(true) must run before setUnit, since setUnit writes to the filter that only
 * setShow(true) creates. DoUpgrade either trains at once or first buys the missing coins. The deck
 * editor's train events close the waiting dialog and reload the same unit with an empty selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UpgradeHandler : MonoBehaviour
{
	public delegate void OnSacrificesChanged(List<string> sacrificeTileIds);
	public event OnSacrificesChanged onSacrificesChanged;

	public List<string> sacrificeTileIds { get { return mSacrificeTileIds; } }
	/// <summary>
	/// Backing field of sacrificeTileIds; both expose the same list, which is cleared and refilled
	/// in place.
	/// </summary>
	public List<string> mSacrificeTileIds = new List<string>();

	public UpgradehudHandler hudHandler;

	public GameObject collection_container;
	public GameObject unit3Dcontainer;

	private DeckEditorController mDeckEditor;
	private PlayerController mPlayer;

	private Vector3 collectionPos;
	private string upgTileId;
	private sacrificeInfo sacInfo;
	private DeckFilterUpgrade filter;

	private Vector3 unit3DcontainerPos;
	private Vector3 unit3DcontainerRot;
	private Vector3 unit3DcontainerScale;
	private Tile unit3DTile;

	private Vector3 scrollerBgPos;

	private ShopController shop;
	private DialogBase waitingDialog;
	private DialogBase sacrificeFailDialog;

	private float dragThreshold = 0.3f;
	private Vector3 startPos;

	void Awake()
	{
		collectionPos = collection_container.transform.position;

		unit3DcontainerPos = new Vector3(3.6f, 1.6f, 4);
		unit3DcontainerRot = new Vector3(80, 0, 0);
		unit3DcontainerScale = Vector3.one * 2.7f;
		unit3DTile = unit3Dcontainer.GetComponentInChildren<Tile>();
		
		// Only the y of the captured collection position is replaced; x and z keep their scene
		// values.
		collectionPos.y = -2.95f;
	}
	void Start()
	{
		if (Engine.Instance.checkIfSplashscreenStarted()) {
			mPlayer = Engine.Instance.playerController;
			mDeckEditor = Engine.Instance.deckEditorController;
			shop = Engine.Instance.shopController;

			// Subscribed only when the engine has started; OnDestroy relies on mDeckEditor being
			// set to decide whether to unsubscribe.
			mDeckEditor.onTrainSuccess += trainSuccess;
			mDeckEditor.onTrainFail += trainFail;
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OnDestroy()
	{
		destroyFilter();
		if (mDeckEditor) {
			mDeckEditor.onTrainSuccess -= trainSuccess;
			mDeckEditor.onTrainFail -= trainFail;
		}
	}

	private void destroyFilter()
	{
		// The null guard makes repeated calls harmless, as when setShow(false) is followed by
		// OnDestroy.
		if (filter != null) {
			mDeckEditor.RemoveFilter(filter);
			filter = null;
			mDeckEditor.FilterChanged();
		}
	}

	public void setShow(bool show)
	{
		// The selection is reset on both show and hide, so reopening the screen starts with no
		// sacrifices.
		mSacrificeTileIds.Clear();
		if (show) {
			collection_container.transform.position = collectionPos;

			unit3Dcontainer.transform.position = unit3DcontainerPos;
			unit3Dcontainer.transform.eulerAngles = unit3DcontainerRot;
			unit3Dcontainer.transform.localScale = unit3DcontainerScale;

			unit3DTile.setUiMode(Tile.UiMode.editorDetail);
			unit3DTile.lookAtAnimated(new Vector3(0, 25, 0), 0.1f);
			Debug.Log("--------collectionOrigPos--------------");
			Debug.Log(collectionPos);
			// Descending sort while shown; hiding restores ascending and clears the sacrifice unit
			// before re-sorting.
			mDeckEditor.sortingOrder = DeckEditorController.Order.DESC;
			filter = new DeckFilterUpgrade();
			mDeckEditor.AddFilter(filter);

			mDeckEditor.randomizeDirectionPriority();
		}
		else {
			// Hides by shifting both containers 1000 units along x.
			collection_container.transform.position = collectionPos + new Vector3(1000, 0, 0);
			unit3Dcontainer.transform.position = unit3DcontainerPos + new Vector3(1000, 0, 0);
			mDeckEditor.sortingOrder = DeckEditorController.Order.ASC;
			mDeckEditor.sacrificeUnit = null;
			mDeckEditor.forceSortCollection();

			destroyFilter();
		}
		hudHandler.setShow(show);
		fireOnSacrificesChanged();
	}

	public void removeSacrifice(string tileId)
	{
		mSacrificeTileIds.Remove(tileId);
		fireOnSacrificesChanged();
	}

	public void setUnit(UnitTile unit)
	{
		upgTileId = unit.tileId;
		// Set before the re-sort is forced, so the sort runs with the new id in place.
		mDeckEditor.sacrificeUnitId = upgTileId;
		mDeckEditor.forceSortCollection();

		sacInfo = mDeckEditor.GetSacrificeInfo(upgTileId, sacrificeTileIds);

		hudHandler.setSacrifices(mSacrificeTileIds);
		hudHandler.setSacrificeinfo(sacInfo);

		filter.unit = unit;
	}

	public void fireOnSacrificesChanged()
	{
		// Every selection change recomputes cost and result from the full current list, then
		// refreshes the HUD before listeners are told.
		sacInfo = mDeckEditor.GetSacrificeInfo(upgTileId, sacrificeTileIds);
		hudHandler.setSacrifices(mSacrificeTileIds);
		hudHandler.setSacrificeinfo(sacInfo);

        if (onSacrificesChanged != null)
        {
            onSacrificesChanged(mSacrificeTileIds);
        }
	}

	private void purchasemissingSuccess(OfferConfig offer, Product product)
	{
		// Both handlers unsubscribe first, so the purchase subscription fires once; on success the
		// waiting dialog stays open until trainSuccess or trainFail closes it.
		shop.onPurchaseSuccess -= purchasemissingSuccess;
		shop.onPurchaseFailed -= purchasemissingFail;
		mDeckEditor.trainUnit(upgTileId, sacrificeTileIds.ToArray(), sacInfo.cost , sacInfo.directionPriority);
		
	}

	private void purchasemissingFail(OfferConfig offer, string cause)
	{
		shop.onPurchaseSuccess -= purchasemissingSuccess;
		shop.onPurchaseFailed -= purchasemissingFail;
		waitingDialog.close();

		mSacrificeTileIds.Clear();
		setUnit(mDeckEditor.GetTileById(upgTileId));
	}

	public void DoUpgrade()
	{
		// Example: a cost of 500 with 300 coins goes to the purchase branch, while a cost of 300
		// with 300 coins trains directly.
		if (sacInfo.cost >(long) mPlayer.coins){			

				MissingCurrency missing = shop.getMissing((uint)sacInfo.cost,0);			

				// The missing coins are offered for quals only when the player holds at least
				// missing.qualCost quals; otherwise the dialog points to the shop.
				if (missing.qualCost <=(long) mPlayer.quals)
				{				
					DialogConfirmPurchaseMissingDetails d = new DialogConfirmPurchaseMissingDetails();
					d.missing = missing;
					UnityEngine.Events.UnityAction confirmAction = new UnityEngine.Events.UnityAction(delegate ()
					{
						DialogWaitingDetails waitingDetails = new DialogWaitingDetails();
						// Stored so whichever purchase or train callback arrives later can close
						// it.
						waitingDialog = DialogSystem.instance.createDialog(waitingDetails);

						shop.onPurchaseSuccess += purchasemissingSuccess;
						shop.onPurchaseFailed += purchasemissingFail;
						shop.purchaseMissing(missing);
					});
					d.buttonYes = new DialogButtonDetails() { buttonTitle = Localization.getLocalization("btn_yes"), action = confirmAction };
					d.buttonNo = new DialogButtonDetails() { buttonTitle = Localization.getLocalization("btn_no") };
					DialogSystem.instance.createDialog(d);
				}
				else
				{
					DialogConfirmDetails d = new DialogConfirmDetails();
					d.title = Localization.getLocalization("dialog_nomoney_title"); 
					d.content = Localization.getLocalization("dialog_nomoney_content");
					UnityEngine.Events.UnityAction confirmAction = new UnityEngine.Events.UnityAction(delegate ()
					{
						goToShop();
					});
					d.buttonYes = new DialogButtonDetails() { buttonTitle = Localization.getLocalization("btn_toshop"), action = confirmAction };
					d.buttonNo = new DialogButtonDetails() { buttonTitle = Localization.getLocalization("btn_cancel") };
					DialogSystem.instance.createDialog(d);
				}
			
		}
		else {
			DialogWaitingDetails details = new DialogWaitingDetails();
			waitingDialog = DialogSystem.instance.createDialog(details);

			mDeckEditor.trainUnit(upgTileId, sacrificeTileIds.ToArray(), sacInfo.cost , sacInfo.directionPriority);
		}
	}

	void goToShop()
	{
		print("<color=orange>goToShop</color>");
		// The Shop scene is loaded with one argument, key Shop with value 1.
		System.Collections.Hashtable hash = new System.Collections.Hashtable();
		hash.Add("Shop", 1);
		Engine.Instance.sceneHelper.LoadSceneWithArguments("Shop", hash);		
	}

	private void trainSuccess()
	{
		// Success and failure reset the same way: close the waiting dialog, drop the selection and
		// rebuild the HUD from the deck editor's current copy of the unit.
		waitingDialog.close();
		mSacrificeTileIds.Clear();
		setUnit(mDeckEditor.GetTileById(upgTileId));
	}

	private void trainFail()
	{
		waitingDialog.close();
		mSacrificeTileIds.Clear();
		setUnit(mDeckEditor.GetTileById(upgTileId));
	}

	public void TileDragStart(Dragable drag)
	{
		startPos = drag.transform.position;
	}

	public void TileDrag(Dragable drag)
	{
	}

	public void TileDragEnd(Dragable drag)
	{
		// A release within 0.3 units of where the drag began counts as a tap and toggles that
		// tile's selection; for example, moving 0.1 toggles and moving 0.5 changes nothing.
		if (Vector3.Distance(startPos, drag.transform.position) < dragThreshold) {
			Tile t = drag.GetComponent<Tile>();
			if (t) {
				if (mSacrificeTileIds.Contains(t.tileId)) {
					mSacrificeTileIds.Remove(t.tileId);
					((EditorSlot) t.slot).setMode(EditorSlot.Mode.normal);
				}
				else {
					mSacrificeTileIds.Add(t.tileId);
					((EditorSlot) t.slot).setMode(EditorSlot.Mode.selected);
				}
				fireOnSacrificesChanged();
			}
		}
	}
}
