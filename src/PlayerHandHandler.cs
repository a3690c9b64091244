/*
 * Runs the player's hand of tiles in a match: it builds tile objects for the ids in the match's
 * hand and deck lists, deals them into slots, lays the slots out in a row that widens around a
 * focus x, and turns pointer input on the hand's collider into focus, swipe and drag gestures.
 * OnMouseDown, OnMouseDrag and OnMouseUp drive a state machine held in mCurState, and drags are
 * passed to each tile's Dragable, whose callbacks TileDragStart, TileDrag and TileDragEnd
 * highlight terrain and decide where the tile lands. mHandSlots and mHandTiles are kept as
 * parallel lists, and mPrevX holds the focus x that every layout path shares.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerHandHandler : MonoBehaviour {
    /// <summary>
    /// Easing curve sampled by dealHex to shape each tile's flight into its slot.
    /// </summary>
    public AnimationCurve curve;

    private bool mDragEnabled;

    private bool mHandInitialized;

    /// <summary>
    /// Radius in world x around the focus point inside which a slot gets extra layout weight.
    /// </summary>
    private const float effectDistance = 4;

    private const float defaultWeigth = 1;

    /// <summary>
    /// Extra weight a slot gets when it sits exactly at the focus x; it falls off linearly to zero
    /// at effectDistance.
    /// </summary>
    public float focusWeigthBonus;

    private const float focusTime = 0;

    private const float mHandTileDefaultScale = 1.1f;

    private const float tileMaxScale = 1.6f;

    /// <summary>
    /// Turns a slot's laid-out width into its uniform scale, capped at tileMaxScale.
    /// </summary>
    private const float tileUnit2Scale = 0.735f;

    /// <summary>
    /// Gap between laid-out slots; the same 0.1 also serves as the tap time limit in OnMouseUp and
    /// the easing step in moveFocus and the drag state.
    /// </summary>
    private const float tileBetween = 0.1f;

    /// <summary>
    /// Focus x distance that must pass before the zoom sound plays again; the same 0.2 also serves
    /// as the long-press time and the easing step of the point focus mode.
    /// </summary>
    private const float soundInterval = 0.2f;

    /// <summary>
    /// Focus x at which the zoom sound last played.
    /// </summary>
    private float mLastSoundX;

    private int mTilesRemainning;

    public GameObject slotPrefab;

    public GameObject tilePrefab;

    public GameObject highligthPrefab;

    public GameObject[] handSlots;

    public GameObject[] deckSlots;

    /// <summary>
    /// Every slot that has received a tile, from both handSlots and deckSlots, in the order tiles
    /// were created; index i matches mHandTiles[i].
    /// </summary>
    private List<Slot> mHandSlots = new List<Slot>();

    /// <summary>
    /// Tiles created by updateTiles, appended in step with mHandSlots so dealHex can pair them by
    /// index.
    /// </summary>
    private List<Tile> mHandTiles = new List<Tile>();

    private List<hexEffectHandler> mHexEffect = new List<hexEffectHandler>();

    private bool mDoFireFocus = true;

    /// <summary>
    /// World distance the pointer must travel from mStartPoint before a press counts as a swipe,
    /// focus or drag.
    /// </summary>
    private float mDragStartOffset = 0.05f;

    private Tile mDragTile;

    private Tile mSelectedTile;

    /// <summary>
    /// Pointer point on the focus collider at press time; the swipe state moves it to the latest
    /// point on each drag frame.
    /// </summary>
    private Vector3 mStartPoint;

    private dragState mCurState;

    /// <summary>
    /// Time of the press, reset on every swipe step and at drag start, so OnMouseUp measures the
    /// last interval only.
    /// </summary>
    private float mStartTime;

    public GameObject[] tilesRemainning;

    private Coroutine mTapFocusCoroutine;

    private Coroutine mSetDragOffsetCoroutine;

    /// <summary>
    /// Current focus x shared by SetFocusPos callers; swipe, slide, tap and drag all move it and
    /// then relayout.
    /// </summary>
    private float mPrevX;

    /// <summary>
    /// Scales pointer movement into focus movement for swipes and flings.
    /// </summary>
    private float mSwipeDampening = 0.7f;

    private Tile currentTile;

    /// <summary>
    /// Plane facing -z at z = -1.2 that every hand tile's Dragable drags on.
    /// </summary>
    private Plane mDragPlane;

    /// <summary>
    /// Collider of the hand itself; every gesture raycasts against it with a 25 unit limit.
    /// </summary>
    private Collider mFocusCollider;

    private Animator mAnimator;

    private AudioSource mAudioSource;

    private HilightHandler mHighligth;

    private Camera boardCamera;

    private CameraController cameraHandler;

    private MatchController mMatch;

    private TerrainHandler mTerrainHandler;

    private TutorialHudController mTutHud;

    private TutorialMatchController mTutorial;

    private HudController mHudController;
    private MatchSceneController mMatchScene;

    public delegate void OnTileFocus(string tileId);

    public event OnTileFocus onTileFocus;

    public delegate void OnTilePlayed(Tile tile, TerrainSlot slot);

    public event OnTilePlayed onTilePlayed;

    public delegate void OnTileDragStarted(string tileId);

    public event OnTileDragStarted onTileDragStarted;

    public delegate void OnTileDragEnded(string tileId);
    public event OnTileDragEnded onTileDragEnded;

    private Tile mPrevFocusTile;

    /// <summary>
    /// Chooses what a horizontal press-and-move does: swipe enters the swipefocus state, point
    /// enters the focus state.
    /// </summary>
    public Mode mode = Mode.swipe;

    public static float largeTileAreaWidth {
        get {
            return 8.5f;
        }
    }

    public static float smallTileAreaWidth {
        get {
            return 7.5f;
        }
    }

    public float dealHexDelay = 0.2f;

    public float playerTileAreaWidth = 6f;

    /// <summary>
    /// Exposes the live list, not a copy, so callers see tiles added later.
    /// </summary>
    public List<Tile> handTiles {
        get { return mHandTiles; }
    }

    private int visibleTileCount = 4;

    // Use this for initialization
    void Start() {
        // Camera and controller are set before the splash check, so they exist even when the rest
        // of setup is skipped.
        boardCamera = Camera.main;
        cameraHandler = boardCamera.GetComponent<CameraController>();

        // Everything that needs the match is set up only once the engine reports the splash screen
        // started; otherwise mMatch stays null and the later remaining-tile refresh does nothing.
        if(Engine.Instance.checkIfSplashscreenStarted()) {
            var highLightIns = Object.Instantiate(highligthPrefab);
            mHighligth = highLightIns.GetComponent<HilightHandler>();

            mAudioSource = gameObject.AddComponent<AudioSource>();
            mAudioSource.outputAudioMixerGroup = AudioManager.Instance.sfxGroup;

            mAnimator = GetComponent<Animator>();
            mFocusCollider = GetComponent<Collider>();

            // Normal (0,0,-1) through z = -1.2 gives a plane at z = -1.2 facing the camera side,
            // passed to each tile's Dragable in updateTiles.
            mDragPlane = new Plane(new Vector3(0, 0, -1), new Vector3(0, 0, -1.2f));

            mMatch = Engine.Instance.matchController;
            mMatchScene = FindObjectOfType<MatchSceneController>();
            // Subscribed before the first build so later hand changes rebuild too; OnDestroy
            // removes it.
            mMatch.onHandUpdate += OnHandUpdate;
            mTerrainHandler = FindObjectOfType<TerrainHandler>();

            if(mMatch.hasGamedata) {
                updateHandTiles();
            }

            if(mMatch.matchType == MatchController.MatchType.Tutorial) {
                mTutHud = FindObjectOfType<TutorialHudController>();
                mTutorial = FindObjectOfType<TutorialMatchController>();
            }

        }
        updateRemainningTiles();

        mHudController = FindObjectOfType<HudController>();
        if(mHudController == null) {
            Debug.LogError("HudController missing");
        }
        // When auto play is turned on, any tile mid-drag is sent back to its slot.
        mHudController.AutoPlayEnabledAction += ReturnTilesToHand;

    }

    /// <summary>
    /// Walks handSlots and sends back only tiles whose Dragable reports dragging and whose status
    /// is still hand; tiles already on the board are left alone. Each one animates to its parent
    /// over 0.5 s, returns to its original scale and takes its parent's layer again.
    /// </summary>
    private void ReturnTilesToHand() {
        Debug.Log("Returning tiles back to their position");
        if(handSlots.Length == 0) {
            return;
        }

        for(int i = 0; i < handSlots.Length; i++) {
            if(handSlots[i] == null) {
                continue;

            }
            Dragable drag = handSlots[i].GetComponentInChildren<Dragable>();
            if(drag == null || !drag.isDragging) {
                continue;
            }


            Tile tileObject = handSlots[i].GetComponentInChildren<Tile>();
            if(tileObject != null) {
                if(tileObject.Status != TileStatus.hand) {
                    continue;
                }
                tileObject.setUiMode(Tile.UiMode.hand);
                tileObject.MoveToParent(0.5f);
                tileObject.ScaleTo(tileObject.originalScale, 0.5f);
                LayerHelper.SetLayer(tileObject.transform.gameObject, tileObject.transform.parent.gameObject.layer);
            }
        }
    }


    /// <summary>
    /// Sets only the x of the first four hand slots, keeping y and z; both arrays need at least
    /// four entries.
    /// </summary>
    public void setHandTileLocation(float[] xPositions) {
        for(int i = 0; i < 4; i++) {
            var pos = handSlots[i].transform.localPosition;
            handSlots[i].transform.localPosition = new Vector3(xPositions[i], pos.y, pos.z);
        }
    }

    /// <summary>
    /// Rebuild runs only when the match holds game data; updateTiles skips ids that already have a
    /// tile, so repeated updates add only new tiles.
    /// </summary>
    void OnHandUpdate(GameData gameData, bool isBoardInitialized) {
        if(mMatch.hasGamedata) {
            updateHandTiles();
        }
    }

    void OnDestroy() {
        if(mMatch != null) {
            mMatch.onHandUpdate -= OnHandUpdate;
        }
        // Drag callbacks are removed only from tiles still in the hand.
        foreach(var tile in mHandTiles) {
            if(tile.Status == TileStatus.hand) {
                tile.drag.onDragStart -= TileDragStart;
                tile.drag.onDrag -= TileDrag;
                tile.drag.onDragEnd -= TileDragEnd;
            }
        }
    }

    /// <summary>
    /// Creates tiles for ids that have none yet and places them in the empty slots of the given
    /// array. Ids already owned by a tile in mHandTiles are removed first, one match per tile, so a
    /// duplicate id in tileIds still gets a second tile. There must be at least as many empty slots
    /// as remaining ids, because ids are paired with free slots by index.
    /// </summary>
    void updateTiles(GameObject[] slots, List<string> tileIds) {

        foreach(Tile tile in mHandTiles) {
            if(tile != null) {
                int foundIndex = tileIds.FindIndex(x => x == tile.tileId);
                if(foundIndex >= 0) {
                    tileIds.RemoveAt(foundIndex);
                }
            }
        }

        // Empty slots are packed to the front of freeSlots in array order; null entries and slots
        // with any child are skipped.
        var freeSlots = new GameObject[slots.Length];
        var index = 0;
        for(int i = 0; i < slots.Length; i++) {
            GameObject slot = slots[i];
            if(slot != null && slot.transform.childCount == 0) {
                freeSlots[index] = slot;
                index++;
            }
        }

        for(int i = 0; i < tileIds.Count; i++) {
            string id = tileIds[i];
            GameObject slot = freeSlots[i];
            var slotComponent = slot.GetComponent<Slot>();
            slotComponent.type = SlotType.BattleDeck;
            // Slot and tile are appended together, keeping mHandSlots[i] and mHandTiles[i] paired.
            mHandSlots.Add(slotComponent);

            GameObject tile = Instantiate(tilePrefab);
            tile.transform.SetParent(this.transform, true);

            // Placed at a far world point before reparenting with world position kept, so the new
            // tile starts away from its slot and dealHex flies it in.
            tile.transform.position = new Vector3(-10, -10, 0);
            tile.transform.SetParent(slotComponent.transform, true);
            tile.transform.localScale = Vector3.one * 0.5f;
            tile.transform.localEulerAngles = new Vector3(0, 0, 0);

            Tile tileObject = tile.GetComponent<Tile>();
            if(tileObject != null) {
                // The match's tile data is stamped with its own id before the Tile reads it.
                mMatch.tiles[id].tileId = id;
                tileObject.Status = TileStatus.hand;
                tileObject.setTile(mMatch.tiles[id], true);
                tileObject.setOwner(TileOwner.player);
                tileObject.setUiMode(Tile.UiMode.hand);
                tileObject.typeBoxEnabled = true;
                tileObject.setTypeBox();
                mHandTiles.Add(tileObject);
                tileObject.drag.SetCamera(boardCamera);
                tileObject.drag.dragPlane = mDragPlane;
                tileObject.drag.dragtype = Dragable.Dragtype.plane;
                // New tiles follow the current drag switch, so tiles added while dragging is on
                // can be dragged at once.
                tileObject.drag.dragEnabled = mDragEnabled;
                tileObject.drag.onDragStart += TileDragStart;
                tileObject.drag.onDrag += TileDrag;
                tileObject.drag.onDragEnd += TileDragEnd;

            }

            hexEffectHandler effect = tile.GetComponent<hexEffectHandler>();
            if(effect != null) {
                mHexEffect.Add(effect);
                // Hex effects start off for every new tile; enableHexEffects turns them on later
                // for tiles in hand.
                effect.disablePlayerHexEffects();
            }
        }
    }

    /// <summary>
    /// Copies of the id lists are passed because updateTiles removes ids from the list it gets;
    /// hand tiles are built before deck tiles, so their slots come first in mHandSlots.
    /// </summary>
    void updateHandTiles() {
        var handTiles = new List<string>(mMatch.gameData.handTiles);
        var deckTiles = new List<string>(mMatch.gameData.deckTiles);

        updateTiles(handSlots, handTiles);
        updateTiles(deckSlots, deckTiles);
    }

    /// <summary>
    /// Lays the slots out at focus 0 while leaving each tile where it was in world space: positions
    /// are saved, SetFocusPos moves the slots and so their child tiles, and the saved positions are
    /// then put back.
    /// </summary>
    void SlotCreationPositionFix() {
        Vector3[] positions = new Vector3[mHandTiles.Count];
        for(int i = 0; i < mHandTiles.Count; i++) {
            positions[i] = mHandTiles[i].transform.position;
        }

        SetFocusPos(0);

        for(int i = 0; i < mHandTiles.Count; i++) {
            mHandTiles[i].transform.position = positions[i];
        }
    }

    /// <summary>
    /// Turns dragging on for every tile, shows hex effects for tiles in hand, and lets the hand
    /// handle input again.
    /// </summary>
    public void ActivateTileDrag() {
        foreach(Tile tile in mHandTiles) {
            tile.drag.dragEnabled = true;
        }
        enableHexEffects();

        mDragEnabled = true;
        mDoFireFocus = true;
    }


    public void DeActivateTileDrag() {
        // Ends any gesture in progress first, so a drop that plays a tile also clears selection
        // and highlight before input is switched off.
        OnMouseUp();
        foreach(Tile tile in mHandTiles) {
            tile.drag.dragEnabled = false;
        }
        disableHexEffects();
        mDragEnabled = false;
        mPrevFocusTile = null;
        // A null id tells focus listeners that nothing is focused.
        FireOnTileFocus(null);
        mAnimator.SetBool("raise", false);
        mAnimator.SetBool("lower", true);
    }

    /// <summary>
    /// Moves a tile that already exists in mHandTiles into the first slot of mHandSlots with no
    /// child. It refreshes the remaining-tile markers, then lerps the tile's world position to the
    /// slot over 0.5 s and zeroes its local position. If no slot is empty nothing moves, and the
    /// tile must be found, since its transform is used.
    /// </summary>
    public IEnumerator moveDeckToHand(string tileId) {

        Tile tile = mHandTiles.Find(x => x.tileId == tileId);

        Transform parent = null;
        for(int i = 0; i < mHandSlots.Count; i++) {
            if(mHandSlots[i].transform.childCount <= 0) {

                parent = mHandSlots[i].transform;
                break;
            }

        }

        if(parent) {
            updateRemainningTiles();
            Transform tileTransform = tile.transform;
            Vector3 startPos = tileTransform.position;
            tileTransform.SetParent(parent);
            tileTransform.transform.localEulerAngles = new Vector3(0, 0, 0);

            // t grows by deltaTime / 0.5 each frame, so at 60 fps the move takes about 30 frames,
            // and the last frame may pass t = 1 before the snap below.
            float t = 0;
            float lerpTime = 0.5f;
            while(t < 1) {
                t += Time.deltaTime / lerpTime;

                tileTransform.position = Vector3.Lerp(startPos, parent.position, t);
                yield return null;
            }
            tileTransform.localPosition = new Vector3(0, 0, 0);
        }

        yield return null;
    }

    /// <summary>
    /// Clears every matching entry in handSlots so later loops over handSlots skip the destroyed
    /// slot.
    /// </summary>
    private void removeHandSlot(GameObject slot) {
        for(int i = (handSlots.Length - 1); i >= 0; i--) {
            if(handSlots[i] == slot) {
                handSlots[i] = null;
            }
        }
    }

    public void destroyEmptySlots() {
        // Walks backwards so RemoveAt does not shift entries still to be checked; the remaining
        // slots are then laid out again around the current focus.
        for(int i = mHandSlots.Count - 1; i >= 0; i--) {
            if(mHandSlots[i].transform.childCount <= 0) {
                removeHandSlot(mHandSlots[i].gameObject);
                GameObject.Destroy(mHandSlots[i].gameObject);
                mHandSlots.RemoveAt(i);
            }
        }
        SetFocusPos(mPrevX);
    }

    public void DealHand() {
        StartCoroutine(dealHand(mHandTiles.Count));
    }

    /// <summary>
    /// Starts one dealHex per tile from the last index down to 0, dealHexDelay apart, so flights
    /// overlap. The deal sound is skipped for the first two tiles: with 4 tiles, i = 3 and 2 are
    /// silent and i = 1 and 0 play it. mHandInitialized is set after the last wait.
    /// </summary>
    IEnumerator dealHand(int handSize) {

        float pitch = 1;
        for(int i = handSize - 1; i >= 0; i--) {
            pitch = pitch + tileBetween;
            if(i < handSize - 2) {
                AudioManager.Instance.PlaySound(SfxSingle.card_deal, UnityEngine.Random.Range(0.75f, 1.25f), 0);
            }
            StartCoroutine(dealHex(i));
            yield return new WaitForSeconds(dealHexDelay);
        }
        mHandInitialized = true;

        yield return null;
    }

    /// <summary>
    /// Flies tile i toward slot i in mHandSlots, then parents it there and sets its wedge mode.
    /// Motion is interpolated relative to a point 0.35 of the way from the origin to the sum of the
    /// tile's local position and the slot's world position, pushed 1 unit in z, so the path is
    /// shaped by curve. t rises by 5 × deltaTime, so the loop lasts about 0.2 s.
    /// </summary>
    IEnumerator dealHex(int i) {
        float t = 0;
        float lerpTime = 1;
        while(t < lerpTime) {
            var center = (mHandTiles[i].transform.localPosition + mHandSlots[i].transform.position) * 0.35f;
            center += new Vector3(0, 0, 1);
            var startRelCenter = mHandTiles[i].transform.localPosition - center;
            var endRelCenter = Vector3.zero - center;
            t += 5 * Time.deltaTime;
            mHandTiles[i].transform.localPosition = Vector3.Lerp(startRelCenter, endRelCenter, curve.Evaluate(t)) + center;

            yield return null;
        }
        mHandTiles[i].setNewParent(mHandSlots[i].transform, true);
        mHandTiles[i].setWedgeMode(Tile.wedgeMode.secondary);
        yield return null;
    }

    /// <summary>
    /// Lets an animation event relayout around the stored focus x.
    /// </summary>
    public void SetFocusPosForAnimator() {
        SetFocusPos(mPrevX);
    }

    /// <summary>
    /// Lays out mHandSlots in a row whose width grows with the slot count, giving slots near x more
    /// width. With 4 slots and playerTileAreaWidth 6, effectWidth is 6 × min(4 / 6 × 1.3, 1) = 5.2
    /// and spacedWidth is 5.2 − 0.1 × 3 = 4.9. A NaN x gives every slot the default weight.
    /// </summary>
    public void SetFocusPos(float x) {
        float dist = 0;
        int tileCount = mHandSlots.Count;
        var effectWidth = playerTileAreaWidth * Mathf.Min(((float)tileCount) / 6f * 1.3f, 1f);
        float spacedWidth = effectWidth - tileBetween * (tileCount - 1);
        float[] weights = new float[tileCount];
        float weightSum = 0;
        int focusIndex = 0;

        // Checked after the arrays are sized, so an empty hand leaves the slots untouched and
        // plays no sound.
        if(tileCount <= 0) {
            return;
        }

        if(Mathf.Abs(x - mLastSoundX) > soundInterval) {
            AudioManager.Instance.PlayRandomSoundFromSource(mAudioSource, SfxGroup.card_zoom, 1f, 0);
            mLastSoundX = x;
        }

        for(int i = 0; i < weights.Length; i++) {
            //fix for scene slots not tiles

            if(float.IsNaN(x)) {
                weights[i] = defaultWeigth;
            } else {
                // Distance uses the slots' current world x, so each layout depends on where the
                // previous one put them.
                dist = Mathf.Abs(mHandSlots[i].transform.position.x - x);

                if(dist < effectDistance) {
                    // With focusWeigthBonus 1, a slot at distance 0 weighs 2, one at distance 2
                    // weighs 1.5, and one 4 or more away weighs 1.
                    weights[i] = (defaultWeigth + ((effectDistance - dist) / effectDistance) * focusWeigthBonus);
                } else {
                    weights[i] = defaultWeigth;
                }
            }

        }

        for(int i = 0; i < weights.Length; i++) {
            weightSum += weights[i];
            if(weights[i] > weights[focusIndex]) {
                focusIndex = i;
            }
        }

        // Each slot gets its weight's share of the spaced width, in a row centred on the hand,
        // tileBetween apart, and is scaled to that width.
        float left = -effectWidth / 2f;
        for(int i = 0; i < tileCount; i++) {
            // With equal weights and 4 slots each width is 4.9 / 4 = 1.225, so the first centre is
            // −2.6 + 0.6125 = −1.9875 and the scale is min(1.225 × 0.735, 1.6) ≈ 0.9.
            float width = spacedWidth * weights[i] / weightSum;
            Vector3 pos = mHandSlots[i].transform.localPosition;
            pos.x = left + width / 2f;
            mHandSlots[i].transform.localPosition = pos;
            mHandSlots[i].transform.localScale = Vector3.one * Mathf.Min(width * tileUnit2Scale, tileMaxScale);
            left += width + tileBetween;
        }
    }

    /// <summary>
    /// Picks the slot with the smallest squared distance to point among slots that hold a Tile and
    /// returns that tile; at least one slot must hold a tile, since the result is read from the
    /// chosen slot.
    /// </summary>
    private Tile GetClosestHandTile(Vector3 point) {
        float dist = float.MaxValue;
        Slot closest = null;

        foreach(Slot slot in mHandSlots) {
            if(slot.GetComponentInChildren<Tile>() != null) {
                float cdist = Vector3.SqrMagnitude(slot.transform.position - point);
                if(cdist < dist) {
                    dist = cdist;
                    closest = slot;
                }
            }
        }

        return closest.GetComponentInChildren<Tile>();
    }

    /// <summary>
    /// Starts a gesture only while dragging is on: clears the drag and selected tiles, resets the
    /// state, stops a running tap focus or fling, and records the press point where the pointer
    /// hits the hand collider.
    /// </summary>
    private void OnMouseDown() {
        if(mDragEnabled) {
            mDragTile = null;
            mSelectedTile = null;
            mCurState = dragState.undefined;
            mStartTime = Time.time;
            mDoFireFocus = true;
            if(mTapFocusCoroutine != null) {
                StopCoroutine(mTapFocusCoroutine);
                mTapFocusCoroutine = null;
            }
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit point;
            if(mFocusCollider.Raycast(ray, out point, 25f)) {
                mStartPoint = ray.GetPoint(point.distance);
            }
        }
    }

    private void OnMouseDrag() {
        if(mDragEnabled) {
            switch(mCurState) {
                // The first move decides the gesture. A press held past 0.2 s selects the nearest
                // tile, highlights it and raises the drag-started and focus events. Before that,
                // once the pointer has moved more than mDragStartOffset, a mostly vertical move
                // starts dragging the nearest tile and a mostly horizontal one becomes a swipe or
                // point focus by mode.
                case dragState.undefined: {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit point;
                        if(mFocusCollider.Raycast(ray, out point, 25f)) {
                            Vector3 newPoint = ray.GetPoint(point.distance);
                            if(Time.time - mStartTime > soundInterval) {
                                mSelectedTile = GetClosestHandTile(newPoint);
                                HighligthHandTile(mSelectedTile);
                                mCurState = dragState.selected;
                                FireOnTileDragStarted(mSelectedTile.tileId);
                                FireOnTileFocus(mSelectedTile.tileId);
                            } else {
                                float dist = Vector3.Distance(newPoint, mStartPoint);
                                if(dist > mDragStartOffset) {
                                    mHighligth.Hide();
                                    var delta = (newPoint - mStartPoint);
                                    var absDeltaX = Mathf.Abs(delta.x);
                                    var absDeltaY = Mathf.Abs(delta.y);
                                    if(absDeltaY > absDeltaX) {
                                        mCurState = dragState.drag;
                                        mStartTime = Time.time;
                                        mDoFireFocus = false;
                                        mDragTile = GetClosestHandTile(newPoint);

                                        mDragTile.drag.OnMouseDown();
                                        // The drag offset eases to 0.7 above the tile less the
                                        // Dragable's input offset; OnMouseUp stops this coroutine
                                        // if the drag ends first.
                                        mSetDragOffsetCoroutine = StartCoroutine(SetDragOffset(mDragTile.drag, new Vector3(0, 0.7f, 0) - mDragTile.drag.inputOffset));

                                        AudioManager.Instance.PlaySound(SfxSingle.card_select, 1f, 0);
                                        FireOnTileDragStarted(mDragTile.tileId);
                                        FireOnTileFocus(mDragTile.tileId);
                                    } else {

                                        if(mode == Mode.swipe) {
                                            mCurState = dragState.swipefocus;
                                        } else {
                                            mCurState = dragState.focus;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                // A long-pressed tile starts dragging once the pointer moves more than
                // mDragStartOffset from the press point; the drag-started event already fired on
                // selection.
                case dragState.selected: {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit point;
                        if(mFocusCollider.Raycast(ray, out point, 25f)) {
                            Vector3 newPoint = ray.GetPoint(point.distance);

                            float dist = Vector3.Distance(newPoint, mStartPoint);
                            if(dist > mDragStartOffset) {
                                mHighligth.Hide();
                                mDragTile = mSelectedTile;
                                mCurState = dragState.drag;
                                mStartTime = Time.time;
                                mDoFireFocus = false;
                                mDragTile.drag.OnMouseDown();
                                AudioManager.Instance.PlaySound(SfxSingle.card_select, 1f, 0);
                            }
                        }
                        break;
                    }
                case dragState.swipefocus: {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit point;
                        float speed;
                        if(mFocusCollider.Raycast(ray, out point, 25f)) {
                            Vector3 newPoint = ray.GetPoint(point.distance);
                            // Focus moves against the finger: moving the pointer 1 unit right
                            // lowers mPrevX by 0.7.
                            speed = (mStartPoint.x - newPoint.x) * mSwipeDampening;
                            mStartPoint = newPoint;
                            mPrevX += speed;
                            mStartTime = Time.time;
                            SetFocusPos(mPrevX);
                            // Clamped after the layout, between the current world x of the first
                            // and last slots in mHandSlots.
                            mPrevX = Mathf.Min(Mathf.Max(mPrevX, mHandSlots[0].transform.position.x), mHandSlots[mHandSlots.Count - 1].transform.position.x);
                        }
                        break;
                    }
                case dragState.focus: {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit point;

                        if(mFocusCollider.Raycast(ray, out point, 25f)) {
                            Vector3 newPoint = ray.GetPoint(point.distance);
                            // Focus chases the pointer: farther than 0.5 away it moves a fifth of
                            // the gap, so from 0 toward 2 it goes to 0.4; within 0.5 it snaps.
                            var dist = newPoint.x - mPrevX;

                            if(Mathf.Abs(dist) > 0.5f) {
                                mPrevX += dist * soundInterval;
                            } else {
                                mPrevX = newPoint.x;
                            }

                            SetFocusPos(mPrevX);
                        }
                        break;
                    }
                // Each frame is forwarded to the tile's Dragable; after 0.3 s the focus eases
                // toward the x of the dragged tile's parent, a tenth of the gap while it is over
                // 0.5 and a snap after, and relayouts only when the gap is nonzero.
                case dragState.drag: {

                        if(mDragTile != null) {
                            mDragTile.drag.OnMouseDrag();
                        }

                        float customStartDelay = 0.3f;
                        if(Time.time - mStartTime > customStartDelay) {
                            float distTarget = mDragTile.transform.parent.position.x;
                            float distTargetDelta = distTarget - mPrevX;
                            if(Mathf.Abs(distTargetDelta) > 0.5f) {
                                mPrevX += distTargetDelta * tileBetween;
                            } else {
                                mPrevX = distTarget;
                            }

                            if(distTargetDelta != 0) {
                                SetFocusPos(mPrevX);
                            }
                        }
                        break;
                    }
            }

        }
    }

    /// <summary>
    /// Ends the gesture. A drag is finished on its Dragable with the offset reset; the deselect
    /// sound plays only if no terrain is hovered. A long-press selection restores focus to
    /// mPrevFocusTile. Then a swipe flings the focus, a press shorter than 0.1 s slides the focus
    /// to the nearest tile, and the highlight and state are reset.
    /// </summary>
    private void OnMouseUp() {
        //reset Position if dragtile didnt find closest will be overwritten in TileDragEnd
        if(mSetDragOffsetCoroutine != null) {
            StopCoroutine(mSetDragOffsetCoroutine);
            mSetDragOffsetCoroutine = null;
        }
        if(mDragTile != null) {
            // Cleared before the drag ends: a legal drop calls DeActivateTileDrag, which runs
            // OnMouseUp again.
            Tile dragTile = mDragTile;
            mDragTile = null;
            string id = dragTile.tileId;
            dragTile.drag.OnMouseUp();
            dragTile.drag.offset = Vector3.zero;
            FireOnTileDragEnded(id);
            if(lastHoverId == -1) {
                AudioManager.Instance.PlaySound(SfxSingle.card_deselect, 1f, 0);
            }
        } else if(mSelectedTile != null) {
            string id = mSelectedTile.tileId;
            mSelectedTile = null;
            FireOnTileFocus(mPrevFocusTile != null ? mPrevFocusTile.tileId : null);
            FireOnTileDragEnded(id);
        }
        if(mCurState == dragState.swipefocus) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit point;
            float speed;
            if(mFocusCollider.Raycast(ray, out point, 25f)) {
                Vector3 newPoint = ray.GetPoint(point.distance);
                // mStartPoint and mStartTime were updated on each swipe step, so the speed comes
                // from the last pointer step over the time since it, not from the whole swipe.
                speed = (mStartPoint.x - newPoint.x) * mSwipeDampening / (Time.time - mStartTime);
                mTapFocusCoroutine = StartCoroutine(SlideFocus(speed));
            }
        } else if(Time.time - mStartTime < tileBetween) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit point;
            if(mFocusCollider.Raycast(ray, out point, 25f)) {
                Vector3 newPoint = ray.GetPoint(point.distance);
                Tile clostestTile = GetClosestHandTile(newPoint);
                mTapFocusCoroutine = StartCoroutine(moveFocus(clostestTile));
            }
        }

        mHighligth.Hide();
        mCurState = dragState.undefined;
    }

    /// <summary>
    /// Parents the highlight to the tile so it follows it, just in front at z −0.2 and at 0.7
    /// scale.
    /// </summary>
    private void HighligthHandTile(Tile tile) {
        mHighligth.transform.SetParent(tile.transform);
        mHighligth.transform.localPosition = new Vector3(0, 0, -0.2f);
        mHighligth.transform.localScale = Vector3.one * 0.7f;
        mHighligth.Show();
    }

    /// <summary>
    /// Eases mPrevX toward the tile's x each frame, a tenth of the gap while over 0.5, then snaps,
    /// and relayouts each step; from 0 toward 3 it goes 0.3, 0.57 and so on. It ends only when
    /// mPrevX equals the tile's current x exactly.
    /// </summary>
    IEnumerator moveFocus(Tile tile) {

        while(mPrevX != tile.transform.position.x) {
            float distTarget = tile.transform.position.x;

            float distTargetDelta = distTarget - mPrevX;
            if(Mathf.Abs(distTargetDelta) > 0.5f) {
                mPrevX += distTargetDelta * tileBetween;
            } else {
                mPrevX = distTarget;
            }

            SetFocusPos(mPrevX);

            yield return null;
        }
    }

    /// <summary>
    /// Fling that adds speed × deltaTime to the focus each frame and decays speed by 3 × deltaTime
    /// of itself, so at 60 fps speed falls 5 % per frame, stopping once it is 0.01 or less; the
    /// focus is clamped to the end slots each step.
    /// </summary>
    IEnumerator SlideFocus(float speed) {
        while(Mathf.Abs(speed) > 0.01f) {
            mPrevX += speed * Time.deltaTime;
            SetFocusPos(mPrevX);
            speed -= speed * 3f * Time.deltaTime;
            mPrevX = Mathf.Min(Mathf.Max(mPrevX, mHandSlots[0].transform.position.x), mHandSlots[mHandSlots.Count - 1].transform.position.x);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Lerps the Dragable's offset from its current value to the target over 0.5 s.
    /// </summary>
    IEnumerator SetDragOffset(Dragable drag, Vector3 offset) {

        Vector3 startOffset = drag.offset;
        float t = 0;
        float time = 0.5f;
        while(t < 1) {
            t += Time.deltaTime / time;
            drag.offset = Vector3.Lerp(startOffset, offset, t);
            yield return null;
        }
    }

    /// <summary>
    /// Called by the Dragable when its drag starts: the tile switches to its dragging look, hex
    /// effects are hidden, focus listeners get its id, and targetPos is set to its slot, which the
    /// branches of TileDragEnd that do not place the tile leave unchanged.
    /// </summary>
    void TileDragStart(Dragable drag) {
        var tile = drag.GetComponent<Tile>();
        tile.setUiMode(Tile.UiMode.dragging);

        disableHexEffects();
        FireOnTileFocus(tile.tileId);
        tile.targetPos = tile.transform.parent.position;
    }

    void TileDrag(Dragable drag) {
        TileMoveHighlight(drag.gameObject);
    }

    /// <summary>
    /// Terrain slot currently hovered by a dragged tile, with the hovered transform's instance id
    /// in lastHoverId, where −1 means none.
    /// </summary>
    public TerrainSlot prevSlot;
    int lastHoverId = -1;
    BattleIndicator prevIndicator;
    /// <summary>
    /// Decides where a dropped tile goes. A ray from the tile along its forward axis, up to 10
    /// units, is tested first, and its hit is handled by tag; only an empty hit Slot takes the
    /// tile. With no hit, the nearest terrain within reach is checked with the match, and only a
    /// legal move places the tile on the board, ends dragging and raises the played event.
    /// Afterwards the tile takes its parent's layer and any hover highlight is cleared.
    /// </summary>
    void TileDragEnd(Dragable drag) {
        Tile tile = drag.GetComponent<Tile>();
        tile.setUiMode(Tile.UiMode.hand);
        enableHexEffects();
        FireOnTileFocus(null);

        Debug.Log("-----------TileDragEnd-------------");
        Ray ray = new Ray(drag.transform.position, drag.transform.forward);
        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, 10f)) {
            var target = hit.transform;
            Debug.DrawLine(ray.origin, hit.point);
            if(target.CompareTag("Slot")) {
                var slotComponent = target.GetComponent<Slot>();

                bool pDidFindLegalMove = false;
                // An empty hand slot takes the tile, which moves there and becomes its child.
                if(target.childCount == 0) {
                    pDidFindLegalMove = true;
                    tile.targetPos = target.position;
                    tile.setNewParent(target);
                    tile.MoveTo(0.5f);
                } else if(target.GetChild(0).transform != transform) {
                    MonoBehaviour.print("swap slot/tile");
                    tile.MoveTo(0.5f);
                    tile.ScaleTo(tile.originalScale, 0.5f);
                }
                if(!pDidFindLegalMove) {
                    MonoBehaviour.print("back to own slot");
                    tile.MoveTo(0.5f);
                    tile.ScaleTo(tile.originalScale, 0.5f);
                }
            } else if(target.CompareTag("Tile")) {
                MonoBehaviour.print("swap tile");
                tile.MoveTo(0.5f);
                tile.ScaleTo(tile.originalScale, 0.5f);
            } else if(target.CompareTag("Illegal") && mMatch.matchType == MatchController.MatchType.Tutorial) {
                print("<color=red>[DEBUG] target.CompareTag(Illegal) target.CompareTag(Illegal) target.CompareTag(Illegal) target.CompareTag(Illegal) </color>");
                var tSlot = target.GetComponent<TerrainSlot>();
                mTutHud.handleIllegalMessages(tile.unitName, tSlot.hexId);
                tile.MoveToParent(0.5f);
                tile.ScaleTo(tile.originalScale, 0.5f);
            } else if(target.CompareTag("None")) {
                print("<color=red>[DEBUG] NONE FOUND</color>");
                // mTutHud is set only in tutorial matches, yet this branch and the one below do
                // not check the match type.
                mTutHud.showHint(TutorialMessage.TryAgain);
                tile.MoveToParent(0.5f);
                tile.ScaleTo(tile.originalScale, 0.5f);
            } else {
                MonoBehaviour.print("not slot or tile");
                tile.MoveToParent(0.5f);
                tile.ScaleTo(tile.originalScale, 0.5f);
            }
        } else {
            //find closest terrain
            TerrainSlot slot = getClosestTerrain(drag.transform.position);
            if(slot != null) {
                var target = slot.transform;
                if(target.CompareTag("Illegal") && mMatch.matchType == MatchController.MatchType.Tutorial) {
                    print("<color=red>[DEBUG] target.CompareTag(Illegal) target.CompareTag(Illegal) target.CompareTag(Illegal) target.CompareTag(Illegal) </color>");
                    var tSlot = target.GetComponent<TerrainSlot>();
                    mTutHud.handleIllegalMessages(tile.unitName, tSlot.hexId);
                    tile.MoveToParent(0.5f);
                    tile.ScaleTo(tile.originalScale, 0.5f);
                } else if(target.CompareTag("None")) {
                    print("<color=red>[DEBUG] NONE FOUND</color>");
                    mTutHud.showHint(TutorialMessage.TryAgain);
                    tile.MoveToParent(0.5f);
                    tile.ScaleTo(tile.originalScale, 0.5f);
                } else {
                    MatchController match = Engine.Instance.matchController;
                    // Only this path can play a tile; in part three of the tutorial an illegal
                    // drop also shows a not-found message.
                    bool legal = match.validateMove(tile, slot.boardId);
                    if(legal) {
                        slot.hideTerrainObject(0.5f);
                        tile.targetPos = target.position;

                        tile.setNewParent(target);
                        tile.MoveTo(0.5f);
                        tile.Status = TileStatus.board;
                        tile.setUiMode(Tile.UiMode.board);
                        // The tile is turned into its board orientation over 0.5 s while it moves
                        // onto the terrain.
                        tile.RotateTo(new Vector3(270, 270, 180), 0.5f);
                        DeActivateTileDrag();
                        FireOnTilePlayed(tile, slot);
                    } else if(mMatch.matchType == MatchController.MatchType.Tutorial && mTutorial.currentPart == TutorialPart.Three) {
                        mTutHud.handleNotFoundMessages(tile.unitName);
                    }

                    if(!legal) {
                        MonoBehaviour.print("back to own slot");
                        tile.MoveTo(0.5f);
                        tile.ScaleTo(tile.originalScale, 0.5f);
                    }
                }
            } else {
                MonoBehaviour.print("no hit");
                //no hit
                tile.MoveTo(0.5f);
                tile.ScaleTo(tile.originalScale, 0.5f);
            }
        }

        // Layer follows the tile's current parent, so a played tile takes the terrain's layer and
        // a returned one its slot's.
        LayerHelper.SetLayer(tile.transform.gameObject, tile.transform.parent.gameObject.layer);

        if(prevSlot != null) {
            prevSlot.TileExit();
            prevSlot = null;
            prevIndicator = null;
            lastHoverId = -1;
        }
    }

    /// <summary>
    /// Filled only through setTerrainSlots; the drop and hover checks search it.
    /// </summary>
    List<TerrainSlot> TerrainSlots = new List<TerrainSlot>();

    public void setTerrainSlots(TerrainSlot[] terrains) {
        // Appends, so a second call adds its slots again; repeats do not change which slot is
        // nearest.
        TerrainSlots.AddRange(terrains);
    }

    /// <summary>
    /// Returns the nearest terrain slot in the x-y plane, since pos is a copy whose z is set to
    /// each terrain's z, or null when none lies within a squared distance of 1, which is also a
    /// distance of 1 unit.
    /// </summary>
    TerrainSlot getClosestTerrain(Vector3 pos) {
        TerrainSlot slot = null;
        float smallest = float.MaxValue;
        float maxDistToAccept = 1.0f;
        foreach(var terrain in TerrainSlots) {
            var terrainPos = terrain.transform.position;
            pos.z = terrainPos.z;
            float dist = Vector3.SqrMagnitude(terrainPos - pos);
            if(dist <= maxDistToAccept && dist < smallest) {
                slot = terrain;
                smallest = dist;
            }
        }

        return slot;
    }

    /// <summary>
    /// Called on every drag frame. When the tile moves over a different terrain, the old one is
    /// told the tile left and an empty terrain is lit if the move is legal; in the tutorial some
    /// slots return early, leaving the hover state unchanged so the check runs again next frame.
    /// Leaving all terrain clears the hover.
    /// </summary>
    void TileMoveHighlight(GameObject go) {
        BattleIndicator newIndicator = null;
        TerrainSlot slot = getClosestTerrain(go.transform.position);
        if(slot != null) {
            var target = slot.transform;
            MatchUnit unit = mMatch.GetUnit(go.GetComponent<Tile>().tileId);
            if(lastHoverId != target.GetInstanceID()) {
                TerrainSlot current = slot;
                if(slot.transform.childCount == 0) {
                    if(mMatch.matchType == MatchController.MatchType.Tutorial) {
                        switch(mTutorial.currentPart) {
                            case TutorialPart.One:
                                if(slot == mMatchScene.mTutorialSlots[1] || (slot == mMatchScene.mTutorialSlots[6] && mTutHud.allowTileColoring > 0)) {
                                    return;
                                }
                                break;
                            case TutorialPart.Two:
                                if(mTutorial.currentPhase == TutorialPhase.PlayerOne) {
                                    if(slot == mMatchScene.mTutorialSlots[0] || slot == mMatchScene.mTutorialSlots[3]) {
                                        if(mTutHud.allowTileColoring > 1) {
                                            return;
                                        }
                                    }
                                }
                                if(mTutorial.currentPhase == TutorialPhase.PlayerTwo) {
                                    if(slot == mMatchScene.mTutorialSlots[5]) {
                                        if(mTutHud.allowTileColoring > 1) {
                                            return;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    if(mMatch.IsMoveLegal(unit, slot)) {
                        current.TileEnter();
                    }

                }
                if(prevSlot != null) {
                    prevSlot.TileExit();
                }
                // Set even when the terrain was occupied or not lit, so TileExit is sent to it
                // when the tile moves on.
                prevSlot = current;
                newIndicator = target.GetComponent<BattleIndicator>();
                if(newIndicator != null) {
                    prevIndicator = newIndicator;
                }
            }
            lastHoverId = target.GetInstanceID();
        } else {
            if(prevSlot != null) {
                prevSlot.TileExit();
            }
            prevSlot = null;
            lastHoverId = -1;
            if(prevIndicator != null) {
                prevIndicator = null;
            }
        }
    }

    /// <summary>
    /// Hides each remaining-tile marker whose index is at or past the deck count; with 2 deck tiles
    /// and 4 markers, markers 2 and 3 are hidden. Markers are never shown again here.
    /// </summary>
    private void updateRemainningTiles() {
        if(mMatch) {
            mTilesRemainning = mMatch.gameData.deckTiles.Count;
            for(int i = 0; i < tilesRemainning.Length; i++) {
                if(i > mTilesRemainning - 1) {
                    tilesRemainning[i].SetActive(false);
                }
            }
        }
    }
    public void disableHexEffects() {
        for(int i = 0; i < mHexEffect.Count; i++) {
            mHexEffect[i].disablePlayerHexEffects();
        }
    }

    /// <summary>
    /// Only tiles still in the hand get their hex effects back; played tiles stay without them.
    /// </summary>
    public void enableHexEffects() {
        for(int i = 0; i < mHexEffect.Count; i++) {
            if(mHexEffect[i].transform.GetComponent<Tile>().Status == TileStatus.hand) {
                mHexEffect[i].enablePlayerHexEffects();
            }
        }
    }

    /// <summary>
    /// The four Fire methods raise their event only when it has subscribers.
    /// </summary>
    public void FireOnTileDragStarted(string tileId) {
        if(onTileDragStarted != null) {
            onTileDragStarted(tileId);
        }
    }

    public void FireOnTileDragEnded(string tileId) {
        if(onTileDragEnded != null) {
            onTileDragEnded(tileId);
        }
    }

    public void FireOnTileFocus(string tileId) {
        if(onTileFocus != null) {
            onTileFocus(tileId);
        }
    }

    public void FireOnTilePlayed(Tile tile, TerrainSlot slot) { 
        if(onTilePlayed != null) {
            onTilePlayed(tile, slot);
        }
    }

    public enum Mode { point, swipe }

    /// <summary>
    /// Gesture states: undefined until the first move decides, selected after a long press,
    /// swipefocus or focus for horizontal moves by mode, and drag while a tile follows the pointer.
    /// </summary>
    private enum dragState { undefined, selected, swipefocus, focus, drag }

}
