/*
 * Drives the deck editor screen, laying the deck and the filtered collection as rows of slots with
 * tiles. Tile drag ends become selections, double selects or swaps between rows. The view switches
 * among deck, detail and training. Row content comes from the deck editor controller, whose change
 * events re-lay a row. Selection changes go out through onSelectedTileChanged, delayed until swap
 * animations end. Hidden views are shifted 1000 units along x, and setShow restores the positions
 * recorded in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DeckbuiderHandler : MonoBehaviour {

	public EditorSelectedInfo selectedInfo;
	private DeckEditorController deckEditor;
	private DeckEditorModel deckEditorModel;
	


	[HideInInspector]
	public string selectedTileId;

	public UnityEngine.Events.UnityAction doubleSelectAction;

	private Vector3 deckOrigPos;
	private Vector3 collectionOrigPos;
	private Vector3 unit3dOrigPos;
	private Vector3 unit3dOrigRot;
	private Vector3 unit3dOrigScale;
	
	
	public GameObject deck_container;
	public GameObject collection_container;
	private Tile unit3DTile;
    public GameObject unit3D_container;
    public DeckBuilderHudHandler hudHandler;
	public TileDetailHandler tileDetail;
	public UpgradeHandler upgradeHandler;
	public GameObject slotPrefab;
	public GameObject tilePrefab;
	public float slotSpacing = 1.3f;

	private enum View {deck, detail, training}
	private View view = View.deck;

	public event OnSelectedTileChanged onSelectedTileChanged;
	public delegate void OnSelectedTileChanged(string tileId);

	// Use this for initialization
	void Awake()
	{
		// Recorded before anything moves them, since setShow(false) offsets from these and
		// setShow(true) restores them.
		this.deckOrigPos = deck_container.transform.position;
		this.collectionOrigPos = collection_container.transform.position;

		unit3dOrigPos = unit3D_container.transform.position;
		unit3dOrigRot = unit3D_container.transform.eulerAngles;
		unit3dOrigScale = unit3D_container.transform.localScale;

		unit3DTile = unit3D_container.GetComponentInChildren<Tile>();
	}

	void Start () 
	{

        // Without a started splash screen no controller is fetched and no events are wired, so the
        // rows stay empty.
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            this.deckEditor = Engine.Instance.deckEditorController;
            deckEditor.onTilesChanged += layDeck;
            deckEditor.onFilteredTilesChanged += layCollection;
            doubleSelectAction = showDetail;
            // The local copy is laid at once; the server's inventory replaces it when it arrives.
            layDeck();
            deckEditor.FilterChanged();
            deckEditor.requestInventory();
        }
	}

	void Update () 
	{
	
	}

	void OnDestroy()
	{
		// Leaving the editor sends the edited deck to the server.
		if(deckEditor)
		{
			deckEditor.onTilesChanged -= layDeck;
			deckEditor.onFilteredTilesChanged -= layCollection;
			deckEditor.UpdateDeckToServer();
		}
	}

	private void layDeck()
	{
		layTiles(deck_container.transform, deckEditor.deckUnitCount, deckEditor.DeckIdByIndex, SlotType.Deck);
	}

	private void layCollection()
	{
		CollectionScroller scroller = collection_container.GetComponent<CollectionScroller>();
		layTiles(scroller.container.transform, deckEditor.filteredCollectionUnitCount, deckEditor.FilteredCollectionIdByIndex, SlotType.Collection);
		// The container moves left to bring later slots to the origin. With 6 units at spacing
		// 1.3, slot 5 sits at 6.5 and the left bound is -6.5, while a single unit gives equal
		// bounds of 0.
		scroller.setBounds(-(deckEditor.filteredCollectionUnitCount - 1) * slotSpacing, 0);
	}

	/// <summary>
	/// Replaces the slots under the container by a row of EditorSlots, each holding its unit's tile;
	/// the tiles' drags go to this handler, or to the upgrade handler while training.
	/// </summary>
	private void layTiles(Transform container, int count, System.Func<int,string> idByIndex, SlotType type)
	{
		foreach(Transform child in container)
		{
			// Destroy takes effect at the end of the frame, so the old slots are still children
			// while the new ones are added.
			Destroy(child.gameObject);
		}
		for(int i = 0; i < count; i++)
		{
			UnitTile unit = deckEditor.GetTileById(idByIndex(i));
			EditorSlot slot = Instantiate(slotPrefab, container).GetComponent<EditorSlot>();
			slot.type = type;
			slot.transform.localPosition = new Vector3(i * slotSpacing, 0, 0);
			slot.setinfo(unit);
			slot.setShowInfo(type == SlotType.Collection);
			Tile tile = Instantiate(tilePrefab).GetComponent<Tile>();
			tile.setNewParent(slot.transform, false);
			tile.setTile(unit);
			tile.setUiMode(Tile.UiMode.editor);
			// The handler receiving the drags is fixed when the tile is made, so a change of view
			// only affects tiles laid afterwards.
			if(view == View.training)
			{
				tile.drag.onDragStart += upgradeHandler.TileDragStart;
				tile.drag.onDrag += upgradeHandler.TileDrag;
				tile.drag.onDragEnd += upgradeHandler.TileDragEnd;
			}
			else
			{
				tile.drag.onDragStart += TileDragStart;
				tile.drag.onDrag += TileDrag;
				tile.drag.onDragEnd += TileDragEnd;
			}
		}
	}

	/// <summary>
	/// The double select action: the selected unit's details.
	/// </summary>
	public void showDetail()
	{
		setView(View.detail);
	}

	/// <summary>
	/// From the details: the selected unit's training.
	/// </summary>
	public void showTraining()
	{
		setView(View.training);
	}

	/// <summary>
	/// Training goes back to the details, the details to the deck, and the deck leaves the editor.
	/// </summary>
	public void back()
	{
		if(view == View.deck)
		{
			Engine.Instance.sceneHelper.LoadScene("MainMenu");
		}
		else
		{
			// Relies on the enum order deck, detail, training, so one step back from training is
			// detail.
			setView(view - 1);
		}
	}

	private void setView(View next)
	{
		// The view is set first, so the collection laid again on hiding or showing the training
		// hands its drags to the right handler.
		View prev = view;
		view = next;
		if(prev == View.training)
		{
			upgradeHandler.setShow(false);
		}
		UnitTile unit = deckEditor.GetTileById(selectedTileId);
		setShow(view == View.deck);
		tileDetail.setShow(view == View.detail);
		if(view == View.detail)
		{
			tileDetail.setUnit(unit);
		}
		else if(view == View.training)
		{
			upgradeHandler.setShow(true);
			upgradeHandler.setUnit(unit);
		}
	}


	public void setShow(bool show)
	{    
		if(show)
		{
			deck_container.transform.position = deckOrigPos;
			collection_container.transform.position = collectionOrigPos;
			unit3D_container.transform.position = unit3dOrigPos;
			unit3D_container.transform.eulerAngles = unit3dOrigRot;
			unit3D_container.transform.localScale = unit3dOrigScale;
			unit3DTile.setUiMode(Tile.UiMode.editorSelected);
			unit3DTile.lookAtAnimated(new Vector3(0,-20,0),0);
			this.selectedInfo.setTile(this.selectedTileId);
			Debug.Log("--------collectionOrigPos--------------");
			Debug.Log(collectionOrigPos);
			
		}
		else
		{
			// Hidden by moving 1000 units along x rather than by disabling, so the slots and tiles
			// stay alive.
			deck_container.transform.position = deckOrigPos + new Vector3(1000,0,0);
			collection_container.transform.position = collectionOrigPos + new Vector3(1000,0,0);
			unit3D_container.transform.position = unit3dOrigPos + new Vector3(1000,0,0);
		}

        hudHandler.setShow(show);
	}

	private float dragThreshold = 0.3f;
	private Vector3 startPos;
	private bool dragSameAsPrevious;

	public void TileDragStart(Dragable drag)
	{
		Debug.Log("-------------------TileDragStart----deckeditorHandler------------------");
		this.startPos = drag.transform.position;
		dragSameAsPrevious = false;
		Tile tile = drag.GetComponent<Tile>();
		if(tile)
		{
			tile.setUiMode(Tile.UiMode.editorDragging);
		    tile.drag.offset = dragOffset;

			((EditorSlot)tile.slot).hideInfo();
			// Pressing the already selected tile clears the selection for listeners at once. If
			// the release turns out to be a tap, the double select action runs instead of
			// selecting it again.
			dragSameAsPrevious = this.selectedTileId == tile.tileId;
			if(dragSameAsPrevious)
			{
				fireOnSelectedTileChanged(null);
			}
		}
	}
	
	private Vector3 rayDir = new Vector3(0,0,1);
	private Vector3 dragOffset = new Vector3(0,0,-0.2f);

	public void TileDrag(Dragable drag)
	{
	}

	public void TileDragEnd(Dragable drag)
	{
		Tile tile = drag.GetComponent<Tile>();

		tile.setUiMode(Tile.UiMode.editor);
		
		const float animLength = 0.25f;
		// A drop within 0.3 units of where the drag began counts as a tap, whatever the drop also
		// hits.
		if(Vector3.Distance(startPos,drag.transform.position) < dragThreshold)
		{
			if(dragSameAsPrevious)
			{
				if(this.doubleSelectAction != null)
				{
					doubleSelectAction();
				}
			}
			else
			{
				setSelectedTileId(tile.tileId);
			}
		}

		// The ray runs along +z from the dropped tile, up to 10 units, to find a tile beneath the
		// drop point.
		Ray ray = new Ray(drag.transform.position,rayDir);
		RaycastHit hitInfo;
		if(Physics.Raycast(ray,out hitInfo,10))
		{
			Tile targetTile = hitInfo.transform.GetComponent<Tile>();
			if(targetTile)
			{
				// The controller decides whether the two units may trade places; only then are the
				// objects moved.
				bool swaped = this.deckEditor.SwapEditorTile(tile.tileId,targetTile.tileId);

				if(swaped)
				{
					//swap tiles
					Transform prevParent = tile.transform.parent;
					Transform newParent = targetTile.transform.parent;
					TileStatus prevTileStatus = tile.Status;
					TileStatus newTileStatus = targetTile.Status;
					
					// The tiles trade parents and statuses and animate into their new slots over
					// animLength. A collection slot that received a tile then shows that unit's
					// icons.
					tile.Status = newTileStatus;
					tile.setNewParent(newParent);
					tile.MoveToParent(animLength);
					
					targetTile.Status = prevTileStatus;
					targetTile.setNewParent(prevParent);
					targetTile.MoveToParent(animLength);

					if(tile.slot.type == SlotType.Collection)
					{
						((EditorSlot)tile.slot).setinfo(deckEditor.GetTileById(tile.tileId));
						((EditorSlot)tile.slot).showInfo();
					}
					if(targetTile.slot.type == SlotType.Collection)
					{
						((EditorSlot)targetTile.slot).setinfo(deckEditor.GetTileById(targetTile.tileId));
						((EditorSlot)targetTile.slot).showInfo();
					}
				}
				else
				{
					// A refused swap, a hit on a non-tile or no hit at all sends the tile back to
					// its own slot and shows its collection icons again.
					tile.MoveToParent(animLength);
					if(tile.slot.type == SlotType.Collection)
					{
						((EditorSlot)tile.slot).showInfo();
					}
				}
			}
			else
			{
				//tile not selected
				tile.MoveToParent(animLength);
				if(tile.slot.type == SlotType.Collection)
				{
					((EditorSlot)tile.slot).showInfo();
				}
			}
		}
		else
		{
			//ray not hit
			tile.MoveToParent(animLength);
			if(tile.slot.type == SlotType.Collection)
			{
				((EditorSlot)tile.slot).showInfo();
			}
		}
		
		// Also restores the selection after the null sent in TileDragStart: listeners hear the
		// current selectedTileId once the 0.25 s move is over.
		fireOnSelectedTileChanged(selectedTileId,animLength);

	}

	public void setSelectedTileId(string tileId)
	{
		this.selectedTileId = tileId;
		this.selectedInfo.setTile(tileId);

        AudioManager.Instance.PlaySound(SfxSingle.button_click, 1, 0);

		fireOnSelectedTileChanged(tileId);
	}

	private Coroutine tileChangedDelayCo;
	private void fireOnSelectedTileChanged(string tileId,float delay = -1)
	{
		// Any later call cancels a pending delayed fire, so only the latest selection reaches
		// listeners. The default delay of -1 fires at once.
		if(tileChangedDelayCo != null)
		{
			StopCoroutine(tileChangedDelayCo);
	}
		if(delay > 0)
		{
			tileChangedDelayCo = StartCoroutine(delayedFireOnSelectedTileChanged(tileId,delay));
		}
		else
		{
			if(this.onSelectedTileChanged != null)
			{
				this.onSelectedTileChanged(tileId);
			}
		}
	}

	private System.Collections.IEnumerator delayedFireOnSelectedTileChanged(string tileId,float delay)
	{
		yield return new WaitForSeconds(delay);
		if(this.onSelectedTileChanged != null)
		{
			this.onSelectedTileChanged(tileId);
		}
	}
	
    public void startLocalMatch()
    {
        // Yes creates the local match and loads matchmaking; the No button carries only a title
        // and closes with no action of its own.
        DialogConfirmDetails details = new DialogConfirmDetails();

        details.title = "Start practice match";
        details.content = "Are you sure you want to start practice match";
        details.buttonYes = new DialogButtonDetails()
        {
            buttonTitle = Localization.getLocalization("btn_yes"),
            action = delegate()
            {
                Engine.Instance.createLocalMatch();
                Engine.Instance.sceneHelper.LoadScene("MatchMaking");
            }
        };
        details.buttonNo = new DialogButtonDetails()
        {
            buttonTitle = Localization.getLocalization("btn_no")
        };

        DialogSystem.instance.createDialog(details);
    }
}
