/*
 * Runs an offline, scripted match for five tutorial parts. It builds a local GameData with two
 * players, a seven-hex board and preset units, then sends copies of it through
 * ServerMessageGameData.createMessage the way a server reply would arrive. Control passes through
 * continueTutorial, which sends a TutorialPhase to the method for the current part. Those methods
 * place starting tiles, script enemy moves, and subscribe tilePlayed to the hand's onTilePlayed,
 * so each player move advances currentPhase by one. Player moves come in through playUnit and are
 * validated, applied with terrain bonuses and neighbour flipping, then broadcast again. Around
 * play it sends analytics events, shows idle hints, saves progress, shows a win dialog and, for
 * the last part, fetches server inventory for a reward dialog.
 */
using JsonFx.Json;
using SmartLocalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TutorialMatchController : MonoBehaviour
{
    /// <summary>
    /// The live match state. Every move, placement and setup step changes this object in place, and
    /// broadcasts send a CloneGameData copy rather than the object itself.
    /// </summary>
    private GameData demoGameData = new GameData();
    /// <summary>
    /// Used only by autoPlayUnit to choose a move from demoGameData.
    /// </summary>
    private matchAI AI = new matchAI();

    /// <summary>
    /// Player number that startTutorial makes active first. Players are numbered 1 and 2, not 0 and
    /// 1.
    /// </summary>
    private int startingPlayer = 1;
    private PlayerController mPlayerController;

    private ConnectionManager mConnection;
    private MatchSceneController mMatchSceneController;
    private TutorialHudController mTutorialHudController;
    private PlayerHandHandler mHandHandler;
    private PlatformInterface mPlatformInterface;

    /// <summary>
    /// Replaced with the inventory reply's collection in onInventory. showRewardDialogCR does not
    /// continue until this holds at least seven entries.
    /// </summary>
    public Dictionary<string, UnitTile> tempDeck = new Dictionary<string, UnitTile>();

    /// <summary>
    /// Cleared by stopTips when a part reaches its Dialog phase. dragHandler checks it, so no idle
    /// hint appears once the end of a part is scheduled.
    /// </summary>
    private bool showTips = true;

    public Tile highlightedTile;
    private DeckEditorController deck = Engine.Instance.deckEditorController;
    private PlayerController playerCont = Engine.Instance.playerController;

    /// <summary>
    /// A single dictionary shared across calls. getTags clears and refills it for the current part
    /// and returns this same instance.
    /// </summary>
    private Dictionary<int, string> tags = new Dictionary<int, string>();

    /// <summary>
    /// Passed unchanged to the hand handler's setHandTileLocation for every part except Two.
    /// </summary>
    private float[] hexPositions = new float[] { 0.05f, 0.895f, -0.795f, 5f };

    // Analytics
    private bool mAnalyticFirstTouchDone = false;
    /// <summary>
    /// Used only in part Two, where 0 means no tile has been played yet. It lets
    /// handleCaptureEvents tell the first play from the second.
    /// </summary>
    private int mAnalyticTilesCaptured = 0;
    /// <summary>
    /// Holds Time.timeSinceLevelLoad at the first part Two play, so the second event can report the
    /// interval between the two plays.
    /// </summary>
    private float mAnalyticTimeFromLastCapture = 0.0f;
    /// <summary>
    /// Sent as the value of every "no_capture" analytics event from handleIllegalEvent.
    /// </summary>
    private int mAnalyticCaptureFails = 0;

    /// <summary>
    /// Set by restartWindialog. While it is true, showWinDialog in part Five skips
    /// getPlayerInformation, so a restarted win dialog does not reconnect a second time.
    /// </summary>
    private bool mPlayerInfoFetched = false;
    /// <summary>
    /// Guards getPlayerInformation so onPlayerRegistered is not added twice to the static event
    /// when the method runs more than once.
    /// </summary>
    private bool mPlayerRegisteredSub = false;

    public bool waitDone;

    /// <summary>
    /// Chosen through setPart before the match is built. startTutorial, getReferences and every
    /// analytics and phase switch branch on it.
    /// </summary>
    public TutorialPart currentPart;
    /// <summary>
    /// Advanced by getNextPhase on each player move and set directly by each part method's setPhase
    /// call. LocalPlayUnit reads it to decide whether a move is validated.
    /// </summary>
    public TutorialPhase currentPhase;
    /// <summary>
    /// Maps each part to the hint dragHandler shows after four idle seconds. A part missing from
    /// this map gets no hint.
    /// </summary>
    private Dictionary<TutorialPart, TutorialMessage> timedTips = new Dictionary<TutorialPart, TutorialMessage>();
    /// <summary>
    /// Handle of the running dragHandler, or null. startTrackingDragging stops the previous one
    /// first, so at most one idle timer runs at a time.
    /// </summary>
    private Coroutine dragCoroutine;

    /// <summary>
    /// Starts true. It is cleared by onPlayerRegistered, or directly by restartWindialog, and
    /// showRewardDialogCR waits on it.
    /// </summary>
    private bool waitingForRegister = true;
    /// <summary>
    /// Starts true and is cleared only by onInventory, after the server's inventory reply arrives.
    /// </summary>
    public bool waitingForInventory = true;
    /// <summary>
    /// The win dialog created by showWinDialog. showRewardDialog closes it, so showWinDialog must
    /// have run first.
    /// </summary>
    private DialogBase dialog;
    /// <summary>
    /// Coroutine handle for showRewardDialogCR, kept so a repeated showRewardDialog call stops the
    /// earlier wait before starting a new one.
    /// </summary>
    private Coroutine reward;

    /// <summary>
    /// Wraps the live demoGameData (not a clone) in a ServerMessageGameData and serializes it to
    /// JSON with JsonFx.
    /// </summary>
    private string parseGameMessageString()
    {
        return JsonWriter.Serialize(new ServerMessageGameData() { game = demoGameData });
    }

    /// <summary>
    /// Registers the idle hint for each part. The mapping must exist before any dragHandler runs,
    /// and Awake runs before Start's reference search.
    /// </summary>
    private void Awake()
    {
        timedTips[TutorialPart.One] = TutorialMessage.Drag;            // Tile Playing
        timedTips[TutorialPart.Two] = TutorialMessage.timed_2;  // Turn Timer
        timedTips[TutorialPart.Three] = TutorialMessage.UseFlying; // Special moves
        timedTips[TutorialPart.Four] = TutorialMessage.timed_4; // Penalty && Claiming tiles
        timedTips[TutorialPart.Five] = TutorialMessage.timed_5;   // Penalty && Claiming tiles
    }

    private void Start()
    {
        // The reference search runs as a coroutine because the hand, scene and HUD controllers may
        // not exist yet on the first frame.
        StartCoroutine(getReferences());
    }

    /// <summary>
    /// Polls once per frame until all three scene controllers are found. It then marks unused board
    /// slots for the current part using getTags, hooks up focus tracking and the back button, and
    /// enters the PlayerOne phase. currentPart should already be set by then, because the slot
    /// tags, hand layout and analytics hooks all depend on it.
    /// </summary>
    IEnumerator getReferences()
    {
        // Loops until all three references are found.
        while (mHandHandler == null || mMatchSceneController == null || mTutorialHudController == null)
        {
            mHandHandler = FindObjectOfType<PlayerHandHandler>();
            mMatchSceneController = FindObjectOfType<MatchSceneController>();
            mTutorialHudController = FindObjectOfType<TutorialHudController>();

            yield return new WaitForEndOfFrame();
        }

        // Set tile positions to hand
        mMatchSceneController.removeUnneededSlots(getTags());
        // handleTracking starts or stops the idle-hint timer each time a hand tile gains or loses
        // focus.
        mHandHandler.onTileFocus += handleTracking;
        // Part Two keeps the hand handler's own tile layout. Every other part receives
        // hexPositions.
        if (currentPart != TutorialPart.Two)
        {
            mHandHandler.setHandTileLocation(hexPositions);
        }

        // Set Tracking
        Engine.Instance.platformInterface.backButtonPress += onBackButtonPress;
        // Cached here so the analytics helpers can reach the platform interface. They assume
        // getReferences has already run.
        mPlatformInterface = Engine.Instance.platformInterface;
        // Must come after the polling loop, because it only subscribes when mHandHandler is
        // non-null.
        startTimedEventsTracking();

        // Entering PlayerOne starts the idle timer and subscribes tilePlayed. This assumes the
        // part's Start phase already ran through createTutorial.
        continueTutorial(TutorialPhase.PlayerOne);
    }


    /// <summary>
    /// Stores the current part at the Start phase before quitting, so the next launch resumes at
    /// the beginning of this part rather than partway through it.
    /// </summary>
    private void onBackButtonPress()
    {
        // Sets tutorial one start so the player can play it again.
        OfflineDataController.saveTutorialProgress(currentPart, TutorialPhase.Start);
        Application.Quit();
    }


    /// <summary>
    /// For each of the five parts, subscribes the first-touch and capture analytics handlers to the
    /// hand. Each handler removes itself once its event is sent, so each reports only at the start
    /// of a part. A part value outside One–Five subscribes nothing.
    /// </summary>
    private void startTimedEventsTracking()
    {
        switch (currentPart)
        {
            case TutorialPart.One:
                if (mHandHandler != null)
                {
                    mHandHandler.onTileFocus += sendEventFirstTouch;
                    mHandHandler.onTilePlayed += handleCaptureEvents;
                }
                break;
            case TutorialPart.Two:
                if (mHandHandler != null)
                {
                    mHandHandler.onTileFocus += sendEventFirstTouch;
                    mHandHandler.onTilePlayed += handleCaptureEvents;
                }
                break;
            case TutorialPart.Three:
                if (mHandHandler != null)
                {
                    mHandHandler.onTileFocus += sendEventFirstTouch;
                    mHandHandler.onTilePlayed += handleCaptureEvents;
                }
                break;
            case TutorialPart.Four:
                if (mHandHandler != null)
                {
                    mHandHandler.onTileFocus += sendEventFirstTouch;
                    mHandHandler.onTilePlayed += handleCaptureEvents;
                }
                break;
            case TutorialPart.Five:
                if (mHandHandler != null)
                {
                    mHandHandler.onTileFocus += sendEventFirstTouch;
                    mHandHandler.onTilePlayed += handleCaptureEvents;
                }
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Public entry for reporting a rejected placement. The label carries the part number, so in
    /// part Three the event label is "3no_capture", with mAnalyticCaptureFails as the value.
    /// </summary>
    public void handleIllegalEvent()
    {
        switch (currentPart)
        {
            case TutorialPart.One:
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "1no_capture", mAnalyticCaptureFails);
                break;
            case TutorialPart.Two:
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "2no_capture", mAnalyticCaptureFails);
                break;
            case TutorialPart.Three:
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "3no_capture", mAnalyticCaptureFails);
                break;
            case TutorialPart.Four:
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "4no_capture", mAnalyticCaptureFails);
                break;
            case TutorialPart.Five:
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "5no_capture", mAnalyticCaptureFails);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Part One sends a timing event with seconds since level load. Other parts send the focused
    /// unit's name: in part Two, id "1" gives "2firstTouch_com_walk_inf2". An unknown id yields a
    /// null name, and the label then ends at the underscore. The handler removes itself at the end,
    /// so only the first focus is recorded.
    /// </summary>
    private void sendEventFirstTouch(string id)
    {
        switch (currentPart)
        {
            case TutorialPart.One:
                mPlatformInterface.TutorialTimingEvent("tutorial", "touch", "1firstUnit", Time.timeSinceLevelLoad);
                break;
            case TutorialPart.Two:
                id = getUnitIdAsName(id);
                mPlatformInterface.TutorialNormalEvent("tutorial", "touch", "2firstTouch_" + id, 0);
                break;
            case TutorialPart.Three:
                id = getUnitIdAsName(id);
                mPlatformInterface.TutorialNormalEvent("tutorial", "touch", "3firstTouch_" + id, 0);
                break;
            case TutorialPart.Four:
                id = getUnitIdAsName(id);
                mPlatformInterface.TutorialNormalEvent("tutorial", "touch", "4firstTouch_" + id, 0);
                break;
            case TutorialPart.Five:
                id = getUnitIdAsName(id);
                mPlatformInterface.TutorialNormalEvent("tutorial", "touch", "5firstTouch_" + id, 0);
                break;
            default:
                break;
        }

        mHandHandler.onTileFocus -= sendEventFirstTouch;
    }


    /// <summary>
    /// Runs on every tile played, so the "capture" labels mark plays rather than checked flips. In
    /// part Two, the first play records its time and unit name, and the second reports the gap:
    /// plays at 12.0 s and 20.5 s send 8.5. Every other part reports once and unsubscribes.
    /// </summary>
    private void handleCaptureEvents(Tile tile, TerrainSlot slot)
    {
        switch (currentPart)
        {
            case TutorialPart.One:
                mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "1capture", Time.timeSinceLevelLoad);
                mHandHandler.onTilePlayed -= handleCaptureEvents;
                break;
            case TutorialPart.Two:
                if (mAnalyticTilesCaptured == 0)
                {
                    mAnalyticTilesCaptured++;
                    mAnalyticTimeFromLastCapture = Time.timeSinceLevelLoad;
                    mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "2firstCapture", mAnalyticTimeFromLastCapture);
                    mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "2firstPlayed_" + tile.unitName, 0);
                }
                else
                {
                    mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "2secondCapture", Time.timeSinceLevelLoad - mAnalyticTimeFromLastCapture);
                    mHandHandler.onTilePlayed -= handleCaptureEvents;
                }
                break;
            case TutorialPart.Three:
                mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "3flyingCapture", Time.timeSinceLevelLoad);
                mHandHandler.onTilePlayed -= handleCaptureEvents;
                break;
            case TutorialPart.Four:
                mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "4Capture", Time.timeSinceLevelLoad);
                mHandHandler.onTilePlayed -= handleCaptureEvents;
                break;
            case TutorialPart.Five:
                mPlatformInterface.TutorialTimingEvent("tutorial", "capture", "5Capture", Time.timeSinceLevelLoad);
                mHandHandler.onTilePlayed -= handleCaptureEvents;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Releases the hand and back-button handlers and stops coroutines when the application exits.
    /// </summary>
    private void OnApplicationQuit()
    {
        mHandHandler.onTileFocus -= handleTracking;
        StopAllCoroutines();

        Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
    }

    /// <summary>
    /// Also removes the two server-message handlers. Those are static events, so a handler left
    /// attached would keep calling into this destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        mHandHandler.onTileFocus -= handleTracking;
        StopAllCoroutines();

        Engine.Instance.platformInterface.backButtonPress -= onBackButtonPress;
        ServerMessagePlayerRegistered.onMessage -= onPlayerRegistered;
        ServerMessageInventoryTiles.onMessage -= onInventory;
    }

    /// <summary>
    /// Rebuilds the shared tags map of slot index to slot tag for the current part. Part One, for
    /// example, yields {6:"Illegal", 8:"Illegal"}. Any other part value leaves the previous
    /// contents untouched. Because the same instance is returned each time, a caller holding the
    /// result sees it change on the next call.
    /// </summary>
    private Dictionary<int, string> getTags()
    {
        switch (currentPart)
        {
            case TutorialPart.One:
                tags.Clear();
                tags.Add(6, "Illegal");
                tags.Add(8, "Illegal");
                break;

            case TutorialPart.Two:
                tags.Clear();
                tags.Add(7, "Illegal");
                tags.Add(8, "None");
                tags.Add(11, "Illegal");
                tags.Add(12, "None");
                tags.Add(13, "None");
                break;

            case TutorialPart.Three:
                tags.Clear();
                tags.Add(2, "Illegal");
                tags.Add(8, "Illegal");
                tags.Add(11, "Illegal");
                tags.Add(12, "Illegal");
                break;

            case TutorialPart.Four:
                tags.Clear();
                tags.Add(7, "Illegal");
                tags.Add(11, "Illegal");
                tags.Add(12, "Illegal");
                tags.Add(13, "Illegal");
                break;

            case TutorialPart.Five:
                tags.Clear();
                tags.Add(2, "Illegal");
                tags.Add(8, "Illegal");
                tags.Add(11, "Illegal");
                tags.Add(12, "Illegal");
                tags.Add(13, "Illegal");
                break;
        }
        return tags;
    }

    #region Client synch data

    /// <summary>
    /// Copies unit fields one by one. The six direction powers are written into unitTo.power, which
    /// callers create first, so the copy gets its own power values rather than sharing the
    /// source's.
    /// </summary>
    private void copyUnit(UnitTile unitTo, UnitTile unitFrom)
    {
        unitTo.type = unitFrom.type;
        unitTo.exp = unitFrom.exp;
        unitTo.level = unitFrom.level;
        unitTo.maxStrength = unitFrom.maxStrength;
        unitTo.maxTotalPower = unitFrom.maxTotalPower;
        unitTo.name = unitFrom.name;
        unitTo.origin = unitFrom.origin;
        unitTo.power.n = unitFrom.power.n;
        unitTo.power.ne = unitFrom.power.ne;
        unitTo.power.nw = unitFrom.power.nw;
        unitTo.power.s = unitFrom.power.s;
        unitTo.power.se = unitFrom.power.se;
        unitTo.power.sw = unitFrom.power.sw;
        unitTo.rarity = unitFrom.rarity;
        unitTo.special = unitFrom.special;
        unitTo.strength = unitFrom.strength;
        unitTo.totalPower = unitFrom.totalPower;
        unitTo.tileId = unitFrom.tileId;
        unitTo.timeStamp = unitFrom.timeStamp;
        unitTo.age = unitFrom.age;
        unitTo.sacValue = unitFrom.sacValue;
    }

    /// <summary>
    /// Adds owner and status to the base copy. The unit's board location is not copied here.
    /// </summary>
    private void copyMatchUnit(MatchUnit unitTo, MatchUnit unitFrom)
    {
        copyUnit(unitTo, unitFrom);
        unitTo.owner = unitFrom.owner;
        unitTo.status = unitFrom.status;
    }

    /// <summary>
    /// Gives the clone a fresh power holder before copying, so changing the clone's powers leaves
    /// the source unit unchanged.
    /// </summary>
    private MatchUnit cloneMatchUnit(MatchUnit unit)
    {
        MatchUnit newCopy = new MatchUnit();
        newCopy.power = new UnitPowers();
        copyMatchUnit(newCopy, unit);
        return newCopy;
    }

    /// <summary>
    /// Builds a match unit from a template and replaces its tileId with the match id ("1", "2", …).
    /// That id is the same key under which setupUnits stores the unit in demoGameData.tiles.
    /// </summary>
    private MatchUnit createMatchUnitFromUnit(UnitTile unit, uint owner, string gameTileId, string status, BoardHex location)
    {
        MatchUnit newMatchUnit = new MatchUnit();
        newMatchUnit.power = new UnitPowers();
        copyUnit(newMatchUnit, unit);
        newMatchUnit.tileId = gameTileId;
        newMatchUnit.owner = owner;
        newMatchUnit.status = status;
        newMatchUnit.location = location;
        return newMatchUnit;
    }

    /// <summary>
    /// Builds a new GameData with new hexes, players and match units, so later changes to
    /// demoGameData do not alter a snapshot already sent. A hex's tile is a string id, so copying
    /// the value is enough. A null board, players or tiles stays null. Cloned units carry no
    /// location because copyMatchUnit does not copy it.
    /// </summary>
    private GameData CloneGameData(GameData data)
    {
        GameData newGd = new GameData();
        newGd.activePlayer = data.activePlayer;
        if (data.board != null)
        {
            newGd.board = new Dictionary<string, BoardHex>();
            foreach (KeyValuePair<string, BoardHex> kvp in data.board)
            {
                BoardHex curHex = new BoardHex();
                curHex.boardHexId = kvp.Value.boardHexId;
                curHex.special = kvp.Value.special;
                curHex.tile = kvp.Value.tile;
                curHex.x = kvp.Value.x;
                curHex.y = kvp.Value.y;
                curHex.z = kvp.Value.z;
                newGd.board.Add(kvp.Key, curHex);
            }
        }
        newGd.gameStatus = data.gameStatus;
        newGd.myPlayerNumber = data.myPlayerNumber;
        if (data.players != null)
        {
            newGd.players = new MatchPlayer[data.players.Length];
            for (int i = 0; i < data.players.Length; i++)
            {
                MatchPlayer p = new MatchPlayer();
                p.autoplay = data.players[i].autoplay;
                p.avatar = data.players[i].avatar;
                p.handSize = data.players[i].handSize;
                p.nick = data.players[i].nick;
                p.playerNumber = data.players[i].playerNumber;
                p.score = data.players[i].score;
                newGd.players[i] = p;
            }
        }
        if (data.tiles != null)
        {
            newGd.tiles = new Dictionary<string, MatchUnit>();
            foreach (KeyValuePair<string, MatchUnit> kvp in data.tiles)
            {
                MatchUnit curTile = cloneMatchUnit(kvp.Value);
                newGd.tiles.Add(kvp.Key, curTile);
            }
        }
        newGd.turnTimeLeft = data.turnTimeLeft;
        newGd.campaignGameId = data.campaignGameId;
        return newGd;
    }
    #endregion

    /// <summary>
    /// Creates a the tutorial start state
    /// </summary>
    public void createTutorial(TutorialPart part)
    {
        // The part must be set before startTutorial, because the board terrain and the unit set
        // depend on currentPart.
        setPart(part);

        StartCoroutine(startTutorial());
    }

    /// <summary>
    /// Builds the fixed two-player match, the board and the current part's units, then sends the
    /// first snapshot one frame later. players[n-1] holds player number n. checkMoveValidity,
    /// autoPlayUnit and lazyPlayUnit rely on this when turning a player number into an index.
    /// </summary>
    IEnumerator startTutorial()
    {
        //WE MUST HAVE 2 Player profiles, player1 and player2
        demoGameData.players = new MatchPlayer[2];
        // Both player slots must exist before the fields below are set and before any move check
        // indexes players.
        demoGameData.players[0] = new MatchPlayer();
        demoGameData.players[1] = new MatchPlayer();

        //PLAYER 1
        demoGameData.players[0].nick = "Rick";
        demoGameData.players[0].score = 6;
        demoGameData.players[0].avatar = "WubbaLubbaDubDub!";
        demoGameData.players[0].handSize = 4;
        demoGameData.players[0].playerNumber = 1;

        //PLAYER 2
        demoGameData.players[1].nick = "Morty";
        demoGameData.players[1].score = 6;
        demoGameData.players[1].avatar = "TheMortiestMorty";
        demoGameData.players[1].handSize = 4;
        demoGameData.players[1].playerNumber = 2;
        demoGameData.players[1].autoplay = "disabled";

        //The starting player
        startingPlayer = 1;

        // With startingPlayer 1 this is 1, so the next statement raises players[0].score from 6 to
        // 7. The Start phase's setTileToBoard(…, true) later toggles activePlayer to 2, so the
        // local player moves first.
        demoGameData.activePlayer = (uint)startingPlayer;

        // Under assumption that there will not be a draw
        demoGameData.players[demoGameData.activePlayer - 1].score++;

        // A fresh tiles map must exist before continueTutorial(Start) calls setupUnits, which
        // fills it by id.
        demoGameData.tiles = new Dictionary<string, MatchUnit>();

        // The board and terrain must exist before the Start phase, because setupUnits and
        // setTileToBoard look hexes up by id.
        demoGameData.board = setupGameboard(getPlainGameboard(), currentPart);

        continueTutorial(TutorialPhase.Start);

        //HOWEVER WE SEE IT THE GAME STARTS HERE
        demoGameData.myPlayerNumber = 2;
        // The Start phase has already run at this point, which works because setTileToBoard does
        // not check gameStatus. "playersFull" is one of the two states checkMoveValidity accepts,
        // and myPlayerNumber 2 makes lazyPlayUnit use players[1].
        demoGameData.gameStatus = "playersFull";

        // Waits one frame before broadcasting the first state copy.
        yield return null;
        ServerMessageGameData.createMessage(new ServerMessageGameData() { game = CloneGameData(demoGameData) });
    }

    /// <summary>
    /// Handler on the hand's onTilePlayed during player phases. It moves currentPhase to the next
    /// TutorialPhase value and runs it through continueTutorial. Each part's methods treat that
    /// next phase as the step that follows the player's move.
    /// </summary>
    private void tilePlayed(Tile tile, TerrainSlot slot)
    {
        TutorialPhase phase = getNextPhase();
        mMatchSceneController.stopHighligth();

        // If unit is the first unit, remove additional highlights
        if (tile.tileId == "1")
        {
            mMatchSceneController.setTutorialHighlights(false);
        }

        continueTutorial(phase);
    }

    /// <summary>
    /// Increments currentPhase in place and returns the new value. Each call is a step, so calling
    /// it twice skips a phase.
    /// </summary>
    public TutorialPhase getNextPhase()
    {
        return this.currentPhase += 1;
    }

    /// <summary>
    /// The first switch manages the idle-hint timer: Start and Dialog stop it, PlayerOne restarts
    /// it, and other phases leave it alone. The second switch passes the phase to the current
    /// part's method. Those methods call back into continueTutorial, for example from EnemyOne to
    /// Dialog, so a chain of phases runs synchronously within one call.
    /// </summary>
    public void continueTutorial(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
            case TutorialPhase.Dialog:
                stopTrackingDragging();
                break;
            case TutorialPhase.PlayerOne:
                startTrackingDragging();
                break;
            default:
                break;
        }

        switch (currentPart)
        {
            case TutorialPart.One:
                tutorialPartOne(phase);
                break;

            case TutorialPart.Two:
                tutorialPartTwo(phase);
                break;

            case TutorialPart.Three:
                tutorialPartThree(phase);
                break;

            case TutorialPart.Four:
                tutorialPartFour(phase);
                break;

            case TutorialPart.Five:
                tutorialPartFive(phase);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Part One is one player move followed by the win dialog. Start places the enemy unit and
    /// hands the turn to player 2. PlayerOne listens for the move. EnemyOne stops listening, so
    /// further plays do not advance the phase, then jumps to Dialog. Dialog ends hints, hides
    /// texts, schedules the win dialog after 4 s and reports completion. Phases not listed do
    /// nothing.
    /// </summary>
    private void tutorialPartOne(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
                setPhase(TutorialPhase.Start);
                setupUnits(TutorialPart.One);
                // Unit "2" was created with owner 1 at "0,0,0". This marks the centre hex as
                // occupied, and the last argument toggles activePlayer from 1 to 2.
                setTileToBoard(0, "2", GetBoardHex("0,0,0").boardHexId, true);
                break;
            case TutorialPhase.PlayerOne:
                setPhase(TutorialPhase.PlayerOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyOne:
                setPhase(TutorialPhase.EnemyOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                stopTrackingDragging();
                continueTutorial(TutorialPhase.Dialog);
                break;
            case TutorialPhase.Dialog:
                setPhase(TutorialPhase.Dialog);
                stopTips();
                StartCoroutine(mTutorialHudController.hideTexts());
                StartCoroutine(showWinDialog(4f));
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "1complete", 0);
                break;
        }
    }

    /// <summary>
    /// Part Two has two player moves with a scripted enemy move between them. After the first
    /// player move, the enemy's tile "4" is scheduled for "0,1,-1" and PlayerTwo starts at once,
    /// before that move lands. After the second player move, the part ends in Dialog.
    /// </summary>
    private void tutorialPartTwo(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
                setPhase(TutorialPhase.Start);
                setupUnits(TutorialPart.Two);
                setTileToBoard(0, "2", GetBoardHex("-1,0,1").boardHexId, true);
                break;
            case TutorialPhase.PlayerOne:
                setPhase(TutorialPhase.PlayerOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyOne:
                setPhase(TutorialPhase.EnemyOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                // The move is written out by hand; the AI is not consulted. Only the tile and hex
                // ids are used.
                AiMove aiMove1 = new AiMove();
                aiMove1.boardHexId = "0,1,-1";
                aiMove1.tileId = "4";
                aiMove1.moveValue = 0;
                // Player index 0 is player 1, the scripted opponent. The move is applied 3.5 s
                // later.
                StartCoroutine(delayedPlayUnit(0, aiMove1.tileId, aiMove1.boardHexId));
                // EnemyOne has already removed tilePlayed, so the subscription PlayerTwo adds is
                // the only one active.
                continueTutorial(TutorialPhase.PlayerTwo);
                break;
            case TutorialPhase.PlayerTwo:
                setPhase(TutorialPhase.PlayerTwo);
                // Opens slot 7 and blocks slot 13 for the second move. At the start of part Two,
                // getTags marked 7 as "Illegal" and 13 as "None".
                mMatchSceneController.setTagToSlot(7, "Slot");
                mMatchSceneController.setTagToSlot(13, "Illegal");
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyTwo:
                setPhase(TutorialPhase.EnemyTwo);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                continueTutorial(TutorialPhase.Dialog);
                break;
            case TutorialPhase.Dialog:
                setPhase(TutorialPhase.Dialog);
                stopTips();
                StartCoroutine(mTutorialHudController.hideTexts());
                StartCoroutine(showWinDialog(4f));
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "2complete", 0);
                break;
        }
    }

    /// <summary>
    /// Part Three places two enemy units on either side of the mountain centre, then takes one
    /// player move before the dialog. The flying unit in the hand is the one allowed onto the
    /// mountain hexes.
    /// </summary>
    private void tutorialPartThree(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
                setPhase(TutorialPhase.Start);
                setupUnits(TutorialPart.Three);
                // Only the second placement passes true. Two toggles would return the turn to
                // player 1, while one leaves player 2 active.
                setTileToBoard(0, "2", GetBoardHex("-1,0,1").boardHexId);
                setTileToBoard(0, "4", GetBoardHex("1,0,-1").boardHexId, true);
                break;
            case TutorialPhase.PlayerOne:
                setPhase(TutorialPhase.PlayerOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyOne:
                setPhase(TutorialPhase.EnemyOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                continueTutorial(TutorialPhase.Dialog);
                break;
            case TutorialPhase.Dialog:
                setPhase(TutorialPhase.Dialog);
                stopTips();
                StartCoroutine(mTutorialHudController.hideTexts());
                StartCoroutine(showWinDialog(4f));
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "3complete", 0);
                break;
        }
    }

    /// <summary>
    /// Part Four's board has a mountain at the centre and water at "-1,1,0". Units "2" and "4"
    /// already carry those hexes as their locations, and these calls mark the hexes as occupied.
    /// </summary>
    private void tutorialPartFour(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
                setPhase(TutorialPhase.Start);
                setupUnits(TutorialPart.Four);
                setTileToBoard(0, "2", GetBoardHex("-1,0,1").boardHexId);
                setTileToBoard(0, "4", GetBoardHex("0,1,-1").boardHexId, true);
                break;
            case TutorialPhase.PlayerOne:
                setPhase(TutorialPhase.PlayerOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyOne:
                setPhase(TutorialPhase.EnemyOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                continueTutorial(TutorialPhase.Dialog);
                break;
            case TutorialPhase.Dialog:
                setPhase(TutorialPhase.Dialog);
                stopTips();
                StartCoroutine(mTutorialHudController.hideTexts());
                StartCoroutine(showWinDialog(4f));
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "4complete", 0);
                break;
        }
    }

    /// <summary>
    /// Part Five's board has a swamp at the centre and desert at "-1,1,0". A single enemy unit is
    /// placed at "-1,0,1", and the turn goes to player 2.
    /// </summary>
    private void tutorialPartFive(TutorialPhase phase)
    {
        switch (phase)
        {
            case TutorialPhase.Start:
                setPhase(TutorialPhase.Start);
                setupUnits(TutorialPart.Five);
                setTileToBoard(0, "2", GetBoardHex("-1,0,1").boardHexId, true);
                break;
            case TutorialPhase.PlayerOne:
                setPhase(TutorialPhase.PlayerOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed += tilePlayed;
                }
                break;
            case TutorialPhase.EnemyOne:
                setPhase(TutorialPhase.EnemyOne);
                if (mHandHandler != null)
                {
                    mHandHandler.onTilePlayed -= tilePlayed;
                }
                continueTutorial(TutorialPhase.Dialog);
                break;
            case TutorialPhase.Dialog:
                setPhase(TutorialPhase.Dialog);
                stopTips();
                StartCoroutine(mTutorialHudController.hideTexts());
                StartCoroutine(showWinDialog(4f));
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "5complete", 0);
                break;
        }
    }

    /// <summary>
    /// Waits 3.5 s, then applies the scripted enemy move through enemyPlayUnit, which applies it
    /// whatever the validity check reports.
    /// </summary>
    IEnumerator delayedPlayUnit(int playerId, string tileId, string boardHexId)
    {
        yield return new WaitForSeconds(3.5f);
        enemyPlayUnit(playerId, tileId, boardHexId);
    }

    /// <summary>
    /// A null id restarts the four-second idle timer. Any other id stops it, so no hint appears
    /// while a tile is focused.
    /// </summary>
    private void handleTracking(string id)
    {
        if (id == null)
        {
            startTrackingDragging();
        }
        else
        {
            stopTrackingDragging();
        }
    }

    /// <summary>
    /// Stops any running timer before starting a new one, so repeated calls leave exactly one
    /// dragHandler active.
    /// </summary>
    public void startTrackingDragging()
    {
        stopTrackingDragging();
        dragCoroutine = StartCoroutine(dragHandler());
    }

    public void stopTrackingDragging()
    {
        if (dragCoroutine != null)
        {
            StopCoroutine(dragCoroutine);
            dragCoroutine = null;
        }
    }

    /// <summary>
    /// Nothing in this class sets showTips back to true, so hints stay off for the rest of this
    /// controller's life.
    /// </summary>
    public void stopTips()
    {
        showTips = false;
    }

    /// <summary>
    /// Shows the part's hint once, after four seconds. It does not repeat, so another hint needs
    /// another startTrackingDragging call.
    /// </summary>
    IEnumerator dragHandler()
    {
        yield return new WaitForSeconds(4f);
        if (mTutorialHudController != null && showTips && timedTips.ContainsKey(currentPart))
        {
            mTutorialHudController.showHint(timedTips[currentPart]);
        }
    }

    /// <summary>
    /// Marks player info as fetched and registration as done, so the reward wait is no longer held
    /// by registration. It detaches the registration handler and resets the dialog system.
    /// StopAllCoroutines also ends any idle timer and pending reward wait. The win dialog is then
    /// shown again after 0.1 s without reconnecting.
    /// </summary>
    public void restartWindialog()
    {
        mPlayerInfoFetched = true;
        waitingForRegister = false;
        ServerMessagePlayerRegistered.onMessage -= onPlayerRegistered;
        DialogSystem.instance.reset();
        StopAllCoroutines();
        StartCoroutine(showWinDialog(0.1f));
    }

    /// <summary>
    /// After the delay, saves the next part at the Start phase unless stored progress is already
    /// Done. This means replaying an earlier part after finishing does not roll progress back. For
    /// example, finishing part Three with stored part Three saves part Four, while stored Done
    /// saves nothing. Part Five saves Done unconditionally. The first time through part Five, it
    /// also starts the server fetch for the reward data.
    /// </summary>
    IEnumerator showWinDialog(float delay = 4f)
    {
        yield return new WaitForSeconds(delay);
        DialogTutorialDetails details = new DialogTutorialDetails();
        details.opacity = 0.8f;

        if (currentPart == TutorialPart.One)
        {
            if (OfflineDataController.loadTutorialData().part != TutorialPart.Done)
            {
                OfflineDataController.saveTutorialProgress(TutorialPart.Two, TutorialPhase.Start);
            }
            details.part = 1;
        }
        else if (currentPart == TutorialPart.Two)
        {
            if (OfflineDataController.loadTutorialData().part != TutorialPart.Done)
            {
                OfflineDataController.saveTutorialProgress(TutorialPart.Three, TutorialPhase.Start);
            }
            details.part = 2;
        }
        else if (currentPart == TutorialPart.Three)
        {
            if (OfflineDataController.loadTutorialData().part != TutorialPart.Done)
            {
                OfflineDataController.saveTutorialProgress(TutorialPart.Four, TutorialPhase.Start);
            }
            details.part = 3;
        }
        else if (currentPart == TutorialPart.Four)
        {
            if (OfflineDataController.loadTutorialData().part != TutorialPart.Done)
            {
                OfflineDataController.saveTutorialProgress(TutorialPart.Five, TutorialPhase.Start);
            }
            details.part = 4;
        }
        else if (currentPart == TutorialPart.Five)
        {
            OfflineDataController.saveTutorialProgress(TutorialPart.Done, TutorialPhase.Done);
            details.part = 5;
        }

        details.buttonYes = new DialogButtonDetails();
        details.buttonYes.buttonTitle = Localization.getLocalization("btn_continue");
        // The lambda reads currentPart when the button is pressed, not when the dialog is built,
        // then moves to the next part.
        details.buttonYes.action = () =>
        {
            if (currentPart == TutorialPart.One)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "1btnContinue", 0);
            }
            else if (currentPart == TutorialPart.Two)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "2btnContinue", 0);
            }
            else if (currentPart == TutorialPart.Three)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "3btnContinue", 0);
            }
            else if (currentPart == TutorialPart.Four)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "4btnContinue", 0);
            }
            else if (currentPart == TutorialPart.Five)
            {
                mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "5claimReward", 0);
            }

            nextTutorial();
        };

        dialog = DialogSystem.instance.createDialog(details);

        // Starting the fetch while the win dialog is open gives the server replies time to arrive
        // before showRewardDialogCR starts waiting.
        if (currentPart == TutorialPart.Five && !mPlayerInfoFetched)
        {
            getPlayerInformation();
        }
    }

    public void getPlayerInformation()
    {
        // Starts a reconnect through the engine connection. The registration reply then triggers
        // onPlayerRegistered, which requests the inventory. mConnection is set here, and
        // getDeckInfromation relies on it.
        Engine.Instance.setSplashScreenStarted();
        mConnection = Engine.Instance.connection;

        if (!mPlayerRegisteredSub)
        {
            ServerMessagePlayerRegistered.onMessage += onPlayerRegistered;
            mPlayerRegisteredSub = true;
        }

        // Set before restart, so a registration reply that arrives immediately clears it rather
        // than being overwritten afterwards.
        waitingForRegister = true;
        mConnection.restart();
    }

    /// <summary>
    /// Removes itself so a single registration reply triggers a single inventory request, then
    /// continues the chain.
    /// </summary>
    private void onPlayerRegistered(ServerMessagePlayerRegistered message)
    {
        ServerMessagePlayerRegistered.onMessage -= onPlayerRegistered;
        waitingForRegister = false;
        getDeckInfromation();
    }

    /// <summary>
    /// Subscribes before sending the request, so the reply cannot arrive before a handler is
    /// attached. mConnection must already be set by getPlayerInformation.
    /// </summary>
    public void getDeckInfromation()
    {
        ServerMessageInventoryTiles.onMessage += onInventory;
        mConnection.requestInventory();
    }

    /// <summary>
    /// Empties the previous dictionary, then takes the message's collection as the new deck. It
    /// unsubscribes, so later inventory messages are ignored, and marks the inventory as received.
    /// </summary>
    private void onInventory(ServerMessageInventoryTiles message)
    {
        tempDeck.Clear();
        tempDeck = message.collection;
        ServerMessageInventoryTiles.onMessage -= onInventory;
        waitingForInventory = false;
    }

    /// <summary>
    /// Restarts the reward wait and closes the win dialog. This requires dialog to have been
    /// created by showWinDialog.
    /// </summary>
    public void showRewardDialog()
    {
        if (reward != null)
        {
            StopCoroutine(reward);
            reward = null;
        }
        reward = StartCoroutine(showRewardDialogCR());
        dialog.close();
    }

    /// <summary>
    /// Polls every frame until registration and inventory are both done and the deck holds at least
    /// seven units; an inventory of six keeps waiting. It then builds the rewards dialog from the
    /// deck and the player's current qual and coins. Its button sends the reward-claim event and
    /// calls nextTutorial.
    /// </summary>
    public IEnumerator showRewardDialogCR()
    {
        // Waits until both server replies have arrived.
        while (waitingForInventory || waitingForRegister || tempDeck.Count < 7)
        {
            yield return null;
        }

        DialogTutorialRewardsDetails details = new DialogTutorialRewardsDetails();
        details.opacity = 0.8f;
        details.fadeTime = 1f;

        details.qual = (int)Engine.Instance.playerController.player.qual;
        details.coins = (int)Engine.Instance.playerController.player.soft.coins;
        details.units = tempDeck;

        details.buttonYes = new DialogButtonDetails();
        details.buttonYes.buttonTitle = Localization.getLocalization("btn_continue");
        details.buttonYes.action = () =>
        {
            mPlatformInterface.TutorialNormalEvent("tutorial", "playTile", "5claimReward", 0);
            nextTutorial();
        };

        DialogSystem.instance.createDialog(details);
    }

    /// <summary>
    /// Parts One to Four prepare a tutorial match on the engine and load the MatchMaking scene with
    /// the next part as the "tutorialPart" argument. Part Five leaves only when stored progress is
    /// Done, switching to a duel match and the EventScene with arguments cleared. Afterwards,
    /// continueTutorial(Start) runs for the current part on this controller. That stops the idle
    /// timer and reapplies the part's Start setup to demoGameData.
    /// </summary>
    public void nextTutorial()
    {
        if (currentPart == TutorialPart.One)
        {
            System.Collections.Hashtable nextArgs = new System.Collections.Hashtable();
            nextArgs.Add("tutorialPart", TutorialPart.Two);
            Engine.Instance.createTutorialMatch();
            Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", nextArgs);
        }

        else if (currentPart == TutorialPart.Two)
        {
            System.Collections.Hashtable nextArgs = new System.Collections.Hashtable();
            nextArgs.Add("tutorialPart", TutorialPart.Three);
            Engine.Instance.createTutorialMatch();
            Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", nextArgs);
        }

        else if (currentPart == TutorialPart.Three)
        {
            System.Collections.Hashtable nextArgs = new System.Collections.Hashtable();
            nextArgs.Add("tutorialPart", TutorialPart.Four);
            Engine.Instance.createTutorialMatch();
            Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", nextArgs);
        }

        else if (currentPart == TutorialPart.Four)
        {
            System.Collections.Hashtable nextArgs = new System.Collections.Hashtable();
            nextArgs.Add("tutorialPart", TutorialPart.Five);
            Engine.Instance.createTutorialMatch();
            Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", nextArgs);
        }

        else if (currentPart == TutorialPart.Five)
        {
            if (OfflineDataController.loadTutorialData().part == TutorialPart.Done)
            {
                Engine.Instance.createDuelMatch();
                Engine.Instance.sceneHelper.clearArguments();
                Engine.Instance.sceneHelper.LoadScene("EventScene");
            }
        }

        else { print("<color=yellow>[DEBUG] Let me tell you a secret... you should be playing the game now... ;)</color>"); }

        continueTutorial(TutorialPhase.Start);
    }

    /// <summary>
    /// A plain setter. It should run before startTutorial and getReferences read the part.
    /// </summary>
    public void setPart(TutorialPart part)
    {
        currentPart = part;
    }

    /// <summary>
    /// A plain assignment. getNextPhase is the method that steps the phase forward.
    /// </summary>
    public void setPhase(TutorialPhase phase)
    {
        currentPhase = phase;
    }

    /// <summary>
    /// Builds a centre hex and its six neighbours in cube coordinates, where x + y + z is 0 for
    /// every hex. Terrain is left empty for setupGameboard to add.
    /// </summary>
    private Dictionary<string, BoardHex> getPlainGameboard()
    {
        Dictionary<string, BoardHex> newGameBoard = new Dictionary<string, BoardHex>();
        BoardHex hex = null;
        hex = CreatePlainBoardHex(0, 0, 0);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(0, 1, -1);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(1, 0, -1);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(1, -1, 0);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(0, -1, 1);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(-1, 0, 1);
        newGameBoard[hex.boardHexId] = hex;
        hex = CreatePlainBoardHex(-1, 1, 0);
        newGameBoard[hex.boardHexId] = hex;

        return newGameBoard;
    }

    /// <summary>
    /// The id is "x,y,z" with ordinary integer formatting, for example (1,-1,0) becomes "1,-1,0".
    /// It must match the id literals used throughout this class, such as "-1,1,0".
    /// </summary>
    private BoardHex CreatePlainBoardHex(int x, int y, int z)
    {
        return new BoardHex()
        {
            boardHexId = x + "," + y + "," + z,
            x = x,
            y = y,
            z = z
        };
    }

    /// <summary>
    /// Sets terrain on the given dictionary and returns that same dictionary. Parts One and Two
    /// keep every hex plain. The keys used here must exist on the seven-hex board, or the indexer
    /// throws.
    /// </summary>
    private Dictionary<string, BoardHex> setupGameboard(Dictionary<string, BoardHex> board, TutorialPart part)
    {
        switch (part)
        {
            case TutorialPart.Three:
                board["0,0,0"].special = "mountain";
                board["0,-1,1"].special = "mountain";
                break;

            case TutorialPart.Four:
                board["0,0,0"].special = "mountain";
                board["-1,1,0"].special = "water";
                break;

            case TutorialPart.Five:
                board["0,0,0"].special = "swamp";
                board["-1,1,0"].special = "desert";
                break;

            default:
                break;
        }

        return board;
    }

    /// <summary>
    /// Result of a move check. isIllegalMove is set by any failing rule, and cause names the last
    /// rule that set it. A legal move keeps "notDefined".
    /// </summary>
    private struct validityReturn
    {
        public bool isIllegalMove;
        public string cause;
    }

    #region Move validation

    /// <summary>
    /// Checks a move for players[playerIndex] against the live state: game status, whose turn it
    /// is, hex occupancy, tile existence, tile ownership and terrain. The board and tile ids must
    /// be present, because Dictionary indexers throw on unknown keys. Example: with activePlayer 2,
    /// index 1 playing its own tile "1" onto an empty plain hex is legal.
    /// </summary>
    private validityReturn checkMoveValidity(int playerIndex, string gameTileId, string boardHexId)
    {
        bool isIllegalMove = false;
        string cause = "notDefined";
        int currIndex = playerIndex;
        int otherIndex = 0;
        if (currIndex == 0) otherIndex = 1;
        BoardHex targetHex;
        GameData gData = demoGameData;
        if (gData.gameStatus != "playersFull" && gData.gameStatus != "gameStarted")
        {
            isIllegalMove = true;
            cause = "illegalGameState";
        }
        else
        {
            // players[currIndex].playerNumber is 1 for index 0 and 2 for index 1, so this compares
            // numbers, not indexes.
            if (gData.activePlayer != gData.players[currIndex].playerNumber)
            {
                isIllegalMove = true;
                cause = "notPlayersTurn";
            }

            targetHex = gData.board[boardHexId];
            if (targetHex == null || targetHex.tile != null)
            {
                isIllegalMove = true;
                cause = "hexAlreadyOccupied";
            }
            if (gData.tiles[gameTileId] == null)
            {
                isIllegalMove = true;
                cause = "illegalTileId";
            }
            // The ownership and terrain rules run only if every earlier rule passed, so they never
            // overwrite an earlier cause.
            if (!isIllegalMove && gData.tiles[gameTileId].owner != gData.players[currIndex].playerNumber)
            {
                isIllegalMove = true;
                cause = "attemptToPlayOpponentsTile";
            }
            // Mountains admit only units whose special is "flying". Water admits "flying" or
            // "swimming", and the water rule is reached only when the mountain rule did not fire.
            if (!isIllegalMove && targetHex.special == "mountain" && gData.tiles[gameTileId].special != "flying")
            {
                isIllegalMove = true;
                cause = "attemptToPlayToMountain";
            }
            else if (!isIllegalMove & targetHex.special == "water" && gData.tiles[gameTileId].special != "flying" && gData.tiles[gameTileId].special != "swimming")
            {
                isIllegalMove = true;
                cause = "attemptToPlayToWater";
            }
        }
        validityReturn vr = new validityReturn();
        vr.isIllegalMove = isIllegalMove;
        vr.cause = cause;
        return vr;
    }

    /// <summary>
    /// Adds 1 to each of the six sides and recomputes the total. Sides 2,2,5,2,1,2 (total 14)
    /// become 3,3,6,3,2,3 (total 20).
    /// </summary>
    private void addBonusToTile(MatchUnit tile)
    {
        tile.power.ne = tile.power.ne + 1;
        tile.power.s = tile.power.s + 1;
        tile.power.se = tile.power.se + 1;
        tile.power.sw = tile.power.sw + 1;
        tile.power.nw = tile.power.nw + 1;
        tile.power.n = tile.power.n + 1;
        tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
    }

    /// <summary>
    /// Subtracts 1 from each side but keeps each at least 1. The cast to int first lets the result
    /// go below zero before Max clamps it, instead of wrapping as unsigned. Sides 1,2,1,3,1,3
    /// (total 11) become 1,1,1,2,1,2 (total 8).
    /// </summary>
    private void decreaseMinusFromTile(MatchUnit tile)
    {
        tile.power.ne = (uint)Mathf.Max(1, (int)tile.power.ne - 1);
        tile.power.s = (uint)Mathf.Max(1, (int)tile.power.s - 1);
        tile.power.se = (uint)Mathf.Max(1, (int)tile.power.se - 1);
        tile.power.sw = (uint)Mathf.Max(1, (int)tile.power.sw - 1);
        tile.power.nw = (uint)Mathf.Max(1, (int)tile.power.nw - 1);
        tile.power.n = (uint)Mathf.Max(1, (int)tile.power.n - 1);
        tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
    }

    /// <summary>
    /// Changes the placed unit's own powers in place before neighbours are compared. Hill, forest
    /// and plains act on unit type; desert, swamp and ruins act on unit special; fort boosts every
    /// unit. For example, on a swamp a swimming unit gains 1, a unit with no special loses 1, and a
    /// flying unit is unchanged. Mountain, water and plain hexes apply nothing.
    /// </summary>
    private void handleSpecialBonuses(BoardHex targetHex, MatchUnit tile)
    {
        //Special bonuses

        if (targetHex.special == "hill")
        {
            if (tile.type == "ranged")
            {
                addBonusToTile(tile);
            }
            else if (tile.type == "cavalry")
            {
                decreaseMinusFromTile(tile);
            }

        }
        else if (targetHex.special == "forest")
        {
            if (tile.type == "infantry")
            {
                addBonusToTile(tile);
            }
            else if (tile.type == "ranged")
            {
                decreaseMinusFromTile(tile);
            }
        }
        else if (targetHex.special == "plains")
        {
            if (tile.type == "cavalry")
            {
                addBonusToTile(tile);
            }
            else if (tile.type == "infantry")
            {
                decreaseMinusFromTile(tile);
            }
        }
        else if (targetHex.special == "fort")
        {
            addBonusToTile(tile);
        }
        else if (targetHex.special == "desert")
        {
            if (tile.special == "flying")
            {
                addBonusToTile(tile);
            }
            else if (tile.special == "swimming")
            {
                decreaseMinusFromTile(tile);
            }
        }
        else if (targetHex.special == "swamp")
        {
            if (tile.special == "swimming")
            {
                addBonusToTile(tile);
            }
            else if (tile.special == null)
            {
                decreaseMinusFromTile(tile);
            }
        }
        else if (targetHex.special == "ruins")
        {
            if (tile.special == null)
            {
                addBonusToTile(tile);
            }
            else if (tile.special == "flying")
            {
                decreaseMinusFromTile(tile);
            }
        }
    }

    /// <summary>
    /// A strictly higher attacking side flips the defender. On a tie it flips only in the cycle
    /// infantry beats cavalry, cavalry beats ranged, ranged beats infantry. For example, infantry 3
    /// against cavalry 3 flips, while cavalry 3 against infantry 3 does not.
    /// </summary>
    private bool isFlippedHex(string attackerGTId, string defenderGTId, int attackerPower, int defenderPower, string attackerType, string defenderType)
    {
        bool flipped = false;
        if (attackerPower > defenderPower)
        {
            flipped = true;
        }
        else if (attackerPower == defenderPower)
        {
            if (
                (attackerType == "infantry" && defenderType == "cavalry")
                || (attackerType == "cavalry" && defenderType == "ranged")
                || (attackerType == "ranged" && defenderType == "infantry")
                )
            {
                flipped = true;
            }
        }
        return flipped;
    }

    /// <summary>
    /// Returns all six direction keys, each holding the id of an adjacent on-board enemy unit or
    /// null. Every board unit needs a location for this to work.
    /// </summary>
    private Dictionary<string, string> getNeighboringEnemyTileIds(MatchUnit targetTile)
    {
        Dictionary<string, string> gtIds = new Dictionary<string, string>();
        gtIds["sw"] = null;
        gtIds["ne"] = null;
        gtIds["se"] = null;
        gtIds["nw"] = null;
        gtIds["n"] = null;
        gtIds["s"] = null;

        foreach (KeyValuePair<string, MatchUnit> kvp in demoGameData.tiles)
        {
            // Only units on the board and owned by the other player count as neighbours to attack.
            if (kvp.Value.status == "board" && kvp.Value.owner != targetTile.owner)
            {
                // Two coordinates are enough to identify a neighbour because x + y + z = 0 fixes
                // the third. For a target at "0,0,0", an enemy at "-1,0,1" matches x-1 and z+1, so
                // it is "nw".
                if (kvp.Value.location.y == targetTile.location.y - 1 && kvp.Value.location.z == targetTile.location.z + 1)
                {
                    gtIds["sw"] = kvp.Value.tileId;
                }
                else if (kvp.Value.location.y == targetTile.location.y + 1 && kvp.Value.location.z == targetTile.location.z - 1)
                {
                    gtIds["ne"] = kvp.Value.tileId;
                }
                else if (kvp.Value.location.x == targetTile.location.x + 1 && kvp.Value.location.z == targetTile.location.z - 1)
                {
                    gtIds["se"] = kvp.Value.tileId;
                }
                else if (kvp.Value.location.x == targetTile.location.x - 1 && kvp.Value.location.z == targetTile.location.z + 1)
                {
                    gtIds["nw"] = kvp.Value.tileId;
                }
                else if (kvp.Value.location.x == targetTile.location.x - 1 && kvp.Value.location.y == targetTile.location.y + 1)
                {
                    gtIds["n"] = kvp.Value.tileId;
                }
                else if (kvp.Value.location.x == targetTile.location.x + 1 && kvp.Value.location.y == targetTile.location.y - 1)
                {
                    gtIds["s"] = kvp.Value.tileId;
                }
            }
        }

        return gtIds;
    }

    /// <summary>
    /// Any number other than 1 maps to 1, so 2 becomes 1 and 0 also becomes 1.
    /// </summary>
    private int getOtherPlayerNumber(int playerNumber)
    {
        if (playerNumber == 1)
        {
            return 2;
        }
        else { return 1; }
    }

    /// <summary>
    /// The placed unit's side facing each neighbour is compared with that neighbour's opposite side
    /// (sw with ne, n with s, and so on). A win switches the neighbour's owner. Flipped units do
    /// not attack in turn. In part One, the player's unit at "0,-1,1" finds the centre enemy to its
    /// "ne" and compares its ne of 2 against the enemy's sw of 1, so the enemy flips.
    /// </summary>
    private void claimWonTiles(string targetGTId, MatchUnit targetTile)
    {
        GameData gData = demoGameData;
        Dictionary<string, string> gtIds = getNeighboringEnemyTileIds(targetTile);
        // The neighbour's power is read from the live tiles map, so any earlier terrain change to
        // that unit counts.
        if (gtIds["sw"] != null && isFlippedHex(targetGTId, gtIds["sw"], (int)targetTile.power.sw, (int)gData.tiles[gtIds["sw"]].power.ne, targetTile.type, gData.tiles[gtIds["sw"]].type))
        {
            gData.tiles[gtIds["sw"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["sw"]].owner);
        }
        //ne
        if (gtIds["ne"] != null && isFlippedHex(targetGTId, gtIds["ne"], (int)targetTile.power.ne, (int)gData.tiles[gtIds["ne"]].power.sw, targetTile.type, gData.tiles[gtIds["ne"]].type))
        {
            gData.tiles[gtIds["ne"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["ne"]].owner);
        }
        //se
        if (gtIds["se"] != null && isFlippedHex(targetGTId, gtIds["se"], (int)targetTile.power.se, (int)gData.tiles[gtIds["se"]].power.nw, targetTile.type, gData.tiles[gtIds["se"]].type))
        {
            gData.tiles[gtIds["se"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["se"]].owner);
        }
        //nw
        if (gtIds["nw"] != null && isFlippedHex(targetGTId, gtIds["nw"], (int)targetTile.power.nw, (int)gData.tiles[gtIds["nw"]].power.se, targetTile.type, gData.tiles[gtIds["nw"]].type))
        {
            gData.tiles[gtIds["nw"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["nw"]].owner);
        }
        //n
        if (gtIds["n"] != null && isFlippedHex(targetGTId, gtIds["n"], (int)targetTile.power.n, (int)gData.tiles[gtIds["n"]].power.s, targetTile.type, gData.tiles[gtIds["n"]].type))
        {
            gData.tiles[gtIds["n"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["n"]].owner);
        }
        //s
        if (gtIds["s"] != null && isFlippedHex(targetGTId, gtIds["s"], (int)targetTile.power.s, (int)gData.tiles[gtIds["s"]].power.n, targetTile.type, gData.tiles[gtIds["s"]].type))
        {
            gData.tiles[gtIds["s"]].owner = (uint)getOtherPlayerNumber((int)gData.tiles[gtIds["s"]].owner);
        }
    }

    /// <summary>
    /// Applies a move with no validity check: terrain bonus, placement, one draw from the deck,
    /// neighbour flips, then the turn passes. The bonus comes before claimWonTiles so the modified
    /// powers decide the flips. The turn passes to the other player whoever moved.
    /// </summary>
    private void doPlayTile(int playerIndex, string gameTileId, string boardHexId)
    {
        GameData gData = demoGameData;
        BoardHex targetHex = gData.board[boardHexId];
        MatchUnit tile = gData.tiles[gameTileId];
        int currIndex = playerIndex;
        int otherIndex = 0;
        if (currIndex == 0) otherIndex = 1;
        // Player number of the mover: 1 for index 0, 2 for index 1. It is used to find that
        // player's deck units.
        uint newOwner = gData.players[currIndex].playerNumber;
        handleSpecialBonuses(targetHex, tile);
        targetHex.tile = gameTileId;
        tile.status = "board";
        tile.location = targetHex;
        gData.players[currIndex].handSize--;

        // Moves the first deck unit of the mover, in dictionary enumeration order, into the hand
        // and restores handSize. In part Two, the enemy playing "4" draws "2". If there is no deck
        // unit, handSize stays one lower.
        foreach (KeyValuePair<string, MatchUnit> kvp in gData.tiles)
        {
            if (kvp.Value.owner == newOwner && kvp.Value.status == "deck")
            {
                kvp.Value.status = "hand";
                gData.players[currIndex].handSize++;
                break;
            }
        }

        claimWonTiles(gameTileId, tile);
        // The turn passes to the other player, whoever moved.
        gData.activePlayer = (uint)getOtherPlayerNumber((int)gData.activePlayer);

    }
    #endregion

    #region Tutorial input methods

    /// <summary>
    /// Use this method in the "local" tutorial to set tile to the board, default: player one activates 
    /// could be done with the doPlayTile() method as well, but has unexpected side effects.
    /// </summary>
    private void setTileToBoard(int playerIndex, string gameTileId, string boardHexId, bool activatePlayer = false)
    {
        // Marks the hex occupied and puts the unit on it without terrain bonuses, flips, hand-size
        // changes or owner changes. The unit keeps the owner set in setupUnits, whatever
        // playerIndex is passed. activatePlayer toggles the turn once per call.
        GameData gData = demoGameData;
        BoardHex targetHex = gData.board[boardHexId];
        MatchUnit tile = gData.tiles[gameTileId];
        int currIndex = playerIndex;
        int otherIndex = 0;
        if (currIndex == 0) { otherIndex = 1; }
        uint newOwner = gData.players[currIndex].playerNumber;

        targetHex.tile = gameTileId;
        tile.status = "board";
        tile.location = targetHex;

        if (activatePlayer)
        {
            gData.activePlayer = (uint)getOtherPlayerNumber((int)gData.activePlayer);
        }
    }

    private void LocalPlayUnit(int playerIndex, string gameTileId, string boardHexId)
    {
        // During player phases a move goes through the validated player path. In any other phase
        // it is applied as an enemy move.
        if (currentPhase == TutorialPhase.PlayerOne ||
            currentPhase == TutorialPhase.PlayerTwo ||
            currentPhase == TutorialPhase.PlayerThree)
        {
            playerPlayUnit(playerIndex, gameTileId, boardHexId);
        }
        else
        {
            enemyPlayUnit(playerIndex, gameTileId, boardHexId);
        }
    }

    /// <summary>
    /// An illegal move sends an illegal-move message carrying the cause and leaves the state
    /// unchanged. The state is broadcast either way, so listeners get a current copy after a
    /// rejection too.
    /// </summary>
    public void playerPlayUnit(int playerIndex, string gameTileId, string boardHexId)
    {
        validityReturn vr = checkMoveValidity(playerIndex, gameTileId, boardHexId);
        if (vr.isIllegalMove)
        {
            string serializedData = "{'command':'illegalMove', 'cause':'" + vr.cause + "'}";
            ServerMessageIllegalMove.createMessage(serializedData);
        }
        else
        {
            doPlayTile(playerIndex, gameTileId, boardHexId);
        }
        ServerMessageGameData.createMessage(new ServerMessageGameData() { game = CloneGameData(demoGameData) });
    }

    /// <summary>
    /// Applies the move whether or not the check passes, then broadcasts a copy. It is used for
    /// scripted and automatic opponent moves.
    /// </summary>
    public void enemyPlayUnit(int playerIndex, string gameTileId, string boardHexId)
    {
        validityReturn vr = checkMoveValidity(playerIndex, gameTileId, boardHexId);
        doPlayTile(playerIndex, gameTileId, boardHexId);

        ServerMessageGameData.createMessage(new ServerMessageGameData() { game = CloneGameData(demoGameData) });
        Debug.Log("LocalPlayUnit msg sent");
    }

    /// <summary>
    /// After 2 s, asks the AI at the "master" setting for a move on the live data. The move is
    /// played only if the active player's autoplay is unset or "enabled". startTutorial sets player
    /// 2 to "disabled" and leaves player 1 unset, so only player 1 is auto-played.
    /// </summary>
    public IEnumerator autoPlayUnit()
    {
        yield return new WaitForSeconds(2f);
        AiMove aiMove = AI.createAiMove("master", demoGameData);
        Debug.Log("autoPlayUnit wait done");
        if (demoGameData.players[demoGameData.activePlayer - 1].autoplay == null ||
            demoGameData.players[demoGameData.activePlayer - 1].autoplay == "enabled")
            LocalPlayUnit((int)demoGameData.activePlayer - 1, aiMove.tileId, aiMove.boardHexId);
    }

    /// <summary>
    /// Entry point for a placement made in the scene. The move is applied 0.1 s later for
    /// players[myPlayerNumber - 1], which is players[1] in this tutorial.
    /// </summary>
    public void playUnit(string unitId, string boardHexId)
    {
        StartCoroutine(lazyPlayUnit(unitId, boardHexId));
    }

    IEnumerator lazyPlayUnit(string unitId, string boardHexId)
    {
        yield return new WaitForSeconds(.1f);
        LocalPlayUnit((int)demoGameData.myPlayerNumber - 1, unitId, boardHexId);
    }

    /// <summary>
    /// Once the status is "gameEnded", checkMoveValidity rejects every later move with
    /// "illegalGameState".
    /// </summary>
    public void endGame()
    {
        demoGameData.gameStatus = "gameEnded";
        ServerMessageGameData.createMessage(new ServerMessageGameData() { game = CloneGameData(demoGameData) });
    }

    #endregion

    #region Tutorial specific bits

    /// <summary>
    /// Returns null for missing data, an empty id or an unknown hex, instead of throwing. The
    /// Start-phase callers read boardHexId from the result directly, so the ids they pass must
    /// exist on the board.
    /// </summary>
    public BoardHex GetBoardHex(string hexId)
    {
        if (demoGameData == null || string.IsNullOrEmpty(hexId))
        {
            return null;
        }

        if (demoGameData.board.ContainsKey(hexId))
        {
            return demoGameData.board[hexId];

        }
        return null;
    }

    #region Tiles

    /// <summary>
    /// Creates the part's units with ids "1", "2", … in order. Owner 2 units go to the hand; owner
    /// 1 units go to the deck or straight to a board hex. The board must already exist, because
    /// placed units take their location from GetBoardHex. Running this again overwrites the same
    /// ids instead of adding new ones.
    /// </summary>
    private void setupUnits(TutorialPart part)
    {
        int unitId = 1;
        string gameTileId = unitId.ToString();
        UnitTile baseTile = new UnitTile();
        switch (part)
        {
            case TutorialPart.One:
                baseTile.name = "com_walk_inf2";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 2;
                baseTile.power.n = 5;
                baseTile.power.ne = 2;
                baseTile.power.se = 1;
                baseTile.power.s = 2;
                baseTile.rarity = 3;
                baseTile.type = "ranged";	// infantry, ranged, cavalry
                // Owner 2 is the local player (myPlayerNumber 2), so this unit starts in that
                // player's hand.
                MatchUnit playerInf2 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerInf2;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_ran1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 2;
                baseTile.power.n = 1;
                baseTile.power.ne = 3;
                baseTile.power.se = 1;
                baseTile.power.s = 3;
                baseTile.rarity = 1;
                baseTile.type = "ranged";	// infantry, ranged, cavalry
                // Owner 1 is the scripted opponent. The unit is placed on the centre hex, and the
                // Start phase then marks that hex as occupied.
                MatchUnit enemyRan1 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "board", GetBoardHex("0,0,0"));
                demoGameData.tiles[gameTileId] = enemyRan1;
                break;


            case TutorialPart.Two:
                baseTile.name = "com_walk_inf2";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 2;
                baseTile.power.n = 5;
                baseTile.power.ne = 2;
                baseTile.power.se = 1;
                baseTile.power.s = 2;
                baseTile.rarity = 3;
                baseTile.type = "ranged";	// infantry, ranged, cavalry
                MatchUnit playerInf02 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerInf02;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "unc_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 1;
                baseTile.power.n = 1;
                baseTile.power.ne = 1;
                baseTile.power.se = 3;
                baseTile.power.s = 6;
                baseTile.rarity = 1;
                baseTile.type = "ranged";	// infantry, ranged, cavalry
                // A deck unit can still be played directly, as part Two's scripted move does with
                // "4", because checkMoveValidity does not look at status.
                MatchUnit enemyCav1 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "deck", null);
                demoGameData.tiles[gameTileId] = enemyCav1;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "rare_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 4;
                baseTile.power.nw = 2;
                baseTile.power.n = 4;
                baseTile.power.ne = 2;
                baseTile.power.se = 3;
                baseTile.power.s = 1;
                baseTile.rarity = 3;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                MatchUnit playerCav2 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerCav2;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 4;
                baseTile.power.n = 1;
                baseTile.power.ne = 2;
                baseTile.power.se = 3;
                baseTile.power.s = 6;
                baseTile.rarity = 1;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                MatchUnit enemyInf1 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "deck", null);
                demoGameData.tiles[gameTileId] = enemyInf1;
                break;

            case TutorialPart.Three:
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf2";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 2;
                baseTile.power.n = 5;
                baseTile.power.ne = 2;
                baseTile.power.se = 1;
                baseTile.power.s = 2;
                baseTile.rarity = 3;
                baseTile.type = "ranged";	// infantry, ranged, cavalry
                MatchUnit playerInf3 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerInf3;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 1;
                baseTile.power.n = 1;
                baseTile.power.ne = 1;
                baseTile.power.se = 1;
                baseTile.power.s = 2;
                baseTile.rarity = 1;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                MatchUnit enemyInf3 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "deck", null);
                demoGameData.tiles[gameTileId] = enemyInf3;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "rare_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 4;
                baseTile.power.nw = 2;
                baseTile.power.n = 4;
                baseTile.power.ne = 2;
                baseTile.power.se = 3;
                baseTile.power.s = 1;
                baseTile.rarity = 3;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                MatchUnit playerCav3 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerCav3;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 2;
                baseTile.power.n = 3;
                baseTile.power.ne = 1;
                baseTile.power.se = 1;
                baseTile.power.s = 1;
                baseTile.rarity = 1;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                MatchUnit enemyInf4 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "deck", null);
                demoGameData.tiles[gameTileId] = enemyInf4;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_fly_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 2;
                baseTile.power.n = 1;
                baseTile.power.ne = 1;
                baseTile.power.se = 3;
                baseTile.power.s = 2;
                baseTile.rarity = 1;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                // The "flying" special is what lets checkMoveValidity accept this unit onto part
                // Three's mountain hexes.
                baseTile.special = "flying";	// swimming, flying,
                MatchUnit playerFlyer3 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerFlyer3;
                unitId++;
                break;

            case TutorialPart.Four:
                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_fly_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 2;
                baseTile.power.n = 2;
                baseTile.power.ne = 1;
                baseTile.power.se = 1;
                baseTile.power.s = 1;
                baseTile.rarity = 1;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                baseTile.special = "flying";	// swimming, flying,
                MatchUnit playerFlyer = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerFlyer;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 1;
                baseTile.power.n = 1;
                baseTile.power.ne = 2;
                baseTile.power.se = 4;
                baseTile.power.s = 3;
                baseTile.rarity = 1;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                MatchUnit enemyInf5 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "board", GetBoardHex("-1,0,1"));
                demoGameData.tiles[gameTileId] = enemyInf5;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "unc_swim_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 3;
                baseTile.power.nw = 1;
                baseTile.power.n = 2;
                baseTile.power.ne = 3;
                baseTile.power.se = 3;
                baseTile.power.s = 1;
                baseTile.rarity = 2;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                // The "swimming" special lets checkMoveValidity accept this unit onto part Four's
                // water hex at "-1,1,0".
                baseTile.special = "swimming";	// swimming, flying,
                MatchUnit playerSwim = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerSwim;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "com_walk_inf1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 2;
                baseTile.power.n = 1;
                baseTile.power.ne = 1;
                baseTile.power.se = 1;
                baseTile.power.s = 3;
                baseTile.rarity = 1;
                baseTile.type = "infantry";	// infantry, ranged, cavalry
                MatchUnit enemyInf6 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "board", GetBoardHex("0,1,-1"));
                demoGameData.tiles[gameTileId] = enemyInf6;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "rare_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 3;
                baseTile.power.n = 4;
                baseTile.power.ne = 4;
                baseTile.power.se = 3;
                baseTile.power.s = 4;
                baseTile.rarity = 3;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                MatchUnit playerCav4 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerCav4;
                unitId++;
                break;


            case TutorialPart.Five:
                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "unc_swim_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 4;
                baseTile.power.nw = 4;
                baseTile.power.n = 3;
                baseTile.power.ne = 1;
                baseTile.power.se = 1;
                baseTile.power.s = 1;
                baseTile.rarity = 2;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                // On part Five's swamp centre, handleSpecialBonuses gives this swimming unit +1 on
                // every side.
                baseTile.special = "swimming";	// swimming, flying,
                MatchUnit playerSwim2 = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerSwim2;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "unc_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 1;
                baseTile.power.nw = 1;
                baseTile.power.n = 1;
                baseTile.power.ne = 3;
                baseTile.power.se = 4;
                baseTile.power.s = 3;
                baseTile.rarity = 1;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                MatchUnit enemyCav7 = createMatchUnitFromUnit(baseTile, 1, gameTileId, "board", GetBoardHex("-1,0,1"));
                demoGameData.tiles[gameTileId] = enemyCav7;
                unitId++;

                gameTileId = unitId.ToString();
                baseTile = new UnitTile();
                baseTile.name = "rare_walk_cav1";
                baseTile.power = new UnitPowers();
                baseTile.power.sw = 2;
                baseTile.power.nw = 5;
                baseTile.power.n = 2;
                baseTile.power.ne = 4;
                baseTile.power.se = 3;
                baseTile.power.s = 3;
                baseTile.rarity = 3;
                baseTile.type = "cavalry";	// infantry, ranged, cavalry
                MatchUnit playerCav4a = createMatchUnitFromUnit(baseTile, 2, gameTileId, "hand", null);
                demoGameData.tiles[gameTileId] = playerCav4a;
                unitId++;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns the unit's name for a match id, or null when the id is not in the tiles map.
    /// </summary>
    private string getUnitIdAsName(string id)
    {
        MatchUnit result;
        if (demoGameData.tiles.TryGetValue(id, out result))
        {
            return result.name;
        }
        return null;
    }
    #endregion

    #region Swim

    private struct AiDef
    {
        public int pBest;
        public int pFlip;
        public int pSpare;
        public int pPoor;
        public int tlaFlip;
    }

    // Holds information of potential moves throughout the AI decision process
    private struct Move
    {
        public string boardHexId;
        public string gameTileId;
        public int moveValue;
    }

    /// <summary>
    /// A per-part placement guard that shows a hint and returns false to refuse a move. In part
    /// Four, the water hex "-1,1,0" accepts only "unc_swim_inf1": "rare_walk_cav1" gets the
    /// UseSwimming hint and other units get CaptureMultiple. In part Five, "rare_walk_cav1" is
    /// refused on the swamp centre with PenaltySwamp. Everything else returns true. Checks compare
    /// unit names, so every unit with a given name is treated the same.
    /// </summary>
    public bool isMoveAllowed(MatchUnit unit, BoardHex targetHex)
    {
        switch (currentPart)
        {
            case TutorialPart.Four:
                if (targetHex.boardHexId == "-1,1,0")
                {
                    if (unit.name == "rare_walk_cav1")
                    {
                        mTutorialHudController.showHint(TutorialMessage.UseSwimming);
                        return false;
                    }
                    else if (unit.name != "unc_swim_inf1")
                    {
                        mTutorialHudController.showHint(TutorialMessage.CaptureMultiple);
                        return false;
                    }
                }

                break;

            case TutorialPart.Five:
                if (targetHex.boardHexId == "0,0,0" && unit.name == "rare_walk_cav1")
                {
                    mTutorialHudController.showHint(TutorialMessage.PenaltySwamp);
                    return false;
                }
                break;
            default:
                break;
        }
        return true;
    }
    #endregion

    #endregion
}
