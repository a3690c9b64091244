/*
 * Drives one hexagonal unit tile: it shows six edge power numbers, a type flag, a 2D sprite and an
 * optional animated 3D unit, and tints its chip by owner or by rarity. setTile feeds unit data
 * through updateTile, which fills the numbers, loads the 3D prefab and 2D sprite, and recolours
 * the chip. setUiMode is the main switch for hand, dragging, board and editor views; it restarts
 * coroutines that move the numbers, reorder sprite layers, fade the 2D image and grow the 3D unit.
 * Each running coroutine is kept in a handle field so that a newer request can stop the older one
 * before it starts its own.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class Tile : MonoBehaviour
{
	/// <summary>
	/// Picks which chip object is active; setChipMode turns on one and turns off the other.
	/// </summary>
	public enum ChipMode
	{
		chip3D,
		chip2D
	}

	/// <summary>
	/// Signature of the onAnimationReady event, which animationReady raises with this tile as
	/// argument.
	/// </summary>
	public delegate void OnAnimationReady(Tile tile);

	/// <summary>
	/// View states handled by setUiMode; each state sets layer order, number placement, chip mode
	/// and touch mode for the 3D unit.
	/// </summary>
	public enum UiMode
	{
		hand,
		dragging,
		board,
		editor,
		editorDragging,
		editorSelected,
		editorDetail
	}

	/// <summary>
	/// Which set of number wedges setWedgeMode shows; undefined leaves the wedges as they are.
	/// </summary>
	public enum wedgeMode
	{
		undefined,
		main,
		secondary
	}

	#region Parameters

	/// <summary>
	/// True while Snap or SnapLocal is tweening the position, and false again once the tile is set
	/// exactly on its target.
	/// </summary>
	public bool isMoving { get; private set; }
	public bool typeBoxEnabled { get; set; }

	public Slot slot
	{
		get { return mSlot; }
	}

	/// <summary>
	/// Holds transform.localScale.x as read at the end of setTile, after the new unit data is
	/// applied.
	/// </summary>
	public float originalScale { get; set; }

	public string tileId
	{
		get { return mTileId; }
		set { mTileId = value; }
	}

	/// <summary>
	/// Handle of the running Snap or SnapLocal, so that a new move can stop the previous one and
	/// two tweens never fight over the position.
	/// </summary>
	private Coroutine mMoveCoroutine;
	private Coroutine mScaleCoroutine;
	private Coroutine mRotateCoroutine;

	public event OnAnimationReady onAnimationReady;

	public TileStatus Status;

	private Slot mSlot;
	private string mTileId;

	public string unitName;

	public string unitType;
	public string unitSpeciality;

	private List<TerrainSlot> neighbourTiles = new List<TerrainSlot>();

	/// <summary>
	/// Set from MatchUnit.owner in setTile; other unit types leave the previous value.
	/// </summary>
	public uint ownerId;

	/// <summary>
	/// Chooses the team colour and, when rarity colours are off, whether the chip is blue or red;
	/// setTypeBox shows the type box only for player tiles.
	/// </summary>
	private TileOwner tileOwner;


	/// <summary>
	/// World position that Snap tweens toward; MoveTo(Vector3) and MoveToParent write it before a
	/// move starts.
	/// </summary>
	public Vector3 targetPos;

	/// <summary>
	/// Animator found in the children, which receives the flip, hide, descend, reveal and drag
	/// parameters.
	/// </summary>
	[HideInInspector] public Animator anim;
	/// <summary>
	/// Animator on the tile itself, used only for the tutorial highlight, which enables and
	/// disables it.
	/// </summary>
	[HideInInspector] public Animator tileAnimator;
	private ShadowHandler shadow;

	#region Prefabs
	/// <summary>
	/// Instance of the 3D unit prefab under unit; it is destroyed and replaced on every updateTile,
	/// and may stay null when no prefab is found or load3D is false.
	/// </summary>
	private GameObject animatedUnit;

	public GameObject smokeCouldPrefab;
	public GameObject spawnEffectPrefabOpponent;
	public GameObject spawnEffectPrefabPlayer;
	public GameObject chip3D;
	public GameObject chip2D;
	private UnitTouchBehaviour unit3dTouchHandler;
	private UnitEffectHandler mUnitEffectHandler;
	#endregion


	public UnitEffectHandler unitEffectHandler
	{
		get { return mUnitEffectHandler; }
		set { mUnitEffectHandler = value; }
	}

	public teamColorSwitcher teamColor;

	public hexEffectHandler hexEffectHandler;

	/// <summary>
	/// Edge numbers of the hex; each one's first child is the secondary wedge sprite, used by
	/// SetType, ChangeLayerOrder, secondaryWedgeToggle and moveWedges.
	/// </summary>
	public TextMeshPro powerN;
	public TextMeshPro powerNE;
	public TextMeshPro powerSE;
	public TextMeshPro powerS;
	public TextMeshPro powerSW;
	public TextMeshPro powerNW;

	//type related
	public GameObject tileTypeObject;
	public SpriteRenderer typeRenderer;
	/// <summary>
	/// Indexed by updateTypeBox: 0 for no speciality, 1 for swimming, 2 for flying.
	/// </summary>
	public Sprite[] tileTypes;
	public GameObject typeCavalry;
	public GameObject typeInfantry;
	public GameObject typeRanged;

	/// <summary>
	/// One-based; updateColor reads the rarity colour and material at rarity - 1, so rarity 1 maps
	/// to index 0.
	/// </summary>
	public int rarity = 1;

	public GameObject wedge;
	public GameObject unit;
	/// <summary>
	/// Six side objects indexed as in setNeighbours: 0 SW, 1 NW, 2 N, 3 NE, 4 SE, 5 S.
	/// </summary>
	public GameObject[] sides;


	private Renderer chip3dRenderer;
	private Material mBlueMaterial;
	private Material mRedMaterial;

	public Sprite FlapCavalry;
	public Sprite FlapInfantry;
	public Sprite FlapRanged;


	/// <summary>
	/// Animator parameter ids hashed once here, so the trigger calls below do not hash strings
	/// every time.
	/// </summary>
	[HideInInspector] public int descentToBoardHash = Animator.StringToHash("descentToBoard");
	[HideInInspector] public int hideUnitHash = Animator.StringToHash("hideUnit");
	[HideInInspector] public int revealUnitHash = Animator.StringToHash("revealUnit");

	[HideInInspector] public int flipUnitHash = Animator.StringToHash("flipUnit");
	[HideInInspector] public int isDraggingHash = Animator.StringToHash("isDragging");

	private SpriteRenderer chip2dRenderer;
	public SpriteRenderer Unit2D;
	/// <summary>
	/// Sprites that ChangeLayerOrder puts at sortingOrder dif - 1, one step above the 2D chip.
	/// </summary>
	public SpriteRenderer[] SpritesChangeLayer;

	private ChipMode chipmode;

	private bool mUseRarityColors;

	/// <summary>
	/// Handles for the setUiMode coroutines; each case stops the ones it is about to restart.
	/// </summary>
	private Coroutine layerCo;
	private Coroutine layerDelaydCo;
	private Coroutine numbersCo;
	private Coroutine scale3dCo;
	private Coroutine hide2dCo;

	/// <summary>
	/// Pending tutorial highlight started by enableTutorialHightlight; stopping it cancels a
	/// highlight that is still inside its 3 second wait.
	/// </summary>
	private Coroutine highlightCR;

	private float terrainSlotTextAlpha = 0.3f;

	public Dragable drag
	{
		get;
		private set;
	}

	public bool useRarityColors
	{
		get { return mUseRarityColors; }
		set { setUseRarityColors(value); }
	}

	public AudioSource audioSource {
		get;
		private set;
	}
	#endregion

	#region common
	/// <summary>
	/// Caches components and loads the blue and red chip materials. The chip renderers must be
	/// cached before setUseRarityColors(false), because that call runs updateColor, which writes to
	/// both renderers.
	/// </summary>
	void Awake()
	{
		//get all animators
		anim = GetComponentInChildren<Animator>();
		tileAnimator = GetComponent<Animator>();
		audioSource = GetComponent<AudioSource>();
		drag = GetComponent<Dragable>();
		hexEffectHandler = GetComponent<hexEffectHandler>();

		mBlueMaterial = Resources.Load<Material>("hexagon_blue");
		mRedMaterial = Resources.Load<Material>("hexagon_red");
		chip3dRenderer = chip3D.GetComponent<Renderer>();

		chip2dRenderer = chip2D.GetComponent<SpriteRenderer>();

		setUseRarityColors(false);
	}

	/// <summary>
	/// Reads the Slot from the parent, if there is one, so slot reflects where the tile was placed,
	/// then initialises the team colour and finds the scene's ShadowHandler.
	/// </summary>
	void Start()
	{
		if(Engine.Instance.checkIfSplashscreenStarted())
		{

		}
		
		if (transform.parent != null)
		{
			mSlot = transform.parent.GetComponent<Slot>();
		}
		teamColor.InitColor();

		shadow = FindObjectOfType<ShadowHandler>();
	}

	void OnDestroy()
	{

	}
	#endregion


	#region setter

	/// <summary>
	/// Applies unit data to the tile; a null tile changes nothing. originalScale is read after
	/// updateTile, and ownerId is copied only when the data is a MatchUnit.
	/// </summary>
	public void setTile(UnitTile tile, bool load3D = true)
	{
		if (tile == null)
		{
			return;
		}

		mTileId = tile.tileId;
		updateTile(tile, load3D);
		originalScale = transform.localScale.x;
		if (tile is MatchUnit)
		{
			ownerId = (tile as MatchUnit).owner;
		}
	}

	/// <summary>
	/// Called from outside to raise onAnimationReady; nothing happens when no handler is attached.
	/// </summary>
	public void animationReady()
	{
		if (onAnimationReady != null)
			onAnimationReady(this);
	}

	/// <summary>
	/// Rebuilds every visual from the unit data. Numbers, speciality and type flags come first.
	/// Then any old 3D unit is destroyed and a prefab named after the unit is loaded from
	/// AnimPrefabs, falling back to a default chosen by speciality. Then the 2D sprite is loaded
	/// the same way, and finally the chip colour is refreshed for the new rarity.
	/// </summary>
	private void updateTile(UnitTile tile, bool load3D)
	{
		UnitPowers power = null;
		if (tile != null)
		{
			power = tile.power;
			if (powerN != null)
				powerN.text = power.n.ToString();
			if (powerNE != null)
				powerNE.text = (power.ne).ToString();
			if (powerSE != null)
				powerSE.text = (power.se).ToString();
			if (powerS != null)
				powerS.text = (power.s).ToString();
			if (powerSW != null)
				powerSW.text = (power.sw).ToString();
			if (powerNW != null)
				powerNW.text = (power.nw).ToString();


			// specials
			setSpecial(tile.special);

			//type
			if (typeCavalry != null)
				typeCavalry.SetActive(false);
			if (typeInfantry != null)
				typeInfantry.SetActive(false);
			if (typeRanged != null)
				typeRanged.SetActive(false);
			SetType(tile.type);

			//unloads the current object
			if (animatedUnit)
			{
				Destroy(animatedUnit);
				animatedUnit = null;
				unit3dTouchHandler = null;
				unitEffectHandler = null;
			}

			//checks which prefab is to be loaded
			if (load3D)
			{
				GameObject unitPrefab = Resources.Load<GameObject>("AnimPrefabs/" + tile.name);
				if (unitPrefab == null)
				{
					if (string.IsNullOrEmpty(tile.special))
					{
						unitPrefab = Resources.Load<GameObject>("AnimPrefabs/default_land");
					}
					else if (tile.special.Equals("swimming"))
					{
						unitPrefab = Resources.Load<GameObject>("AnimPrefabs/default_water");
					}
					else if (tile.special.Equals("flying"))
					{
						unitPrefab = Resources.Load<GameObject>("AnimPrefabs/default_air");
					}
				}

				//sets the correct unit prefab and spawns it
				if (unitPrefab)
				{
					animatedUnit = Instantiate(unitPrefab);
					animatedUnit.transform.SetParent(unit.transform);
					animatedUnit.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
					// Spawned at zero scale, so the unit stays invisible until Scale3D grows it,
					// as setUiMode does for board and editor views.
					animatedUnit.transform.localScale = Vector3.zero;
					animatedUnit.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);

					unit3dTouchHandler = animatedUnit.GetComponentInChildren<UnitTouchBehaviour>();
					unitEffectHandler = animatedUnit.GetComponentInChildren<UnitEffectHandler>();
				}
			}
			Sprite unit2d = Resources.Load<Sprite>("2DUnits/" + tile.name);
			// Named sprites are shown at scale 0.42 with y = 0; the fallback branch below shrinks
			// a default sprite to 0.22 and lowers it to y = -0.07.
			Unit2D.transform.localScale = new Vector3(0.42f, 0.42f, 0.42f);
			Unit2D.transform.localPosition = new Vector3(Unit2D.transform.localPosition.x, 0f, Unit2D.transform.localPosition.z);
			if (unit2d == null)
			{
				if (string.IsNullOrEmpty(tile.special))
				{
					unit2d = Resources.Load<Sprite>("2DUnits/default_land");
				}
				else if (tile.special.Equals("swimming"))
				{
					unit2d = Resources.Load<Sprite>("2DUnits/default_water");
				}
				else if (tile.special.Equals("flying"))
				{
					unit2d = Resources.Load<Sprite>("2DUnits/default_air");
				}
				Unit2D.transform.localScale = new Vector3(0.22f, 0.22f, 0.22f);
				Unit2D.transform.localPosition = new Vector3(Unit2D.transform.localPosition.x, -0.07f, Unit2D.transform.localPosition.z);
			}
			// If neither the named sprite nor a default was found, for example an unknown
			// speciality, the sprite becomes null and the 2D image is blank.
			Unit2D.sprite = unit2d;

			unitName = tile.name;
			rarity = (int)tile.rarity;

			updateColor();
		}
	}

	/// <summary>
	/// Does nothing unless typeBoxEnabled; player tiles get a refreshed and visible type box, and
	/// every other owner gets it hidden.
	/// </summary>
	public void setTypeBox()
	{
		if(typeBoxEnabled)
		{
			if(tileOwner == TileOwner.player)
			{
				updateTypeBox();
				tileTypeObject.SetActive(true);
			} else
			{
				tileTypeObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Chooses the type sprite by speciality; an unknown speciality keeps whatever sprite was there
	/// before.
	/// </summary>
	public void updateTypeBox()
	{
		if (string.IsNullOrEmpty(unitSpeciality))
		{
			typeRenderer.sprite = tileTypes[0];
		}
		else if (unitSpeciality.Equals("swimming"))
		{
			typeRenderer.sprite = tileTypes[1];
		}
		else if (unitSpeciality.Equals("flying"))
		{
			typeRenderer.sprite = tileTypes[2];
		}
	}

	//special setter
	private void setSpecial(string special)
	{
		unitSpeciality = special;
	}

	//type setter
	private void SetType(string type)
	{
		Sprite currentFlag = null;
		unitType = type;
		secondaryWedgeToggle(true);
		switch (type)
		{
			case "cavalry":
				currentFlag = FlapCavalry;
				break;
			case "infantry":
				currentFlag = FlapInfantry;
				break;
			case "ranged":
				currentFlag = FlapRanged;
				break;
			default: break;
		}

		// Every renderer found is also moved to Ignore Raycast.
		int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
		SpriteRenderer r = powerN.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerNE.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerNW.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerS.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerSE.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerSW.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}

		r = powerN.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerNE.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerNW.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerS.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerSE.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}
		r = powerSW.GetComponentInChildren<SpriteRenderer>();
		if (r != null)
		{
			r.sprite = currentFlag;
			r.gameObject.layer = ignoreRaycastLayer;
		}

		secondaryWedgeToggle(false);
	}

	/// <summary>
	/// Gets called when tile on the editor is being tapped
	/// </summary>
	/// <param name="dif">Dif.</param>
	public IEnumerator ChangeLayerOrder(int dif, float delay = 0.0f)
	{
		int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
		yield return new WaitForSeconds(delay);
		foreach (SpriteRenderer ren in SpritesChangeLayer)
		{
			ren.sortingOrder = (-1 + dif);
			ren.gameObject.layer = ignoreRaycastLayer;
		}

		Unit2D.sortingOrder = 1 + dif;
		Unit2D.gameObject.layer = ignoreRaycastLayer;

		chip2dRenderer.sortingOrder = -2 + dif;
		chip2dRenderer.gameObject.layer = ignoreRaycastLayer;

		powerN.sortingOrder = 3 + dif;
		powerN.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerN.gameObject.layer = ignoreRaycastLayer;

		powerNE.sortingOrder = 3 + dif;
		powerNE.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerNE.gameObject.layer = ignoreRaycastLayer;

		powerNW.sortingOrder = 3 + dif;
		powerNW.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerNW.gameObject.layer = ignoreRaycastLayer;

		powerS.sortingOrder = 3 + dif;
		powerS.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerS.gameObject.layer = ignoreRaycastLayer;

		powerSE.sortingOrder = 3 + dif;
		powerSE.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerSE.gameObject.layer = ignoreRaycastLayer;

		powerSW.sortingOrder = 3 + dif;
		powerSW.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0 + dif;
		powerSW.gameObject.layer = ignoreRaycastLayer;
	}

	/// <summary>
	/// Sets the current UI state. What you see on screen.
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void setUiMode(UiMode mode)
	{
		switch (mode)
		{
			case UiMode.editorDragging:
				if (layerCo != null)
				{
					StopCoroutine(layerCo);
				}
				if (layerDelaydCo != null)
				{
					StopCoroutine(layerDelaydCo);
				}
				if (numbersCo != null)
				{
					StopCoroutine(numbersCo);
				}
				toggleWeaponEffects(false);
				disableGlowParticles();
				// Dragging in the editor lifts the tile above others with layer offset 10 and
				// pulls the numbers in without changing the wedges.
				layerCo = StartCoroutine(ChangeLayerOrder(10, 0.0f));

				GetComponent<hexEffectHandler>().resetAlpha();
				numbersCo = StartCoroutine(MoveNumbers(false, wedgeMode.undefined));

				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				break;
			case UiMode.editor:
				if (layerCo != null)
				{
					StopCoroutine(layerCo);
				}
				if (layerDelaydCo != null)
				{
					StopCoroutine(layerDelaydCo);
				}
				if (numbersCo != null)
				{
					StopCoroutine(numbersCo);
				}
				toggleWeaponEffects(false);
				disableGlowParticles();
				layerCo = StartCoroutine(ChangeLayerOrder(-5, 0.0f));
				// The same order is applied again 0.5 s later, so the final order is -5 even if
				// another change ran in between.
				layerDelaydCo = StartCoroutine(ChangeLayerOrder(-5, 0.5f));

				GetComponent<hexEffectHandler>().resetAlpha();
				numbersCo = StartCoroutine(MoveNumbers(false, wedgeMode.undefined));
				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				break;
			case UiMode.hand:
				if (layerCo != null)
				{
					StopCoroutine(layerCo);
				}
				if (layerDelaydCo != null)
				{
					StopCoroutine(layerDelaydCo);
				}
				if (numbersCo != null)
				{
					StopCoroutine(numbersCo);
				}
				setChipMode(ChipMode.chip3D);
				layerCo = StartCoroutine(ChangeLayerOrder(-5, 0.0f));
				layerDelaydCo = StartCoroutine(ChangeLayerOrder(-5, 0.5f));
				GetComponent<hexEffectHandler>().resetAlpha();

				// Hand view keeps the numbers inside the tile and shows the secondary wedges.
				numbersCo = StartCoroutine(MoveNumbers(false, wedgeMode.secondary));
				setTypeBox();
				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				break;
			case UiMode.dragging:
				if (layerCo != null)
				{
					StopCoroutine(layerCo);
				}
				if (numbersCo != null)
				{
					StopCoroutine(numbersCo);
				}
				if (layerDelaydCo != null)
				{
					StopCoroutine(layerDelaydCo);
				}
				// Dragging hides the type box, raises the layer to 10 and moves the numbers out;
				// hexEffectHandler starts tracking alphas.
				setTileTypeToBottom(false);
				setChipMode(ChipMode.chip3D);
				layerCo = StartCoroutine(ChangeLayerOrder(10, 0.0f));

				numbersCo = StartCoroutine(MoveNumbers(true, wedgeMode.undefined));

				GetComponent<hexEffectHandler>().startTrackingAlphas();

				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				break;
			case UiMode.board:
				if (hide2dCo != null)
				{
					StopCoroutine(hide2dCo);
				}
				if (scale3dCo != null)
				{
					StopCoroutine(scale3dCo);
				}
				if (numbersCo != null)
				{
					StopCoroutine(numbersCo);
				}
				setTileTypeToBottom(false);
				// Board view fades the 2D image over 0.5 s, scales the tile to 1.4, and after a 1
				// s delay grows the 3D unit to 0.4 over 0.3 s; the numbers move out and show the
				// main wedges.
				hide2dCo = StartCoroutine(Hide2DImage(0.5f));
				ScaleTo(1.4f, 0.5f);
				disableGlowParticles();
				setChipMode(ChipMode.chip3D);
				scale3dCo = StartCoroutine(Scale3D(0.4f, 0.3f, 1f));
				numbersCo = StartCoroutine(MoveNumbers(true, wedgeMode.main));
				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				break;
			case UiMode.editorSelected:
				if (hide2dCo != null)
				{
					StopCoroutine(hide2dCo);
				}
				if (scale3dCo != null)
				{
					StopCoroutine(scale3dCo);
				}

				Debug.Log("-------------editorSelected----------------");

				setChipMode(ChipMode.chip3D);
				// A time of 0 hides the 2D image at once, and Scale3D with time 0 and delay 0 sets
				// the 3D unit to 0.5 right away.
				hide2dCo = StartCoroutine(Hide2DImage(0.0f));

				scale3dCo = StartCoroutine(Scale3D(0.5f, 0.0f, 0.0f));

				disableGlowParticles();
				toggleWeaponEffects(true);

				EnableSide(0, false);
				EnableSide(1, false);
				EnableSide(2, false);
				EnableSide(3, false);
				EnableSide(4, false);
				EnableSide(5, false);

				if (unit3dTouchHandler)
				{
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.plane;
				}
				// Only this state switches the chip to rarity colours; no other case here turns
				// them off again.
				setUseRarityColors(true);
				break;

			case UiMode.editorDetail:
				if (hide2dCo != null)
				{
					StopCoroutine(hide2dCo);
				}
				if (scale3dCo != null)
				{
					StopCoroutine(scale3dCo);
				}
				toggleWeaponEffects(false);
				setChipMode(ChipMode.chip3D);
				hide2dCo = StartCoroutine(Hide2DImage(0.5f));

				scale3dCo = StartCoroutine(Scale3D(0.5f, 0.0f, 0.0f));

				disableGlowParticles();

				EnableSide(0, false);
				EnableSide(1, false);
				EnableSide(2, false);
				EnableSide(3, false);
				EnableSide(4, false);
				EnableSide(5, false);

				if (unit3dTouchHandler)
				{
					// Only the detail view gives the 3D unit rotate mode; all other states use
					// plane mode.
					unit3dTouchHandler.mode = UnitTouchBehaviour.Mode.rotate;
				}
				break;
		}
	}

	/// <summary>
	/// Starts the spawn sequence; player picks the player spawn effect, otherwise the opponent one.
	/// </summary>
	public void startSpawn(bool player)
	{
		StartCoroutine(StartSpawn(player));
	}

	/// <summary>
	/// Places a smoke cloud under the tile's parent at y = -0.146, waits the MatchSceneController
	/// delay, then starts the unit's spawn and constant effects and adds the spawn effect prefab.
	/// Both clones are destroyed 2 s later. unitEffectHandler is used without a check here, so a 3D
	/// unit must be loaded.
	/// </summary>
	private IEnumerator StartSpawn(bool player)
	{
		float spawnEffectDelay = FindObjectOfType<MatchSceneController>().spawnEffectDelay;
		GameObject toBeSmokedClone = Instantiate(smokeCouldPrefab);
		toBeSmokedClone.transform.parent = transform.parent;
		toBeSmokedClone.transform.localPosition = new Vector3(0.0f, -0.146f, 0.0f);
		yield return new WaitForSeconds(spawnEffectDelay);

		//spawn effect
		unitEffectHandler.executeSpawnEffect();
		unitEffectHandler.enableConstantEffect(true);

		GameObject toBeSpawned = spawnEffectPrefabOpponent;
		if (player)
		{
			toBeSpawned = spawnEffectPrefabPlayer;
		}

		GameObject spawnEffectClone = Instantiate(toBeSpawned);
		spawnEffectClone.transform.parent = transform.parent;
		spawnEffectClone.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		yield return new WaitForSeconds(2.0f);

		Destroy(spawnEffectClone);
		Destroy(toBeSmokedClone);
		yield return null;
	}

	private void executeBragEffect()
	{
		StartCoroutine(BraggingEffect());
	}

	/// <summary>
	/// Waits 0.05 s, then plays the brag effect only if the unit's base animator layer is in its
	/// Idle state.
	/// </summary>
	private IEnumerator BraggingEffect()
	{
		yield return new WaitForSeconds(0.05f);
		if (unitEffectHandler.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			Debug.Log("Unit does bragging effect.");
			unitEffectHandler.executeBragEffect();
		}
	}

	/// <summary>
	/// Hides the tile type image on the bottom, to never overlap with selection rings
	/// </summary>
	/// <param name="enabled">enable or disable specified tile type</param>
	private void setTileTypeToBottom(bool enabled)
	{
		tileTypeObject.SetActive(enabled);
	}

	private void changeBackgroundFor3d()
	{
	}


	/// <summary>
	/// Fades out and hides the 2d representation of the unit
	/// </summary>
	/// <param name="time">Time.</param>
	public IEnumerator Hide2DImage(float time = 0.5f)
	{
		hexEffectHandler.disablePlayerHexEffects();
		yield return ValmeniaTween.fade(Unit2D, 0f, time, ValmeniaTweenCurve.linear);
		Unit2D.enabled = false;

		SpriteRenderer unitParent = Unit2D.transform.parent.GetComponent<SpriteRenderer>();
		yield return ValmeniaTween.fade(unitParent, 0f, time, ValmeniaTweenCurve.linear);
		unitParent.enabled = false;
		yield return null;
	}

	/// <summary>
	/// Stores the mode and shows the matching chip object; only one chip object is active at a
	/// time.
	/// </summary>
	public void setChipMode(ChipMode cmode)
	{
		chipmode = cmode;
		switch (cmode)
		{
			case ChipMode.chip3D:
				chip2D.SetActive(false);
				chip3D.SetActive(true);
				break;

			case ChipMode.chip2D:
				chip2D.SetActive(true);
				chip3D.SetActive(false);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Stores the flag and recolours the chip at once.
	/// </summary>
	public void setUseRarityColors(bool use)
	{
		mUseRarityColors = use;
		updateColor();
	}

	/// <summary>
	/// Maps the bool to TileOwner.player or TileOwner.opponent.
	/// </summary>
	public void setOwner(bool isPlayer)
	{
		if (isPlayer)
		{
			setOwner(TileOwner.player);
		}
		else
		{
			setOwner(TileOwner.opponent);
		}
	}

	/// <summary>
	/// Updates the team colour and the chip colour for the new owner.
	/// </summary>
	public void setOwner(TileOwner newOwner)
	{
		tileOwner = newOwner;
		teamColor.updateColor(tileOwner);
		updateColor();
	}

	/// <summary>
	/// With rarity colours on, the 2D colour and 3D material come from the rarity tables at rarity
	/// - 1. Otherwise the player gets the blue material and player colour, and any other owner gets
	/// red. The material is assigned only when the shared material differs, which avoids repeated
	/// assignment.
	/// </summary>
	private void updateColor()
	{
		//updates chip material individually based on rarity
		//sets color onto the 2d sprite
		if (mUseRarityColors)
		{
			chip2dRenderer.color = ClientConfig.chip2dRarityColors[rarity - 1];

			//sets the wanted 3d material
			chip3dRenderer.material = RarityBorder.GetRarityMaterial(rarity - 1);

		}
		else if (tileOwner == TileOwner.player)
		{
			chip2dRenderer.color = ClientConfig.chip2dPlayer;
			if (chip3dRenderer.sharedMaterial != mBlueMaterial)
			{
				chip3dRenderer.material = mBlueMaterial;
			}
		}
		else
		{
			chip2dRenderer.color = ClientConfig.chip2dOpponent;
			if (chip3dRenderer.sharedMaterial != mRedMaterial)
			{
				chip3dRenderer.material = mRedMaterial;
			}
		}
	}

	#endregion

	#region movement


	/// <summary>
	/// Moves the tile to its specified target position
	/// </summary>
	/// <param name="time">How long does it take to snap</param>
	public void MoveTo(float time = 0.5f)
	{

		if (mMoveCoroutine != null)
		{
			StopCoroutine(mMoveCoroutine);
		}
		mMoveCoroutine = StartCoroutine(Snap(time));
	}

	/// <summary>
	/// Moves the tile back to its parent position with a downwards animation
	/// </summary>
	/// <param name="time">How long does it take to lift off</param>
	public void MoveToParent(float time = 0.5f)
	{
		targetPos = transform.parent.position;
		StartCoroutine(ChangeLayerOrder(10, 0.0f));
		if (mMoveCoroutine != null)
		{
			StopCoroutine(mMoveCoroutine);
		}
		mMoveCoroutine = StartCoroutine(SnapLocal(Vector3.zero, time));
	}

	/// <summary>
	/// Replaces any running rotation with a new tween of local Euler angles.
	/// </summary>
	public void RotateTo(Vector3 targetRotation, float time = 0.5f)
	{
		if (mRotateCoroutine != null)
		{
			StopCoroutine(mRotateCoroutine);
		}
		mRotateCoroutine = StartCoroutine(RotateToBoard(targetRotation, time));
	}

	/// <summary>
	/// Waits one frame before it starts the rotation tween.
	/// </summary>
	private IEnumerator RotateToBoard(Vector3 targetRotation, float time)
	{
		yield return null;
		yield return
			ValmeniaTween.rotateLocalEuler(transform, targetRotation, time, ValmeniaTweenCurve.linear);
	}

	/// <summary>
	/// Moves the tile to a specified target position
	/// </summary>
	/// <param name="target">Where to go</param>
	/// <param name="time">How long does it take to lift off</param>
	public void MoveTo(Vector3 target, float time = 0.5f)
	{
		targetPos = target;
		MoveTo(time);
	}

	public void MoveLocalTo(Vector3 target, float time = 0.5f)
	{
		if (mMoveCoroutine != null)
		{
			StopCoroutine(mMoveCoroutine);
			mMoveCoroutine = null;
		}
		mMoveCoroutine = StartCoroutine(SnapLocal(target, time));
	}

	public void ScaleTo(float target, float time = 0.5f)
	{
		if (mScaleCoroutine != null)
		{
			StopCoroutine(mScaleCoroutine);
			mScaleCoroutine = null;
		}
		mScaleCoroutine = StartCoroutine(Scale(target, time));
	}

	/// <summary>
	/// Re-reads the Slot from the new parent so that slot always matches the current parent.
	/// </summary>
	public void setNewParent(Transform newparent, bool worldPositionStays)
	{
		transform.SetParent(newparent, worldPositionStays);
		mSlot = transform.parent.GetComponent<Slot>();
	}

	public void setNewParent(Transform newparent)
	{
		setNewParent(newparent, true);
	}

	#endregion

	#region tweening

	/// <summary>
	/// Snaps to the specified target position
	/// </summary>
	private IEnumerator Snap()
	{
		return Snap(0.5f);
	}

	/// <summary>
	/// Snaps to the position with defined time
	/// </summary>
	/// <param name="time">How long does it take to snap</param>
	private IEnumerator Snap(float time)
	{
		isMoving = true;
		yield return ValmeniaTween.moveTo(transform, targetPos, time, ValmeniaTweenCurve.cosine);
		transform.position = targetPos;
		mMoveCoroutine = null;
		isMoving = false;
	}

	/// <summary>
	/// Snaps to local position of parent object
	/// </summary>
	/// <param name="localPos">Local position to snap to</param>
	/// <param name="time">How long does it take to snap. 0 = instantly</param>
	private IEnumerator SnapLocal(Vector3 localPos, float time = 0.5f)
	{
		isMoving = true;
		yield return ValmeniaTween.moveToLocal(transform, localPos, time, ValmeniaTweenCurve.cosine);
		transform.localPosition = localPos;
		mMoveCoroutine = null;
		isMoving = false;
	}

	/// <summary>
	/// Tweens to a uniform scale and then sets it exactly, so 1.4 gives (1.4, 1.4, 1.4).
	/// </summary>
	public IEnumerator Scale(float scaleFactor, float time = 0.5f)
	{
		Vector3 endScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
		yield return ValmeniaTween.scale(transform, endScale, time, ValmeniaTweenCurve.cosine);
		transform.localScale = endScale;
		mScaleCoroutine = null;
	}

	/// <summary>
	/// After the delay, resets the 3D unit to zero scale and grows it to the given uniform scale.
	/// Without a 3D unit it only waits.
	/// </summary>
	public IEnumerator Scale3D(float scale, float time = 0.5f, float delay = 0.0f)
	{
		yield return new WaitForSeconds(delay);
		if (animatedUnit)
		{
			Vector3 scaleVecStart = new Vector3(0, 0, 0);
			Vector3 scaleVecEnd = new Vector3(scale, scale, scale);
			animatedUnit.transform.localScale = scaleVecStart;
			yield return ValmeniaTween.scale(animatedUnit.transform, scaleVecEnd, time, ValmeniaTweenCurve.linear);
			animatedUnit.transform.localScale = scaleVecEnd;
		}
	}

	/// <summary>
	/// Moves the numbers to the left or right side of the tile depending on which UI state the game is in
	/// </summary>
	/// <returns>The numbers.</returns>
	/// <param name="show">If set to <c>true</c> moves to the outside of the tile.</param>
	/// <param name="wMode">Which mode of display, main or secondary numbers. Undefined doesn't set the mode.</param>
	private IEnumerator MoveNumbers(bool show, wedgeMode wMode = wedgeMode.undefined)
	{
		float endPosX = 1.53f;

		if (!show)
		{
			endPosX = 2.2f;
		}

		Vector3 startPosN = powerN.transform.localPosition;
		Vector3 startPosNE = powerNE.transform.localPosition;
		Vector3 startPosNW = powerNW.transform.localPosition;
		Vector3 startPosS = powerS.transform.localPosition;
		Vector3 startPosSE = powerSE.transform.localPosition;
		Vector3 startPosSW = powerSW.transform.localPosition;

		Vector3 endPowerN = new Vector3(endPosX, 0.0f, powerN.transform.localPosition.z);
		Vector3 endPowerNE = new Vector3(endPosX, 0.0f, powerNE.transform.localPosition.z);
		Vector3 endPowerNW = new Vector3(endPosX, 0.0f, powerNW.transform.localPosition.z);
		Vector3 endPowerS = new Vector3(endPosX, 0.0f, powerS.transform.localPosition.z);
		Vector3 endPowerSE = new Vector3(endPosX, 0.0f, powerSE.transform.localPosition.z);
		Vector3 endPowerSW = new Vector3(endPosX, 0.0f, powerSW.transform.localPosition.z);

		yield return null;

		for (int i = 0; i <= 20; i++)
		{
			powerN.transform.localPosition = Vector3.Lerp(startPosN, endPowerN, (float)i / 20);
			powerNE.transform.localPosition = Vector3.Lerp(startPosNE, endPowerNE, (float)i / 20);
			powerNW.transform.localPosition = Vector3.Lerp(startPosNW, endPowerNW, (float)i / 20);
			powerS.transform.localPosition = Vector3.Lerp(startPosS, endPowerS, (float)i / 20);
			powerSE.transform.localPosition = Vector3.Lerp(startPosSE, endPowerSE, (float)i / 20);
			powerSW.transform.localPosition = Vector3.Lerp(startPosSW, endPowerSW, (float)i / 20);
			yield return null;
		}

		powerN.transform.localPosition = endPowerN;
		powerNE.transform.localPosition = endPowerNE;
		powerNW.transform.localPosition = endPowerNW;
		powerS.transform.localPosition = endPowerS;
		powerSE.transform.localPosition = endPowerSE;
		powerSW.transform.localPosition = endPowerSW;

		setWedgeMode(wMode);
	}

	#endregion


	#region functions


	/// <summary>
	/// calculates power difference between gived tile and its own numbers
	/// </summary>
	/// <returns>The difference</returns>
	/// <param name="tile">Tile to compare.</param>
	public int PowerDiff(UnitTile tile)
	{
		var power = tile.power;
		var newhex = (int)(power.n + power.ne + power.nw + power.s + power.se + power.sw);
		var oldhex = int.Parse(powerN.text) + int.Parse(powerNE.text) + int.Parse(powerSE.text) + int.Parse(powerS.text) + int.Parse(powerSW.text) + int.Parse(powerNW.text);
		return newhex - oldhex;
	}

	public void disableGlowParticles()
	{
		hexEffectHandler.disableGlowParticles();
	}

	public void enablePlayerHexEffects()
	{
		hexEffectHandler.enablePlayerHexEffects();
	}

	public void enableParticles()
	{
		hexEffectHandler.enableParticles();
	}

	public void DisableSide(int side)
	{
		EnableSide(side, false);
	}

	/// <summary>
	/// Sets both the side object and its parent active; side must be 0 to 5 to match the sides
	/// array.
	/// </summary>
	public void EnableSide(int side, bool enabled)
	{
		sides[side].SetActive(enabled);
		sides[side].transform.parent.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Turns the secondary wedge, the first child of each number, on or off.
	/// </summary>
	public void secondaryWedgeToggle(bool enabled)
	{
		powerN.transform.GetChild(0).gameObject.SetActive(enabled);
		powerNE.transform.GetChild(0).gameObject.SetActive(enabled);
		powerSE.transform.GetChild(0).gameObject.SetActive(enabled);
		powerS.transform.GetChild(0).gameObject.SetActive(enabled);
		powerSW.transform.GetChild(0).gameObject.SetActive(enabled);
		powerNW.transform.GetChild(0).gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Lerps each wedge's local z to 0.21 in hand mode or to -0.12 otherwise, keeping x and y, one
	/// step per frame.
	/// </summary>
	private IEnumerator moveWedges(bool handMode)
	{
		float z = -0.12f;

		if (handMode)
		{
			z = 0.21f;
		}
		Transform wedgeN = powerN.transform.GetChild(0);
		Transform wedgeNE = powerNE.transform.GetChild(0);
		Transform wedgeSE = powerSE.transform.GetChild(0);
		Transform wedgeS = powerS.transform.GetChild(0);
		Transform wedgeSW = powerSW.transform.GetChild(0);
		Transform wedgeNW = powerNW.transform.GetChild(0);
		Vector3 wedgeNStartPos = wedgeN.localPosition;
		Vector3 wedgeNEStartPos = wedgeNE.localPosition;
		Vector3 wedgeSEStartPos = wedgeSE.localPosition;
		Vector3 wedgeSStartPos = wedgeS.localPosition;
		Vector3 wedgeSWStartPos = wedgeSW.localPosition;
		Vector3 wedgeNWStartPos = wedgeNW.localPosition;

		// 21 steps with i <= 20, so the last lerp uses t = 1 and the wedges end at z.
		for (int i = 0; i <= 20; i++)
		{
			wedgeN.localPosition = Vector3.Lerp(wedgeNStartPos, new Vector3(wedgeNStartPos.x, wedgeNStartPos.y, z), (float)i / 20);
			wedgeNE.localPosition = Vector3.Lerp(wedgeNEStartPos, new Vector3(wedgeNEStartPos.x, wedgeNEStartPos.y, z), (float)i / 20);
			wedgeSE.localPosition = Vector3.Lerp(wedgeSEStartPos, new Vector3(wedgeSEStartPos.x, wedgeSEStartPos.y, z), (float)i / 20);
			wedgeS.localPosition = Vector3.Lerp(wedgeSStartPos, new Vector3(wedgeSStartPos.x, wedgeSStartPos.y, z), (float)i / 20);
			wedgeSW.localPosition = Vector3.Lerp(wedgeSWStartPos, new Vector3(wedgeSWStartPos.x, wedgeSWStartPos.y, z), (float)i / 20);
			wedgeNW.localPosition = Vector3.Lerp(wedgeNWStartPos, new Vector3(wedgeNWStartPos.x, wedgeNWStartPos.y, z), (float)i / 20);
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Turns on or off the first SpriteRenderer found from each number's parent upward, which holds
	/// the main wedge graphics.
	/// </summary>
	private void mainWedgeToggle(bool enabled)
	{

		SpriteRenderer r = powerN.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
		r = powerNE.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
		r = powerSE.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
		r = powerS.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
		r = powerSW.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
		r = powerNW.transform.parent.GetComponentInParent<SpriteRenderer>();
		if (r != null)
		{
			r.enabled = enabled;
		}
	}

	/// <summary>
	/// Sets only the local z of all six numbers; x and y stay as they are.
	/// </summary>
	private void setPowerZ(float z)
	{
		Vector3 newPos = powerN.transform.localPosition;
		newPos.z = z;
		powerN.transform.localPosition = newPos;

		newPos = powerNE.transform.localPosition;
		newPos.z = z;
		powerNE.transform.localPosition = newPos;

		newPos = powerSE.transform.localPosition;
		newPos.z = z;
		powerSE.transform.localPosition = newPos;

		newPos = powerS.transform.localPosition;
		newPos.z = z;
		powerS.transform.localPosition = newPos;

		newPos = powerSW.transform.localPosition;
		newPos.z = z;
		powerSW.transform.localPosition = newPos;

		newPos = powerNW.transform.localPosition;
		newPos.z = z;
		powerNW.transform.localPosition = newPos;

	}

	/// <summary>
	/// Main shows the main wedges with the numbers at z = -0.01 and the wedges moving to -0.12.
	/// Secondary shows the secondary wedges with the numbers at z = -0.4 and the wedges moving to
	/// 0.21. Undefined changes nothing.
	/// </summary>
	public void setWedgeMode(wedgeMode mode)
	{
		switch (mode)
		{
			case wedgeMode.main:
				secondaryWedgeToggle(false);
				mainWedgeToggle(true);
				setPowerZ(-0.01f);
				StartCoroutine(moveWedges(false));
				break;

			case wedgeMode.secondary:
				secondaryWedgeToggle(true);
				mainWedgeToggle(false);
				setPowerZ(-0.4f);
				StartCoroutine(moveWedges(true));
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Shows a side only where the neighbouring hex exists and holds no unit; a null info leaves
	/// the sides unchanged.
	/// </summary>
	public void setNeighbours(BattleInfo info)
	{
		if (info == null)
		{
			return;
		}

		EnableSide(0, info.swHexId != null && info.swUnit == null);
		EnableSide(1, info.nwHexId != null && info.nwUnit == null);
		EnableSide(2, info.nHexId != null && info.nUnit == null);
		EnableSide(3, info.neHexId != null && info.neUnit == null);
		EnableSide(4, info.seHexId != null && info.seUnit == null);
		EnableSide(5, info.sHexId != null && info.sUnit == null);
	}

	/// <summary>
	/// Changes only the alpha of the side's TextMeshPro colour.
	/// </summary>
	private void SetSideOpacity(int side, float newAlpha)
	{
		TextMeshPro text = sides[side].GetComponent<TextMeshPro>();
		Color col = text.color;
		col.a = newAlpha;
		text.color = col;
	}

	#endregion

	#region animation


	/// <summary>
	/// The effect methods pass calls to the 3D unit's effect handler and do nothing when no 3D unit
	/// is loaded.
	/// </summary>
	public void doAttackEffect(bool special)
	{
		if (unitEffectHandler)
		{
			unitEffectHandler.executeAttackEffect(special);
		}
	}

	public void executeDestroyEffects(UnitEffectHandler toTile)
	{
		if (unitEffectHandler)
		{
			unitEffectHandler.executeDestructionEffect(toTile);
		}
	}

	public void executeDeathEffect()
	{
		if (unitEffectHandler)
		{
			unitEffectHandler.executeDeathEffect();
		}
	}

	public void executeDefendEffect()
	{
		if (unitEffectHandler)
		{
			unitEffectHandler.executeDefendEffect();
		}
	}

	public void toggleWeaponEffects(bool enabled)
	{
		if (unitEffectHandler)
		{
			unitEffectHandler.toggleWeaponeEffects(enabled);
		}
	}


	/// <summary>
	/// The animation methods set triggers or the drag bool on the child animator using the cached
	/// hashes.
	/// </summary>
	public void Flip()
	{
		anim.SetTrigger(flipUnitHash);
	}

	public void animHide()
	{
		anim.SetTrigger(hideUnitHash);
	}

	public void animDescend()
	{
		anim.SetTrigger(descentToBoardHash);
	}

	public void animReveal()
	{
		anim.SetTrigger(revealUnitHash);
	}

	public void animOnDrag(bool isDragging)
	{
		anim.SetBool(isDraggingHash, isDragging);
	}


	/// <summary>
	/// Rotates to the specified rotation. While considering the rotation restricions of the unit model
	/// </summary>
	/// <param name="endRotation">End rotation.</param>
	/// <param name="time">Time.</param>
	public void lookAtAnimated(Vector3 endRotation, float time = 0.583f)
	{
		if (animatedUnit)
		{
			iTween.RotateTo(animatedUnit, iTween.Hash("rotation", checkRotation(endRotation), "islocal", true, "easetype", iTween.EaseType.easeInOutSine, "time", time));
		}
	}

	/// <summary>
	/// Faces the 3D unit toward a world point, then keeps only the local yaw and passes it through
	/// checkRotation.
	/// </summary>
	public void LookAt(Vector3 point)
	{
		if (animatedUnit)
		{
			animatedUnit.transform.LookAt(point);
			animatedUnit.transform.localEulerAngles = checkRotation(new Vector3(0.0f, animatedUnit.transform.localEulerAngles.y, 0.0f));
		}
	}

	/// <summary>
	/// Moves yaw values that are at ±90 or ±270 by 10 degrees, for example 90 becomes 80 and 270
	/// becomes 280; other angles pass through unchanged.
	/// </summary>
	private Vector3 checkRotation(Vector3 rot)
	{
		float newAngle = rot.y;
		//Values get checked in order not to confuse the spin direction of the unit animations.
		if (Mathf.Approximately(newAngle, 90f))
		{
			rot.y = 80f;
		}
		else if (Mathf.Approximately(newAngle, -90f))
		{
			rot.y = -80f;
		}
		else if (Mathf.Approximately(newAngle, 270f))
		{
			rot.y = 280f;
		}
		else if (Mathf.Approximately(newAngle, -270f))
		{
			rot.y = -280f;
		}
		return rot;
	}


	/// <summary>
	/// The y value goes to the 3D unit's local yaw, if there is a unit. The x value tilts the unit
	/// container, whose yaw is fixed at 180.
	/// </summary>
	public void setUnitRotation(float x, float y)
	{
		if (animatedUnit)
		{
			animatedUnit.transform.localEulerAngles = new Vector3(0.0f, y, 0.0f);
		}
		unit.transform.localEulerAngles = new Vector3(x, 180.0f, 0.0f);
	}

	public void highligth(float time)
	{
		hexEffectHandler.showSuggestion(time);
	}

	/// <summary>
	/// Restarts the delayed highlight, so repeated calls give one highlight 3 s after the last
	/// call.
	/// </summary>
	public void enableTutorialHightlight()
	{
		print("<color=cyan>[DEBUG] enableTutorialHightlight </color>");
		if (highlightCR != null)
		{
			StopCoroutine(highlightCR);
		}

		highlightCR = StartCoroutine(highlight());

	}

	/// <summary>
	/// Enables the tile animator if it is inactive, then sets its Highlight bool.
	/// </summary>
	private IEnumerator highlight()
	{
		yield return new WaitForSeconds(3.0f);
		if (!tileAnimator.isActiveAndEnabled)
		{
			tileAnimator.enabled = true;
		}
		tileAnimator.SetBool("Highlight", true);
		yield return null;
	}

	/// <summary>
	/// Cancels a pending highlight, then clears Highlight and disables the tile animator 0.25 s
	/// later.
	/// </summary>
	public void disableTutorialHightlight()
	{
		if (highlightCR != null)
		{
			StopCoroutine(highlightCR);
		}

		StartCoroutine(disableTutorialHightlightCR());

	}

	private IEnumerator disableTutorialHightlightCR()
	{
		tileAnimator.SetBool("Highlight", false);
		yield return new WaitForSeconds(0.25f);
		tileAnimator.enabled = false;
	}

	#endregion
}
