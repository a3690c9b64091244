/*
 * Runs the match scene: it builds the hex board from the match controller's starting board, deals
 * both hands, reveals the terrain, and then replays the controller's queued board units as
 * animations. Board updates from the match controller start a single DoAnimations coroutine, which
 * passes each unit to a handler chosen by its status string. Handlers report back through
 * OnAnimationReady, and the shared animCount and mWaitingForAnimation fields decide when the next
 * unit may start. Turn changes move the camera, switch tile dragging and start or stop move hints,
 * and the end of the match opens the game-end dialog. Start builds the board and hooks up the hand
 * and camera events before LazyInitializeScene wires the board and autoplay events; OnDestroy
 * removes the board, autoplay, drag, focus and camera subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MatchSceneController : MonoBehaviour
{

    /// <summary>
    /// Hashed once when the class loads, so cameraShake triggers the animator by id instead of
    /// hashing the name on every landing.
    /// </summary>
    private static readonly int triggerShakeSmall = Animator.StringToHash("SmallShake");

    /// <summary>
    /// Seconds a defender takes to turn toward the attacker in DoCombatAnimation.
    /// </summary>
    private float turnSpeed = 0.583f;
    /// <summary>
    /// spineDelay is the wait before a defender's win or defend effect in DoTileWin and DoTileDef,
    /// and colorDelay is the further wait before its owner colour is reapplied; with these defaults
    /// a conquered tile changes colour 0.75 + 0.4 = 1.15 s after its combat starts.
    /// </summary>
    public float spineDelay = 0.75f;
    public float colorDelay = 0.4f;
    /// <summary>
    /// Seconds DoCombatAnimation keeps mWaitingForAnimation set, which holds the animation queue;
    /// starScoreDelay is how far into the same combat the HUD star update comes.
    /// </summary>
    public float combatAnimationRuntime = 2f;
    public float starScoreDelay = 2f;
    public float spawnEffectDelay = 0.2f;

    /// <summary>
    /// Hand tile that currently carries the tutorial highlight; stopHighligth turns it off and
    /// clears the field.
    /// </summary>
    public Tile tutorialHighlightTile;
    /// <summary>
    /// Set while a move, combat or bonus animation runs; DoAnimations does not take the next unit
    /// while it is set.
    /// </summary>
    private bool mWaitingForAnimation;

    /// <summary>
    /// True when the player is the active player in the original game data; set in
    /// LazyInitializeScene.
    /// </summary>
    public bool firstTurn;
    public bool isFirstTurnDone;
    private float startDelay;
    /// <summary>
    /// Guards OnGameEnd so the end dialog is built and shown once, even though activateTurnChange
    /// and DoAnimations can both call it.
    /// </summary>
    private bool mGameEndAnimStarted;
    /// <summary>
    /// mShowHighLight enables the delayed AI move hint and mShowHighLightTutorial the fixed
    /// tutorial tile highlight; startHighligth checks each flag on its own.
    /// </summary>
    private bool mShowHighLight;
    private bool mShowHighLightTutorial;

    public FadeLigth[] ligths;
    /// <summary>
    /// Indexed by the value GetBoardSlotIndex returns; createBoard stores that same index as each
    /// slot's hexId.
    /// </summary>
    public TerrainSlot[] mBoardSlots;
    public TerrainSlot[] mTutorialSlots;
    /// <summary>
    /// The slots in the order in which revealTerrain plays their sounds.
    /// </summary>
    public TerrainSlot[] mAnimationOrderedBoardSlots;

    private GameObject lookPoint;
    public GameObject[] battleScreenSlots;
    public Animator earthBender;

    public GameObject slotPrefab;
    public GameObject tilePrefab;

    public PlayerHandHandler mHandHandler;
    public OpponentHandHandler opponentHandler;

    public CameraSlider cameraSlider;
    public GameObject fullScreenVignette;

    public GameObject tutorialFlightCanvas;

    private HudController mHudController;
    private TutorialHudController mTutorialHudController;
    private CameraController mCamera;

    private ConnectionManager connection;
    private MatchController mMatchController;
    /// <summary>
    /// Maps a BoardUnit status string to its handler; filled in Start and read by DoAnimations,
    /// which skips statuses that have no entry.
    /// </summary>
    private Dictionary<string, System.Action<BoardUnit>> mAnimations;
    private UnitTargetting mUnitTargetHandler;
    private TerrainHandler terrainHandler;
    /// <summary>
    /// Tiles put on the board by createBoard and by opponent moves; updateNeighbourInfo walks this
    /// list.
    /// </summary>
    private List<Tile> boardTiles;
    /// <summary>
    /// First four children of tutorialFlightCanvas, assigned in Start and switched by
    /// initTutorialFlightCanvas.
    /// </summary>
    internal GameObject FlyingIndicator1;
    internal GameObject FlyingIndicator2;
    internal GameObject FlyingIndicator3;
    internal GameObject FlyingIndicator4;

    /// <summary>
    /// Handles to running coroutines so they can be stopped; highlightCo and mAnimationsCoroutine
    /// also serve as "running" flags that keep a second copy from starting.
    /// </summary>
    private Coroutine mCameraMovement;
    private Coroutine mDelayedDrag;
    private Coroutine highlightCo;
    private Coroutine mAnimationsCoroutine;
    /// <summary>
    /// Handlers dispatched by DoAnimations minus ready reports received through OnAnimationReady; a
    /// turnChange unit waits until this is zero or below.
    /// </summary>
    private int animCount;
    private int offlineOpponentTilesRemainning = 2;

    private Vector3 mEffectOffset = new Vector3(0, 0, -0.5f);
    private Vector3 mEffectRotationOffset = new Vector3(0, 90, 0);

    public Vector3 revealPosOffset = new Vector3(0, 3.33f, -2.5f);

    /// <summary>
    /// Scale of a tile resting on a slot; createTile uses it, and the move routines grow tiles past
    /// it and shrink them back to it on landing.
    /// </summary>
    private float TILESCALE = 1.4f;

    /// <summary>
    /// One curve per world axis, x, y and z in that order; each maps the move's progress t to a
    /// blend between the start position and the slot position.
    /// </summary>
    public AnimationCurve[] revealToBoard = new AnimationCurve[3];

    void Awake()
    {
        // Found by name once; DoCombatAnimation turns the attacker toward it after setting its
        // targets.
        lookPoint = GameObject.Find("LookAt");
    }

    void Start()
    {
        Debug.Log("------------MatchSceneController-------Start-----" + this.name);
        // Keys must match the status strings the match controller puts on BoardUnits; an unmatched
        // status is only logged by DoAnimations.
        mAnimations = new Dictionary<string, System.Action<BoardUnit>>();
        mAnimations.Add("ownToBoard", ownToBoardAnimation);
        mAnimations.Add("opponentToBoard", opponentToBoardAnimation);
        mAnimations.Add("sureWin", sureWinAnimation);
        mAnimations.Add("sureDef", sureDefAnimation);
        mAnimations.Add("combat", combatAnimation);
        mAnimations.Add("powerIncrease", PowerIncreaseAnimation);
        mAnimations.Add("powerDecrease", PowerDecreaseAnimation);
        mAnimations.Add("deckToHand", deckToHand);
        mAnimations.Add("turnChange", TurnChange);

        boardTiles = new List<Tile>();

        // mHudController is dereferenced straight away, so the scene must contain a HudController.
        mCamera = FindObjectOfType<CameraController>();
        mHudController = FindObjectOfType<HudController>();
        mHudController.cameraController = mCamera;
        mTutorialHudController = FindObjectOfType<TutorialHudController>();
        mUnitTargetHandler = GetComponent<UnitTargetting>();
        // GetChild throws when the index is out of range, so tutorialFlightCanvas needs at least
        // four children.
        FlyingIndicator1 = tutorialFlightCanvas.transform.GetChild(0).gameObject;
        FlyingIndicator2 = tutorialFlightCanvas.transform.GetChild(1).gameObject;
        FlyingIndicator3 = tutorialFlightCanvas.transform.GetChild(2).gameObject;
        FlyingIndicator4 = tutorialFlightCanvas.transform.GetChild(3).gameObject;

        mGameEndAnimStarted = false;

        // Initialize the hand handler.
        mHandHandler.setTerrainSlots(mBoardSlots);

        // Only do matchscene initilization when coming from splashscreen
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
            AudioManager.Instance.StopMusic();
            mMatchController = Engine.Instance.matchController;
            terrainHandler = FindObjectOfType<TerrainHandler>();

            // The tile-played and camera pose handlers are hooked up here; the board and autoplay
            // events wait until LazyInitializeScene.
            mHandHandler.onTilePlayed += tilePlayed;
            connection = Engine.Instance.connection;

            if (mCamera != null)
            {
                mCamera.onPoseChanged += CameraPoseChanged;
            }

            // Init the properties of the game
            if (mMatchController.hasGamedata)
            {
                // The board is built before InitializeScene, so the tiles of a continued match
                // already sit in their slots when the reveal starts.
                createBoard();

                mHudController.setOpponentName(mMatchController.getOpponentName());
                mHudController.setOpponentAvatar(mMatchController.getOpponentAvatar());
                // Continued and tutorial matches initialise at once; any other match shows the
                // versus dialog first and initialises when that dialog closes through closeAction.
                if (mMatchController.isContinuedMatch)
                {
                    InitializeScene();
                }
                else if (mMatchController.matchType == MatchController.MatchType.Tutorial)
                {
                    // Create the board
                    InitializeScene();
                }
                else
                {
                    DialogVsSreenDetails newDetails = new DialogVsSreenDetails();
                    newDetails.opponentName = mMatchController.getOpponentName();
                    newDetails.playerName = mMatchController.getPlayerName();
                    newDetails.playerAvatar = mMatchController.getPlayerAvatar();
                    newDetails.opponentAvatar = mMatchController.getOpponentAvatar();
                    newDetails.closeAction = InitializeScene;
                    DialogSystem.instance.createDialog(newDetails);
                }
            }
            // Runs even when hasGamedata is false, so the HUD choice depends on the match type
            // alone: the tutorial hides the normal HUD and shows the flight indicators for its
            // current part, and other matches deactivate the tutorial HUD object.
            if (mMatchController.matchType == MatchController.MatchType.Tutorial)
            {
                mHudController.GetComponent<Canvas>().enabled = false;
                mHudController.enabled = false;

                initTutorialFlightCanvas(mMatchController.mTutorialMatchController.currentPart);
            }
            else
            {
                mTutorialHudController.GetComponent<Canvas>().enabled = false;
                mTutorialHudController.enabled = false;
                mTutorialHudController.gameObject.SetActive(false);
            }

        }

    }

    /// <summary>
    /// Change the tag of the slots. Changing to "Untagged" will make it impossible for the
    /// player to put a tile on the slot.
    /// </summary>
    /// <param name="tags">Key: The slot ID of the slot we want to change</param>
    public void removeUnneededSlots(Dictionary<int, string> tags)
    {
        // Slots with an empty boardId are untagged whatever the dictionary holds; other slots take
        // the tag whose key equals their hexId and keep their current tag if no key matches.
        // Example: tags {3: "Slot"} retags only the slot with hexId 3.
        for (int i = 0; i < mBoardSlots.Length; i++)
        {
            if (mBoardSlots[i].boardId == string.Empty)
            {
                mBoardSlots[i].gameObject.tag = "Untagged";
            }
            else
            {
                foreach (KeyValuePair<int, string> t in tags)
                {
                    if (mBoardSlots[i].hexId == t.Key)
                    {
                        mBoardSlots[i].gameObject.tag = t.Value;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Just changes the tag of a slot once after player has dragged a tile ontop of it.
    /// Purpose of this is to avoid player placing second tile on top of the first
    /// unnecessarily.
    /// </summary>
    /// <param name="slot">Slot ID</param>
    /// <param name="tag">Name of new tag</param>
    public void setTagToSlot(int slot, string tag)
    {
        // Every slot with a matching hexId is retagged; if none matches, no slot changes.
        for (int i = 0; i < mBoardSlots.Length; i++)
        {
            if (mBoardSlots[i].hexId == slot)
            {
                mBoardSlots[i].tag = tag;
            }
        }
    }

    public Tile createTile()
    {
        // The tile starts at the origin at board scale with a fixed orientation, and callers
        // reparent it. Its status is undefined, dragging and player hex effects are off, and the
        // method returns null if the prefab has no Tile component.
        GameObject tileObject = Instantiate<GameObject>(tilePrefab);
        tileObject.transform.position = Vector3.zero;
        tileObject.transform.localScale = Vector3.one * TILESCALE;
        tileObject.transform.localEulerAngles = new Vector3(270, 90, 0);

        Tile tile = tileObject.GetComponent<Tile>();
        if (tile != null)
        {
            tile.Status = TileStatus.undefined;
            tile.drag.dragEnabled = false;
        }

        hexEffectHandler effectHandler = tileObject.GetComponent<hexEffectHandler>();
        if (effectHandler != null)
        {
            effectHandler.disablePlayerHexEffects();
        }
        return tile;
    }

    /// <summary>
    /// Both branches re-run handleHighlight; it stops highlights under autoplay and otherwise
    /// restarts them on the player's turn.
    /// </summary>
    private void AutoplayUpdated(bool enabled)
    {
        Debug.Log("<color=teal>AutoplayUpdated->" + enabled + " currentHud's info: " + mHudController.autoplayEnabled + "</color>");

        if (enabled)
        {
            mHudController.EnableAutoplay();
            handleHighlight(true);
        }
        else
        {
            mHudController.DisableAutoplay();
            handleHighlight(mMatchController.isPlayerTurn);
        }
        // SetDragAndCamera tests autoplay before the turn, so with autoplay on the camera goes to
        // the opponent view and dragging stays off on either turn.
        SetDragAndCamera(mMatchController.isPlayerTurn);
    }

    /// <summary>
    /// Creates the board before the game starts. If player is going to continue an ongoing
    /// match all the tiles that have already been played, should be shown. The play area slots
    /// however that have something written as their BoardsId, should always have spawn effect
    /// when the game starts.
    /// </summary>
    private void createBoard()
    {
        //set starting board
        foreach (KeyValuePair<string, BoardHex> pair in mMatchController.origboard)
        {
            // Each entry's coordinates map to a board slot index; the slot takes the entry key as
            // its boardId and the index as its hexId.
            BoardHex origBoardHex = pair.Value;
            int slotIndex = mMatchController.GetBoardSlotIndex(origBoardHex.x,
                origBoardHex.y, origBoardHex.z);

            // Setup the battle slot.
            TerrainSlot t = mBoardSlots[slotIndex].GetComponent<TerrainSlot>();
            t.type = SlotType.Board;
            t.boardId = pair.Key;
            t.SetTerrainSpecial(origBoardHex.special);
            t.hexId = slotIndex;
            // Slot names count from 1: index 4 becomes BattleSlot5.
            t.gameObject.name = string.Format("BattleSlot{0}", t.hexId + 1);
            // Runs once per board entry, after that slot's special terrain is set.
            terrainHandler.resetTerrain();

            // Only entries that already hold a tile, as in a continued match, get a unit, and the
            // slot's terrain object is hidden for it.
            if (!string.IsNullOrEmpty(origBoardHex.tile))
            {
                string tileId = origBoardHex.tile;
                Tile unit = createTile();
                boardTiles.Add(unit);
                t.hideTerrainObject(0);
                if (unit != null)
                {
                    GameObject newUnit = unit.gameObject;
                    // worldPositionStays false keeps the zeroed local position and the local
                    // scale, so the tile sits at the slot's origin.
                    newUnit.transform.SetParent(t.transform, false);
                    mMatchController.tiles[tileId].tileId = tileId;

                    unit.Status = TileStatus.board;
                    unit.setTile(mMatchController.tiles[tileId], true);
                    // Removing Dragable keeps board tiles out of the drag system.
                    Destroy(unit.GetComponent<Dragable>());
                    StartCoroutine(unit.Hide2DImage(0.5f));
                    unit.setOwner(unit.ownerId == mMatchController.myPlayerNumber);
                    unit.setUiMode(Tile.UiMode.board);
                    // The third comma-separated field of boardId is parsed as the row; int.Parse
                    // throws if boardId has fewer than three fields or that field is not an
                    // integer.
                    randomRotate(t.hexId, int.Parse(t.boardId.Split(',')[2]), unit);
                }
            }
        }
    }

    #region EVENTS
    /// <summary>
    /// Wrapper that lets the versus dialog's closeAction start the coroutine.
    /// </summary>
    void InitializeScene()
    {
        StartCoroutine(LazyInitializeScene());
    }

    IEnumerator LazyInitializeScene()
    {
        firstTurn = mMatchController.originalGameData.myPlayerNumber ==
                    mMatchController.originalGameData.activePlayer;

        // Hints show in every tutorial, and in other matches only while the player's ranking
        // counts fewer than 3 games, that is 0, 1 or 2.
        if (mMatchController.matchType == MatchController.MatchType.Tutorial)
        {
            mShowHighLight = true;
        }
        else
        {
            //If player has played less than 3 matches (or something), show the highlights
            //during the match.
            if (Engine.Instance.playerController.player.ranking.games < 3)
            {
                mShowHighLight = true;
            }
            else
            {
                mShowHighLight = false;
            }
        }

        AudioManager.Instance.PlayMusic(MusicFile.match);

        // The reveal runs alongside the rest of this routine, which does not wait for it.
        StartCoroutine(revealTerrain());

        mHandHandler.onTileDragStarted += ShowDragInfo;
        mHandHandler.onTileDragEnded += HideDragInfo;
        mHandHandler.onTileFocus += SetFocus;
        // The player's hand is dealt, one frame passes, neighbour info is refreshed and dragging
        // is turned off; the opponent's hand follows 0.9 s later.
        mHandHandler.DealHand();
        yield return null;
        forceUpdateEvent(0);
        SetDragAndCamera(false);   //Always disable dragging in the beginning of new match
        yield return new WaitForSeconds(0.9f);
        opponentHandler.DealHand();

        // A zero delay sets the opening star display from the current scores.
        StartCoroutine(delayedSetStarScore(0f));

        // Board and autoplay events are wired only here, after both hands are dealt;
        // activateAnimations then replays any units already queued.
        mMatchController.onBoardUpdate += OnBoardUpdate;
        mMatchController.onAutoPlayUpdated += AutoplayUpdated;

        activateAnimations();

        // Brings the HUD toggle in line with an autoplay state the match already had.
        if (mMatchController.isAutoplay)
        {
            mHudController.ToggleAutoPlay(mMatchController.isAutoplay);
        }
    }
    /// <summary>
    /// Plays animation for slot spawn.
    /// </summary>
    /// <returns></returns>
    public IEnumerator revealTerrain()
    {
        Debug.Log("INIT Match scene revealTerrain");
        //keep track of sound, to rotate pan, and to select next sound.
        float pan = 1;
        // pan alternates between +1 and -1 for each slot and idx wraps over the clip list: with 3
        // clips and 5 slots the clips play 0, 1, 2, 0, 1 at pans 1, -1, 1, -1, 1, 0.07 s apart.
        int idx = 0;

        var clips = AudioManager.Instance.turnClips;
        foreach (var terrain in mAnimationOrderedBoardSlots)
        {
            var source = terrain.gameObject.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = AudioManager.Instance.sfxGroup;
            source.panStereo = pan;
            pan *= -1;

            AudioManager.Instance.PlaySoundFromSource(source, clips[idx++], 1f, 0f);
            if (idx >= clips.Length) idx = 0;

            yield return new WaitForSeconds(0.07f);
        }
        // Waits 2 s after the last sound starts before removing the temporary AudioSources added
        // above.
        yield return new WaitForSeconds(2f);

        //cleanup
        foreach (var terrain in mAnimationOrderedBoardSlots)
        {
            var source = terrain.GetComponent<AudioSource>();

            if (source != null)
                Destroy(source);

        }

    }

    void OnDestroy()
    {
        // Each unsubscription is guarded, so teardown also works when Start skipped the
        // splash-screen branch and mMatchController was never set.
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayMusic(MusicFile.main);
        }
        if (mMatchController != null)
        {
            mMatchController.onBoardUpdate -= OnBoardUpdate;
            mMatchController.onAutoPlayUpdated -= AutoplayUpdated;
        }
        if (mHandHandler != null)
        {
            mHandHandler.onTileDragStarted -= ShowDragInfo;
            mHandHandler.onTileDragEnded -= HideDragInfo;
            mHandHandler.onTileFocus -= SetFocus;
        }
        if (mCamera != null)
        {
            mCamera.onPoseChanged -= CameraPoseChanged;
        }
    }

    private void CameraPoseChanged()
    {
        // The hand area width follows the camera pose: with currentT at 0.5 it lies halfway
        // between the small and the large width.
        mHandHandler.playerTileAreaWidth = Mathf.Lerp(
                PlayerHandHandler.smallTileAreaWidth,
                PlayerHandHandler.largeTileAreaWidth,
                mCamera.currentT
            );

        mHandHandler.SetFocusPosForAnimator();
        // Ugly code requires every slot to relocate their battle indicators.
        foreach (TerrainSlot slot in mBoardSlots)
        {
            BattleIndicator bi = slot.GetComponent<BattleIndicator>();
            if (bi != null)
                bi.Reposition();
        }
    }

    /// <summary>
    /// Change the currently displaying screen and enabling the use of the board according
    /// to whether it's the player's turn or not.
    /// </summary>
    /// <param name="isPlayerTurn">true when the player's turn, otherwise false</param>
    private void SetDragAndCamera(bool isPlayerTurn)
    {
        //Stop phase transition if it was already happening.
        if (mCameraMovement != null)
        {
            // Stopping any running camera move and drag delay first keeps an older transition from
            // finishing after this one.
            StopCoroutine(mCameraMovement);
            mCameraMovement = null;
        }
        if (mDelayedDrag != null)
        {
            StopCoroutine(mDelayedDrag);
        }

        if (mMatchController.isAutoplay)
        {
            // Autoplay is checked before the turn, so it shows the opponent view with dragging off
            // on either turn.
            mCameraMovement = StartCoroutine(mCamera.ViewToOpponent());
            mHandHandler.DeActivateTileDrag();
        }
        else if (isPlayerTurn && !mMatchController.isGameEnded)
        {
            // ViewToPlayer starts now and again from DelayedEnableDrag, which enables dragging
            // after 0.5 s.
            mCameraMovement = StartCoroutine(mCamera.ViewToPlayer());
            mDelayedDrag = StartCoroutine(DelayedEnableDrag(0.5f));
        }
        else
        {
            // Opponent's turn, or the game has ended.
            mCameraMovement = StartCoroutine(mCamera.ViewToOpponent());
            mHandHandler.DeActivateTileDrag();
        }
    }

    public GameObject getBattleScreen(int id)
    {
        // id indexes battleScreenSlots directly; an out-of-range id throws.
        return battleScreenSlots[id];
    }

    /// <summary>
    /// Methods for starting and stopping the highlights.
    /// </summary>
    private void startHighligth()
    {
        // highlightCo doubles as a running flag, so repeated calls do not stack hint loops; the
        // tutorial highlight runs whenever its own flag is on, even under autoplay.
        if (highlightCo == null && mShowHighLight && !mMatchController.isAutoplay)
        {
            Debug.Log("<color=red> -----------------------highlight: START</color>");
            highlightCo = StartCoroutine(highligthSequence());
        }
        if (mShowHighLightTutorial)
        {
            highligthSequenceTutorial();
        }
    }

    public void stopHighligth()
    {
        // Clearing highlightCo lets startHighligth begin a fresh hint with a new AI move. The
        // tutorial tile is released only while tutorial highlights are enabled.
        if (highlightCo != null)
        {
            Debug.Log("<color=red> -----------------------highlight: STOP</color>");
            StopCoroutine(highlightCo);
            highlightCo = null;
        }
        if (mShowHighLightTutorial && tutorialHighlightTile != null)
        {
            tutorialHighlightTile.disableTutorialHightlight();
            tutorialHighlightTile = null;
        }
    }

    public void setTutorialHighlights(bool enable)
    {
        mShowHighLightTutorial = enable;
    }

    private void handleHighlight(bool playersTurn)
    {
        //Stop the highlights when autoplay is on
        if (mMatchController.isGameEnded || mMatchController.isAutoplay)
        {
            // Game end overrides the turn in the same way as autoplay: either one stops every
            // highlight.
            stopHighligth();
            return;
        }
        if (playersTurn)
        {
            startHighligth();
        }
        else
        {
            stopHighligth();
        }
    }

    private void highligthSequenceTutorial()
    {


        // Find the highlighted tile.
        Tile hlTile = mHandHandler.handTiles.Find(t => t.tileId == "1");

        // The tile whose id is "1" is highlighted only while the tutorial flag is still set.
        if (hlTile != null && mShowHighLightTutorial)
        {
            tutorialHighlightTile = hlTile;
            tutorialHighlightTile.enableTutorialHightlight();
        }
    }

    private IEnumerator highligthSequence()
    {
        // The hint appears 4 s after it is started; stopping the coroutine during this wait means
        // nothing is shown.
        yield return new WaitForSeconds(4);
        // The suggested move comes from the match controller's AI with the "master" argument; tile
        // and slot are matched by tileId and boardHexId, and the last slot with that boardId wins.
        AiMove move = mMatchController.createAiMove("master");

        if (move != null)
        {
            // Find the highlighted tile.
            Tile hlTile = mHandHandler.handTiles.Find(t => t.tileId == move.tileId);

            //Find the highlighted slot.
            TerrainSlot hlSlot = null;
            foreach (TerrainSlot s in mBoardSlots)
            {
                if (s.boardId == move.boardHexId)
                {
                    hlSlot = s;
                }
            }

            // Pulses tile and slot every 1.2 s until stopHighligth stops the coroutine; the loop
            // has no exit of its own.
            while (true)
            {
                hlTile.highligth(1f);
                hlSlot.highligth(1f);
                yield return new WaitForSeconds(1.2f);
            }
        }
        // Reached only when no move was found; clearing the handle lets a later startHighligth try
        // again.
        highlightCo = null;
    }

    private IEnumerator DelayedEnableDrag(float delay)
    {
        // Replaces mCameraMovement with a second ViewToPlayer, then turns dragging on.
        yield return new WaitForSeconds(delay);
        mCameraMovement = StartCoroutine(mCamera.ViewToPlayer());
        mHandHandler.ActivateTileDrag();
        yield return null;
    }

    private void TurnChange(BoardUnit unit)
    {
        // The code treats the unit's owner as the player whose turn begins.
        mHandHandler.destroyEmptySlots();
        activateTurnChange(unit.owner == mMatchController.myPlayerNumber);
    }

    private void activateTurnChange(bool isPlayerTurn)
    {
        Debug.Log("isPlayerTurn:" + isPlayerTurn);

        // The turn bar and the turn timer follow the turn until the game ends.
        if (!mMatchController.isGameEnded)
        {
            mHudController.handleTurnIndicator(isPlayerTurn);
        }

        // Game has ended make sure all animations are done.
        if (mMatchController.isGameEnded && mMatchController.animationCount <= 0)
        {
            // The game end fires here only when the controller has no queued animations left;
            // otherwise DoAnimations calls OnGameEnd after draining the queue.
            OnGameEnd(mMatchController.hasPlayerWon());
        }

        SetDragAndCamera(isPlayerTurn);
        handleHighlight(isPlayerTurn);
        // Reports the turnChange unit ready, balancing the animCount increment DoAnimations made
        // when it dispatched the unit.
        OnAnimationReady(null);
    }

    private int GetStarScore(int playerScore, int opponentScore)
    {
        // The side with the higher score earns stars: 3, 2 or 1 by the highest threshold reached,
        // negative when that side is the opponent, and 0 below one star; a tie counts for the
        // player. Example with thresholds 10, 20 and 30: player 25 and opponent 12 give 2, player
        // 12 and opponent 25 give -2, and 8 to 5 gives 0.
        if (opponentScore > playerScore)
        {
            if (opponentScore >= mMatchController.threeStarScore)
                return -3;
            else if (opponentScore >= mMatchController.twoStarScore)
                return -2;
            else if (opponentScore >= mMatchController.oneStarScore)
                return -1;
        }
        else
        {
            if (playerScore >= mMatchController.threeStarScore)
                return 3;
            else if (playerScore >= mMatchController.twoStarScore)
                return 2;
            else if (playerScore >= mMatchController.oneStarScore)
                return 1;
        }
        return 0;
    }

    void OnGameEnd(bool hasPlayerWon)
    {
        // Only the first call builds and shows the dialog; music is stopped on every call.
        if (!mGameEndAnimStarted)
        {
            mGameEndAnimStarted = true;
            DialogGameEndDetails details = new DialogGameEndDetails();
            if (mMatchController != null)
            {
                // Send notification to platform layer.
                string resultString = mMatchController.endRanking.lastResult;
                // Player deck strength minus the opponent's: 120 and 100 give 20.
                int powerDifference = mMatchController.getPlayerDeckStrength() -
                                      mMatchController.getOpponentDeckStrength();

                Engine.Instance.platformInterface.MatchResult(resultString, powerDifference);

                details.victory = hasPlayerWon;

                // Stars and rewards.
                details.starScore = GetStarScore(mMatchController.getPlayerScore(),
                                             mMatchController.getOpponentScore());

                if (mMatchController.endRewards != null)
                {
                    details.rewards = mMatchController.endRewards;
                }
                else
                {
                    print("<color=red>[WARNING] There is no endRewards</color>");
                }

                details.levelUp = mMatchController.levelUp;

                if (mMatchController.advRewards != null)
                {
                    details.advRewards = mMatchController.advRewards;
                }
                else
                {
                    print("<color=red>[WARNING] There is no advRewards</color>");
                }
            }
            else
            {
                print("<color=red>[DEBUG] mMatchController was null</color>");
            }

            // Historic score data
            Ranking endRanking = mMatchController.endRanking;
            if (endRanking != null)
            {
                details.eventScoreStart = (int)endRanking.previousScore;
                details.eventScoreEnd = (int)endRanking.score;
            }

            // Event data
            if (Engine.Instance.playerController.ongoingEvent != null)
            {
                details.eventInfo = Engine.Instance.playerController.ongoingEvent;
            }
            else
            {
                // With no ongoing event the dialog gets event info built from the connection's
                // current event config, with the last entry of eventLeagues as the maximum score
                // and 0 as the minimum.
                details.eventInfo = new OngoingLeagueEventInfo();
                details.eventInfo.name =
                    Engine.Instance.connection.config.currentEvent.texts.title;
                details.eventInfo.leagueLevel = details.levelUp ? 16 : 17;
                details.eventInfo.eventLeagueMaxScore =
                    Engine.Instance.connection.config.currentEvent.eventLeagues[
                        Engine.Instance.connection.config.currentEvent.eventLeagues.Length - 1];
                details.eventInfo.eventLeagueMinScore = 0;
            }

            // Where to return after dialog is closed.

            switch (mMatchController.matchType)
            {
                // Match types without a case, such as Tutorial, leave nextScene at its default.
                case MatchController.MatchType.PVP:
                    details.nextScene = "EventScene";
                    break;
                case MatchController.MatchType.Campaign:
                    details.nextScene = "MainMenu";
                    break;
                case MatchController.MatchType.local:
                    details.nextScene = "DeckEditor";
                    break;
                default:
                    break;
            }

            // The dialog is a HUD coroutine but runs on this component.
            StartCoroutine(mHudController.showGameEndDialog(details));
        }
        AudioManager.Instance.StopMusic();
    }
    #endregion

    #region Animations

    /// <summary>
    /// When the game starts or the match is continued, creates all the tiles on the board
    /// immediately to the slots.
    /// </summary>
    /// <param name="gameData"></param>
    void OnBoardUpdate(GameData gameData, bool isBoardInitialized)
    {
        if (mBoardSlots[16] == null) createBoard();

        // On the opponent's turn the focus is cleared, which resets the slot indicators.
        if (gameData.activePlayer != gameData.myPlayerNumber)
        {
            SetFocus(null);
        }
        // New units may have been queued; activateAnimations starts the drain only if it is not
        // already running.
        activateAnimations();
        mHudController.updateStates(mMatchController.isAutoplay);
    }

    private void activateAnimations()
    {
        if (mAnimationsCoroutine == null)
        {
            mAnimationsCoroutine = StartCoroutine(DoAnimations());
        }
    }

    /// <summary>
    /// Plays queued board units one at a time until the match controller returns null. Only one
    /// instance runs, because activateAnimations starts it only while mAnimationsCoroutine is null,
    /// and it clears that field on exit so a later board update can restart it. It yields before
    /// the first unit, so the field is set before a handler that is ready at once comes back to
    /// activateAnimations.
    /// </summary>
    private IEnumerator DoAnimations()
    {
        yield return null;
        BoardUnit nextUnit = mMatchController.nextAnimationBoardUnit();
        while (nextUnit != null)
        {
            // Blocks while a move, bonus or combat animation holds the flag.
            while (mWaitingForAnimation)
            {
                yield return null;
            }

            if (nextUnit.status == "turnChange")
            {
                while (mWaitingForAnimation)
                {
                    yield return null;
                }

                // A turn change also waits until every dispatched handler has reported ready, so
                // camera and drag switch only after the previous turn's animations end.
                while (animCount > 0)
                {
                    yield return null;
                }
            }

            // animCount rises before the handler runs because some handlers, such as sureWin and
            // sureDef, report ready before they return.
            if (mAnimations.ContainsKey(nextUnit.status))
            {
                ++animCount;
                mAnimations[nextUnit.status](nextUnit);
            }
            else
            {
                Debug.Log("nextUnit.status invalid: " + nextUnit.status);
            }
            // One frame passes between units even when nothing was waiting.
            yield return null;
            nextUnit = mMatchController.nextAnimationBoardUnit();
        }
        // Once the queue is empty and the match is over, the end dialog waits for the last flagged
        // animation.
        if (mMatchController.isGameEnded)
        {
            while (mWaitingForAnimation)
            {
                yield return null;
            }
            OnGameEnd(mMatchController.hasPlayerWon());
        }
        mAnimationsCoroutine = null;
    }

    private void OnAnimationReady(Tile tile)
    {
        // Tile subscriptions are one-shot: the handler removes itself before counting.
        if (tile != null)
        {
            tile.onAnimationReady -= OnAnimationReady;
        }
        --animCount;
        // The controller's animationCount, not animCount, decides the restart: units still queued
        // after the drain loop ended start a new one.
        if (mMatchController.animationCount > 0)
        {
            activateAnimations();
        }
    }

    #region Tile animations

    private void PowerIncreaseAnimation(BoardUnit unit)
    {
        Debug.Log("**********PowerIncreaseAnimation***************");
        // The unit's cube coordinates pick the slot, and the tile is that slot's child; with no
        // tile there, no sound plays and no bonus animation runs.
        int hexIndex = mMatchController.GetBoardSlotIndex(unit.boardHex.x,unit.boardHex.y, unit.boardHex.z);
        TerrainSlot slot = mBoardSlots[hexIndex];
        Tile tile = slot.GetComponentInChildren<Tile>();
        if (tile != null)
        {
            AudioManager.Instance.PlaySound(SfxSingle.card_plus, 1f, 0);
            StartCoroutine(BonusPlusAnimation(slot, tile));
        }
    }
    /// <summary>
    /// Animation for tiles that become weaker
    /// </summary>
    /// <param name="unit"></param>
    private void PowerDecreaseAnimation(BoardUnit unit)
    {
        Debug.Log("**********PowerDecreaseAnimation***************");
        // Same lookup as PowerIncreaseAnimation, with the minus sound and the minus routine.
        int hexIndex = mMatchController.GetBoardSlotIndex(unit.boardHex.x, unit.boardHex.y, unit.boardHex.z);
        TerrainSlot slot = mBoardSlots[hexIndex];
        Tile tile = slot.GetComponentInChildren<Tile>();
        if (tile != null)
        {
            AudioManager.Instance.PlaySound(SfxSingle.card_minus, 1f, 0);
            StartCoroutine(BonusMinusAnimation(slot, tile));
        }
    }

    private void deckToHand(BoardUnit unit)
    {
        StartCoroutine(deckToHandAnim(unit));
    }

    IEnumerator deckToHandAnim(BoardUnit unit)
    {
        Debug.Log("-----------------------------deckToHandAnim------------------------------");
        // Yielding the hand handler's routine waits for the draw to finish before the unit is
        // reported ready.
        yield return mHandHandler.moveDeckToHand(unit.tileId);
        OnAnimationReady(null);
    }

    public void DustEffect(int boardID)
    {
        StartCoroutine(DustEffectCR(boardID));
    }

    IEnumerator DustEffectCR(int boardID)
    {
        Tile tile = mBoardSlots[boardID].transform.GetComponentInChildren<Tile>();

        yield return null;
    }

    private void ownToBoardAnimation(BoardUnit unit)
    {
        // The hand tile is matched by the tile id the board hex now holds; removing its Dragable
        // ends dragging, and its ready event feeds OnAnimationReady.
        Tile tile = mHandHandler.handTiles.Find(x => x.tileId == unit.boardHex.tile);
        if (tile != null)
        {
            tile.onAnimationReady += OnAnimationReady;

            Destroy(tile.GetComponent<Dragable>());
        }

        // Under autoplay the tile still sits in the hand and is flown to its slot; otherwise no
        // move runs here, and the tile reports ready at once with the landing sound.
        if (mMatchController.isAutoplay)
        {
            if (tile != null)
            {
                StartCoroutine(MoveTileToBoard(tile, unit.boardHex, true));
                tile.ScaleTo(TILESCALE, 0.5f);
            }
        }
        else
        {
            tile.animationReady();
            AudioManager.Instance.PlaySound(SfxSingle.card_landing, 1f, 0);
        }

        forceUpdateEvent(0);
    }


    private void opponentToBoardAnimation(BoardUnit unit)
    {
        // The opponent hand handler supplies a tile for the played unit's data; adding it to
        // boardTiles lets neighbour updates include it.
        Tile tile = opponentHandler.getRandomTile(mMatchController.tiles[unit.boardHex.tile]);
        boardTiles.Add(tile);
        tile.ownerId = unit.owner;
        updateOpponentTileCount();

        // In the first enemy phase of a tutorial the tile appears almost at once; otherwise it
        // takes the full move with the vignette.
        if (mMatchController.matchType == MatchController.MatchType.Tutorial && FindObjectOfType<TutorialMatchController>().currentPhase == TutorialPhase.EnemyOne)
        {
            StartCoroutine(InstantSpawnUnitToBoard(tile, unit.boardHex, false));
        }
        else
        {
            StartCoroutine(MoveTileToBoard(tile, unit.boardHex, false));
        }
        tile.onAnimationReady += OnAnimationReady;

        // Neighbour info is refreshed 2.5 s later, independently of the move coroutine.
        StartCoroutine(delayedUpdateEvent(2.5f));
    }

    private IEnumerator delayedUpdateEvent(float delay)
    {
        yield return new WaitForSeconds(delay);
        forceUpdateEvent(0);
    }

    /// <summary>
    /// Delay the increase/decrease of the star score animation.
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator delayedSetStarScore(float delay)
    {
        // Scores are read before the wait, so the HUD shows the scores from the moment of the
        // call, not from after the delay.
        int playerScore = mMatchController.getPlayerScore();
        int opponentScore = mMatchController.getOpponentScore();
        yield return new WaitForSeconds(delay);
        StartCoroutine(
            mHudController.SetStarScore(
                GetStarScore(playerScore, opponentScore)
            )
        );
    }

    /// <summary>
    /// Starts a combat animation when one tile is played.
    /// </summary>
    /// <param name="unit"></param>
    private void combatAnimation(BoardUnit unit)
    {
        StartCoroutine(DoCombatAnimation(unit));
    }

    IEnumerator DoTileWin(float delay, Tile attacker, Tile def)
    {
        // After the delay, a defender with an effect handler plays the attacker's destroy effect
        // and its own death effect; after colorDelay its colour is reset from ownerId, which
        // DoCombatAnimation set from the defender unit's owner.
        yield return new WaitForSeconds(delay);
        if (def.unitEffectHandler)
        {
            attacker.executeDestroyEffects(def.unitEffectHandler);
            def.executeDeathEffect();
        }
        yield return new WaitForSeconds(colorDelay);
        def.setOwner(def.ownerId == mMatchController.myPlayerNumber);
    }

    IEnumerator DoTileDef(float delay, Tile def)
    {
        // Same timing as DoTileWin, with only the defend effect.
        yield return new WaitForSeconds(delay);
        if (def.unitEffectHandler)
        {
            def.executeDefendEffect();
        }
        yield return new WaitForSeconds(colorDelay);
        def.setOwner(def.ownerId == mMatchController.myPlayerNumber);
    }


    /// <summary>
    /// Animates only when the unit has defenders; a unit with a null defender list reports ready at
    /// once. The routine waits for any camera move to finish, then holds the queue with
    /// mWaitingForAnimation for combatAnimationRuntime seconds.
    /// </summary>
    IEnumerator DoCombatAnimation(BoardUnit unit)
    {
        if (unit.defenders != null)
        {
            // Combat starts only after the camera stops moving.
            while (mCamera.cameraAnimationRunning)
                yield return null;

            // After the player's own move, outside autoplay, the camera and dragging are reset for
            // the current turn.
            if (!mMatchController.isAutoplay && unit.owner == mMatchController.myPlayerNumber)
            {
                SetDragAndCamera(mMatchController.isPlayerTurn);
            }

            mWaitingForAnimation = true;
            List<Vector3> attackingEnemies = new List<Vector3>();
            List<Vector3> defendingEnemies = new List<Vector3>();
            BoardHex unitHex = unit.boardHex;
            TerrainSlot slot = mBoardSlots[mMatchController.GetBoardSlotIndex(unitHex.x, unitHex.y, unitHex.z)];
            Tile attacker = slot.GetComponentInChildren<Tile>();
            // The attacker's ownerId is taken from the unit, so later colour resets use it.
            attacker.ownerId = unit.owner;
            // The star display updates starScoreDelay seconds into the combat, with the scores
            // read at that call.
            StartCoroutine(delayedSetStarScore(starScoreDelay));

            foreach (BoardUnit def in unit.defenders)
            {
                BoardHex defHex = def.boardHex;
                TerrainSlot defSlot = mBoardSlots[mMatchController.GetBoardSlotIndex(defHex.x, defHex.y, defHex.z)];
                Tile defender = defSlot.GetComponentInChildren<Tile>();
                if (defender != null)
                {
                    defender.ownerId = def.owner;

                    // sureWin defenders count as conquered and sureDef defenders as held;
                    // defenders with other statuses only turn toward the attacker, and a slot
                    // without a tile is skipped.
                    if ("sureWin".Equals(def.status))
                    {
                        attackingEnemies.Add(defSlot.transform.position);
                        StartCoroutine(DoTileWin(spineDelay, attacker, defender));
                    }
                    else if ("sureDef".Equals(def.status))
                    {
                        defendingEnemies.Add(defSlot.transform.position);
                        StartCoroutine(DoTileDef(spineDelay, defender));
                    }
                    Vector3 rotation = new Vector3(0f, mMatchController.getRotationForHex(defHex, unitHex), 0f);
                    defender.lookAtAnimated(rotation, turnSpeed);
                }
            }

            // Targets are the conquered positions if there are any, otherwise the held ones; with
            // neither, the list is empty.
            List<Vector3> targets = attackingEnemies.Count > 0 ? attackingEnemies : defendingEnemies;
            mUnitTargetHandler.updateUnitTargetting(attacker.transform, targets);
            attacker.doAttackEffect(false);
            attacker.LookAt(lookPoint.transform.position);
            // Let the attacker look at all the defending enemies

            forceUpdateEvent(1);
            // The queue stays blocked for the full runtime even when the effects finish sooner.
            yield return new WaitForSeconds(combatAnimationRuntime);

            mWaitingForAnimation = false;
        }
        // Reached with or without defenders, so the combat unit is reported ready once.
        OnAnimationReady(null);
    }

    private void sureWinAnimation(BoardUnit unit)
    {
        // sureWin and sureDef units have no animation of their own, because their effects play
        // inside the combat that lists them, so they report ready at once.
        OnAnimationReady(null);
    }

    private void sureDefAnimation(BoardUnit unit)
    {
        OnAnimationReady(null);
    }

    IEnumerator BonusPlusAnimation(TerrainSlot slot, Tile tile)
    {
        mWaitingForAnimation = true;
        Debug.Log("--------BonusPlusAnimation--------");
        // The tile is refreshed from the controller's current unit data and recoloured within one
        // frame, then reported ready before the coroutine's only yield.
        tile.setTile(mMatchController.GetUnit(tile.tileId), true);
        tile.setOwner(tile.ownerId == mMatchController.myPlayerNumber);
        mWaitingForAnimation = false;
        OnAnimationReady(null);
        yield return null;
    }

    IEnumerator BonusMinusAnimation(TerrainSlot slot, Tile tile)
    {
        mWaitingForAnimation = true;
        Debug.Log("--------BonusMinusAnimation--------");
        tile.setTile(mMatchController.GetUnit(tile.tileId), true);
        tile.setOwner(tile.ownerId == mMatchController.myPlayerNumber);
        mWaitingForAnimation = false;
        OnAnimationReady(null);
        yield return null;
    }

    #endregion

    #region Background fades

    // Fadelightning when card is played
    void FadeLigthsDark()
    {
        // Both fade methods do nothing when ligths is unset.
        if (ligths != null)
        {
            for (int i = 0; i < ligths.Length; i++)
            {
                ligths[i].FadeMultiplicative(0.8f, 0.5f);
            }
        }
    }

    void FadeLigthsOrig()
    {
        if (ligths != null)
        {
            for (int i = 0; i < ligths.Length; i++)
            {
                ligths[i].Fade2Original(0.5f);
            }
        }
    }
    #endregion
    #endregion

    public List<Tile> getNeighboringEnemyUnits(Tile tile)
    {
        List<Tile> neighborlist = new List<Tile>();
        // A tile not parented under a slot, such as one still in the hand, gets an empty list.
        TerrainSlot parentSlot = tile.GetComponentInParent<TerrainSlot>();
        if (parentSlot != null)
        {
            int[] neighbors = mMatchController.hexNeighbours(parentSlot.hexId);
            for (int i = 0; i < neighbors.Length; i++)
            {
                // The neighbour table numbers the slots from 1.
                if (mBoardSlots[neighbors[i] - 1].transform.childCount != 0)
                {
                    Tile unit = mBoardSlots[neighbors[i] - 1].GetComponentInChildren<Tile>();
                    // Only occupied slots count, and a neighbour is an enemy when its ownerId
                    // differs. Example: neighbours 3 and 5 read mBoardSlots[2] and mBoardSlots[4].
                    if (tile.ownerId != unit.ownerId)
                    {
                        neighborlist.Add(unit);
                    }
                }
            }
        }
        return neighborlist;
    }

    private bool FindHexCoord(Dictionary<string, BoardHex> board, string tileId, out
        BoardHex coord)
    {
        // Linear scan that returns the first hex whose tile equals tileId; hexes with no tile are
        // skipped, and with no match coord stays null and the result is false.
        coord = null;

        foreach (BoardHex hex in board.Values)
        {
            if (hex.tile != null && hex.tile.Equals(tileId))
            {
                coord = hex;
                return true;
            }
        }

        return false;
    }

    IEnumerator setVignette(bool darken)
    {
        // The image's colour is captured once, so only its alpha changes.
        Image vignette = fullScreenVignette.transform.GetChild(0).GetComponent<Image>();
        Color color = vignette.color;
        float target = 0;

        if (darken)
        {
            target = 0.6f;
            float current = 0;
            // Alpha moves by 1/60 per frame, so going from 0 to the 0.6 target takes about 36
            // frames; the last step may overshoot, and the assignment after the loop sets the
            // exact target.
            while (vignette.color.a < target)
            {
                current = vignette.color.a + 0.016666668f;
                vignette.color = new Color(color.r, color.g, color.b, current);
                yield return new WaitForEndOfFrame();
            }
            vignette.color = new Color(color.r, color.g, color.b, target);
        }
        else
        {
            float current = 0;
            // Fading out runs from the current alpha down to 0 in the same steps, after which the
            // vignette object is deactivated.
            while (vignette.color.a > target)
            {
                current = vignette.color.a - 0.016666668f;
                vignette.color = new Color(color.r, color.g, color.b, current);
                yield return new WaitForEndOfFrame();
            }
            vignette.color = new Color(color.r, color.g, color.b, target);
        }

        if (!darken)
        {
            fullScreenVignette.SetActive(false);
        }
        yield return null;
    }

    /// <summary>
    /// Moves the tiles from player hand to it's correct slot on the board when
    /// their is a empty slot left.
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="coord"></param>
    /// <returns></returns>
    public IEnumerator MoveTileToBoard(Tile tile, BoardHex coord, bool player)
    {
        // Opponent tiles darken the screen, lose player effects and grow to 4; player tiles grow
        // to 1.5 and hide the secondary wedge under autoplay.
        float animSize = 1.5f;
        if (!player)
        {
            fullScreenVignette.SetActive(true);
            StartCoroutine(setVignette(true));
            tile.hexEffectHandler.disablePlayerEffectsCompletely();
            animSize = 4;
        }
        else if (player && mMatchController.isAutoplay)
        {
            tile.secondaryWedgeToggle(false);
        }

        //Find the hexCoordinates from the matchController and using those try to find the slot.
        int slotIndex = mMatchController.GetBoardSlotIndex(coord.x, coord.y, coord.z);
        // With no matching slot (-1) nothing moves and the waiting flag is never set.
        if (slotIndex != -1)
        {
            mWaitingForAnimation = true;
            // The tile is drawn 5 layers higher during the flight and lowered by 5 after landing.
            StartCoroutine(tile.ChangeLayerOrder(5, 0.0f));
            tile.setOwner(tile.ownerId == mMatchController.myPlayerNumber);

            tile.animReveal();
            tile.ScaleTo(animSize, 0.5f);
            tile.animDescend();

            tile.setUiMode(Tile.UiMode.board);
            //Dropping animation
            Debug.Log("-----------------------------MoveTileToBoard change slot------------------------------");
            // tileStart is read after reparenting, and the flight lerps world positions from there
            // to the slot.
            tile.setNewParent(mBoardSlots[slotIndex].transform, true);

            TerrainSlot parentSlot = tile.GetComponentInParent<TerrainSlot>();


            tile.startSpawn(tile.ownerId == mMatchController.myPlayerNumber);
            tile.disableGlowParticles();
            StartCoroutine(setVignette(false));

            Vector3 tileStart = tile.transform.position;
            Vector3 tileEnd = mBoardSlots[slotIndex].transform.position;
            float t = 0;
            float lerpTime = 0.5f;
            // keeps rotation but reverses direction - (Hotfix for broken rotation
            // animation "RotateAroundY")
            tile.RotateTo(new Vector3(270f, 270f, 180f), lerpTime);
            tile.ScaleTo(TILESCALE, lerpTime);

            //CHANGE TILE STATUS SO PLAYER CAN ONLY DRAG UNDEFINED TILES
            tile.Status = TileStatus.board;

            // custom animation path.
            while (t < 1f)
            {
                // t grows by deltaTime / 0.5 and is clamped: at 60 fps each frame adds about
                // 0.033, so the flight takes about 30 frames. LerpUnclamped lets a curve value
                // outside 0..1 carry an axis past the slot or behind the start.
                t += Time.deltaTime / lerpTime;
                t = Mathf.Clamp01(t);
                tile.transform.position = new Vector3(
                    Mathf.LerpUnclamped(tileStart.x, tileEnd.x, revealToBoard[0].Evaluate(t)),
                    Mathf.LerpUnclamped(tileStart.y, tileEnd.y, revealToBoard[1].Evaluate(t)),
                    Mathf.LerpUnclamped(tileStart.z, tileEnd.z, revealToBoard[2].Evaluate(t))
                );
                yield return null;
            }

            // The final position snaps exactly to the slot in case the curves do not end at 1.
            tile.transform.position = mBoardSlots[slotIndex].transform.position;
            parentSlot.hideTerrainObject();
            StartCoroutine(cameraShake());

            mWaitingForAnimation = false;
            Debug.Log("-----------------------------mWaitingForAnimation-false-----------------------------");

            // Rotation uses the third boardId field, as in createBoard.
            string[] coords = mBoardSlots[slotIndex].boardId.Split(',');
            StartCoroutine(randomUnitRotation(slotIndex, int.Parse(coords[2]), tile));
            StartCoroutine(tile.ChangeLayerOrder(-5, 0.0f));
            if (!player)
            {
                tile.disableGlowParticles();
                StartCoroutine(setVignette(false));
            }

            AudioManager.Instance.PlaySound(SfxSingle.card_landing, 1f, 0);
            Debug.Log("---------------------------MoveTileToBoard--OnAnimationReady-----------------------------");
            OnAnimationReady(null);
        }
        yield return null;
    }

    /// <summary>
    /// This is a spawn unit effect done in an instant. Used for tutorial match
    /// </summary>
    /// <param name="tile">Tile we use</param>
    /// <param name="coord">Coordinates for the tile</param>
    /// <param name="player">If tile's owner is player</param>
    public IEnumerator InstantSpawnUnitToBoard(Tile tile, BoardHex coord, bool player)
    {
        // Opponent tiles lose player effects; the scale target is 1.5 for either owner here.
        float animSize = 1.5f;
        if (!player)
        {
            tile.hexEffectHandler.disablePlayerEffectsCompletely();
        }
        else if (player && mMatchController.isAutoplay)
        {
            tile.secondaryWedgeToggle(false);
        }

        //Find the hexCoordinates from the matchController and using those
        //try to find the slot.
        int slotIndex = mMatchController.GetBoardSlotIndex(coord.x, coord.y, coord.z);
        if (slotIndex != -1)
        {
            mWaitingForAnimation = true;
            StartCoroutine(tile.ChangeLayerOrder(5, 0.0f));
            tile.setOwner(tile.ownerId == mMatchController.myPlayerNumber);

            tile.animReveal();
            tile.ScaleTo(animSize, 0.05f);
            // Outside autoplay the tile is first sent with MoveTo to revealPosOffset.
            if (!mMatchController.isAutoplay)
            {
                tile.MoveTo(revealPosOffset, 0.05f);
            }
            tile.animDescend();

            tile.setUiMode(Tile.UiMode.board);
            //Dropping animation
            Debug.Log("-----------------------------MoveTileToBoard change slot------------------------------");

            tile.setNewParent(mBoardSlots[slotIndex].transform, true);

            TerrainSlot parentSlot = tile.GetComponentInParent<TerrainSlot>();


            tile.disableGlowParticles();

            Vector3 tileStart = tile.transform.position;
            Vector3 tileEnd = mBoardSlots[slotIndex].transform.position;

            float t = 0;

            float lerpTime = 0.05f;
            // keeps rotation but reverses direction - (Hotfix for broken rotation
            // animation "RotateAroundY")
            tile.RotateTo(new Vector3(270f, 270f, 180f), lerpTime);
            tile.ScaleTo(TILESCALE, lerpTime);

            //CHANGE TILE STATUS SO PLAYER CAN ONLY DRAG UNDEFINED TILES
            tile.Status = TileStatus.board;

            // custom animation path.
            while (t < 1f)
            {
                // Same path as MoveTileToBoard but with a 0.05 s duration and no vignette, camera
                // shake or landing sound; at 60 fps t jumps by about 0.33, so the drop lasts about
                // 3 frames.
                t += Time.deltaTime / lerpTime;
                t = Mathf.Clamp01(t);
                tile.transform.position = new Vector3(
                    Mathf.LerpUnclamped(tileStart.x, tileEnd.x, revealToBoard[0].Evaluate(t)),
                    Mathf.LerpUnclamped(tileStart.y, tileEnd.y, revealToBoard[1].Evaluate(t)),
                    Mathf.LerpUnclamped(tileStart.z, tileEnd.z, revealToBoard[2].Evaluate(t))
                );
                yield return null;
            }

            tile.transform.position = mBoardSlots[slotIndex].transform.position;
            parentSlot.hideTerrainObject();

            mWaitingForAnimation = false;
            Debug.Log("-----------------------------mWaitingForAnimation-false-----------------------------");

            string[] coords = mBoardSlots[slotIndex].boardId.Split(',');
            StartCoroutine(randomUnitRotation(slotIndex, int.Parse(coords[2]), tile));
            StartCoroutine(tile.ChangeLayerOrder(-5, 0.0f));
            if (!player)
            {
                tile.disableGlowParticles();
            }

            Debug.Log("---------------------------MoveTileToBoard--OnAnimationReady-----------------------------");
            OnAnimationReady(null);
        }
        yield return null;
    }

    IEnumerator cameraShake(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        // Fires the small shake trigger on the earthBender animator after the optional delay;
        // MoveTileToBoard passes no delay.
        earthBender.SetTrigger(triggerShakeSmall);
        yield return null;
    }

    private void updateOpponentTileCount()
    {
        if (mHudController != null)
        {
            // Local matches show the local hand count; other types add hand and deck counts, so 3
            // in hand and 7 in the deck show 10.
            if (mMatchController.matchType == MatchController.MatchType.local)
            {
                mHudController.updateOpponentTilesLeft(
                    mMatchController.gameData.localOpponentHandCount
                );
            }
            else
            {
                mHudController.updateOpponentTilesLeft(
                    mMatchController.gameData.opponentHandCount
                    + mMatchController.gameData.opponentDeckTileCount
                );
            }
        }

    }


    public void randomRotate(int id, int row, Tile unit)
    {
        StartCoroutine(randomUnitRotation(id, row, unit));
    }


    private IEnumerator randomUnitRotation(int id, int row, Tile unit)
    {
        // X stays at 90; only Y varies.
        float unitX = 90;
        float unitY;
        //Rotations for the board tiles
        if (id == 10 || id == 15 || id == 12 || id == 16 || id == 14)
        {
            //Middle slots in a column
            unitY = Random.Range(340f, 360f);
        }
        else if (id >= 0 && id <= 4)
        {
            // Slots 0 to 4 get 0 to 20 degrees and the listed middle slots 340 to 360; any other
            // slot picks either range with even odds, since rand at 5 or above covers half of 0 to
            // 10.
            unitY = Random.Range(0f, 20f);
        }
        else
        {
            float rand = Random.Range(0f, 10f);
            if (rand >= 5)
            {
                unitY = Random.Range(340f, 360f);
            }
            else
            {
                unitY = Random.Range(0f, 20f);
            }
        }
        unit.setUnitRotation(unitX, unitY);
        yield return null;
    }

    private void updateNeighbourInfo()
    {
        // Board tiles and hand-list tiles already marked board both get fresh neighbour info from
        // the controller by tileId; a tile in both lists is updated twice.
        foreach (Tile t in boardTiles)
        {
            BattleInfo battleInfo = mMatchController.GetNeighboursInfoForUnit(t.tileId);
            t.setNeighbours(battleInfo);
        }

        foreach (Tile tile in mHandHandler.handTiles)
        {

            if (tile.Status == TileStatus.board)
            {
                BattleInfo battleInfo = mMatchController.GetNeighboursInfoForUnit(tile.tileId);
                tile.setNeighbours(battleInfo);
            }
        }
    }

    public void forceUpdateEvent(int mode)
    {
        // Refreshes neighbour info for every board tile; called at scene start and after moves and
        // combat.
        updateNeighbourInfo();
    }

    public void SetFocus(string tileId)
    {
        // With no focused tile the unit lookup is passed null, and the slot indicators are then
        // computed for that result.
        MatchUnit unit = mMatchController.GetUnit(tileId);

        // Tutorial matches walk mTutorialSlots instead of the board slots.
        TerrainSlot[] slots = mMatchController.matchType == MatchController.MatchType.Tutorial
            ? mTutorialSlots
            : mBoardSlots;

        foreach (TerrainSlot slot in slots)
        {

            BattleIndicator slotBattleIndicators = slot.GetComponent<BattleIndicator>();

            if (slotBattleIndicators != null)
            {
                if (!slot.isOccupied)
                {
                    // An empty slot is greyed only when a unit is focused and the move is illegal;
                    // with no focus every empty slot is enabled.
                    if (!CanPlayTileToSlot(unit, slot) && unit != null)
                    {
                        terrainHandler.setTerrainState(slot.special, TerrainState.Disabled);
                    }
                    else
                    {
                        terrainHandler.setTerrainState(slot.special, TerrainState.Enabled);
                    }
                    slotBattleIndicators.SetWinIndicators(mMatchController.GetBattleInfo(unit, slot.boardId));
                    slotBattleIndicators.SetTerrainBonus(mMatchController.GetTerrainBonus(unit, slot.boardId));
                }
                else
                {
                    // Occupied slots lose glow and bonus; their win indicators clear only when the
                    // focus is removed, so they keep their last values while a tile stays focused.
                    slotBattleIndicators.hilightGlow.Hide();

                    slotBattleIndicators.SetTerrainBonus(0);

                    if (string.IsNullOrEmpty(tileId))
                    {
                        slotBattleIndicators.SetWinIndicators(null);
                    }
                }
            }
            if (mMatchController.matchType == MatchController.MatchType.Tutorial)
            {
                // Tutorial colouring: in part one, slots 1 and 6 turn disabled while a tile is
                // focused and allowTileColoring is above 0; in part two, with it above 1, slots 0
                // and 3 in the first player phase or slot 5 in the second. Other slots with a
                // renderer return to normal, and part two changes nothing while allowTileColoring
                // is 1 or less.
                switch (mMatchController.mTutorialMatchController.currentPart)
                {
                    case TutorialPart.One:
                        if ((slot == mTutorialSlots[1] || slot == mTutorialSlots[6])
                            && mTutorialHudController.allowTileColoring > 0 && unit != null)
                        {
                            slot.mRenderer.material.color =
                                ClientConfig.disabled;
                        }
                        else if (slot.mRenderer != null)
                        {
                            slot.mRenderer.material.color =
                                ClientConfig.normal;
                        }
                        break;
                    case TutorialPart.Two:
                        if (mTutorialHudController.allowTileColoring > 1)
                        {
                            if (mMatchController.mTutorialMatchController.currentPhase ==
                                TutorialPhase.PlayerOne
                                && (slot == mTutorialSlots[0] || slot == mTutorialSlots[3])
                                && unit != null)
                            {
                                slot.mRenderer.material.color =
                                    ClientConfig.disabled;
                            }
                            else if (mMatchController.mTutorialMatchController.currentPhase ==
                                     TutorialPhase.PlayerTwo
                                     && slot == mTutorialSlots[5]
                                     && unit != null)
                            {
                                slot.mRenderer.material.color =
                                    ClientConfig.disabled;
                            }
                            else if (slot.mRenderer != null)
                            {
                                slot.mRenderer.material.color =
                                    ClientConfig.normal;
                            }
                        }
                        break;
                }
            }
        }

        // Dropping the focus restarts hints, and picking up a tile stops them.
        if (tileId == null)
        {
            startHighligth();
        }
        else
        {
            stopHighligth();
        }
    }

    private void tilePlayed(Tile tile, TerrainSlot slot)
    {
        // Runs when the hand handler reports a drop: the tile gets its board rotation from the
        // slot's hexId and third boardId field and starts its spawn effect, and in the tutorial
        // the flight arrows hide.
        mHudController.playerPlayedTile();
        string[] coords = slot.boardId.Split(',');
        randomRotate(slot.hexId, int.Parse(coords[2]), tile);
        //Plays spawn effect and sound for tile.
        tile.startSpawn(tile.ownerId == mMatchController.myPlayerNumber);
        if (mMatchController.matchType == MatchController.MatchType.Tutorial)
        {
            tutorialFlightCanvas.SetActive(false);
        }
    }

    public void ShowDragInfo(string tileId)
    {
        // Dragging shifts the camera slider to x 40, and HideDragInfo returns it to x 0; y and z
        // stay the same.
        cameraSlider.transform.localPosition = new Vector3(40, 0.75f, 6.5f);
    }

    public void HideDragInfo(string tileId)
    {
        cameraSlider.transform.localPosition = new Vector3(0, 0.75f, 6.5f);
    }

    private bool CanPlayTileToSlot(MatchUnit unit, TerrainSlot boardSlot)
    {
        // A missing unit or slot is never legal; SetFocus pairs this with its own null check on
        // the unit.
        if (unit == null || boardSlot == null)
        {
            return false;
        }
        return mMatchController.IsMoveLegal(unit, boardSlot);
    }

    private int GetTerrainBonus(MatchUnit unit, TerrainSlot boardSlot)
    {
        return mMatchController.GetTerrainBonus(unit, boardSlot.boardId);
    }

    public void initTutorialFlightCanvas(TutorialPart part)
    {
        // Part three shows indicators 1 and 2 and part four shows 1, 3 and 4, each activating the
        // canvas; other parts hide all four but leave the canvas's own active state unchanged.
        switch (part)
        {
            case TutorialPart.Three:
                FlyingIndicator1.SetActive(true);
                FlyingIndicator2.SetActive(true);
                FlyingIndicator3.SetActive(false);
                FlyingIndicator4.SetActive(false);
                tutorialFlightCanvas.SetActive(true);
                break;
            case TutorialPart.Four:
                FlyingIndicator1.SetActive(true);
                FlyingIndicator2.SetActive(false);
                FlyingIndicator3.SetActive(true);
                FlyingIndicator4.SetActive(true);
                tutorialFlightCanvas.SetActive(true);
                break;
            default:
                FlyingIndicator1.SetActive(false);
                FlyingIndicator2.SetActive(false);
                FlyingIndicator3.SetActive(false);
                FlyingIndicator4.SetActive(false);
                break;
        }
    }
}
