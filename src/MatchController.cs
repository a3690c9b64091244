/*
 * Runs a single match of a hex-board card game in a persistent Unity object, whether the match is
 * served by a remote server, a local controller or a tutorial controller. Game data arrives
 * through static server-message events or direct calls and goes through updateStatus. updateStatus
 * swaps in the new snapshot, recomputes turn and autoplay state and queues board animations that
 * the scene drains with nextAnimationBoardUnit. Moves go the other way: validateMove checks a
 * placement against the current snapshot, applies it locally and forwards it to the backend chosen
 * by matchType. The remaining helpers read the current snapshot for rules, combat prediction and
 * hex geometry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class MatchController : MonoBehaviour {
    /// <summary>
    /// matchType picks the backend. PVP and Campaign talk to the shared server connection, local
    /// uses an added LocalMatchController, and Tutorial uses an added TutorialMatchController.
    /// </summary>
    public enum MatchType {
        PVP,
        Campaign,
        local,
        Tutorial
    }

    /// <summary>
    /// OnGameData raises the hand and board events back to back with the same snapshot, and always
    /// passes false for the second argument.
    /// </summary>
    public delegate void OnHandUpdate(GameData gameData, bool isBoardInitialized);
    public delegate void OnBoardUpdate(GameData gameData, bool isBoardInitialized);
    public delegate void OnAutoPlayUpdated(bool enabled);

    public event OnHandUpdate onHandUpdate;
    public event OnBoardUpdate onBoardUpdate;
    public event OnAutoPlayUpdated onAutoPlayUpdated;

    private ConnectionManager connection;

    /// <summary>
    /// Matches the number of rows in mHexCoords; GetBoardSlotIndex scans exactly this many rows.
    /// </summary>
    public const int MAX_SLOTS = 17;

    /// <summary>
    /// Cube coordinates for each slot index, with x+y+z equal to zero in every row.
    /// GetBoardSlotIndex maps a coordinate to its row, and GetBoardCoordOfIndex maps a row back to
    /// its coordinate.
    /// </summary>
    private int[][] mHexCoords = new int[][] {
        new int[] { -2,  0,  2 }, //0
        new int[] { -2,  1,  1 }, //1
        new int[] { -1,  1,  0 }, //2
        new int[] { -1,  2, -1 }, //3
        new int[] {  0,  2, -2 }, //4
        new int[] { -1, -1,  2 }, //5
        new int[] { -1,  0,  1 }, //6
        new int[] {  0,  0,  0 }, //7
        new int[] {  0,  1, -1 }, //8
        new int[] {  1,  1, -2 }, //9
        new int[] {  0, -2,  2 }, //10
        new int[] {  0, -1,  1 }, //11
        new int[] {  1, -1,  0 }, //12
        new int[] {  1,  0, -1 }, //13
        new int[] {  2,  0, -2 }, //14
        new int[] {  1, -2,  1 }, //15
        new int[] {  2, -1, -1 }  //16
    };

    /// <summary>
    /// Adjacency rows per slot index, handed out unchanged by hexNeighbours.
    /// </summary>
    private int[][] mHexNeighbours = new int[][] {
        new int[] { 2, 6, 7 },
        new int[] { 1, 3, 7 },
        new int[] { 2, 4, 7, 8, 9 },
        new int[] { 3, 5, 9 },
        new int[] { 4, 9, 10 },
        new int[] { 1, 7, 11, 12 },
        new int[] { 1, 2, 3, 6, 8, 12 },
        new int[] { 3, 7, 9, 12, 13, 14 },
        new int[] { 3, 4, 5, 8, 10, 14 },
        new int[] { 5, 9, 14, 15 },
        new int[] { 6, 12, 16 },
        new int[] { 6, 7, 8, 11, 13, 16 },
        new int[] { 8, 12, 14, 16, 17 },
        new int[] { 8, 9, 10, 13, 15, 17 },
        new int[] { 10, 14, 17 },
        new int[] { 11, 12, 13 },
        new int[] { 13, 14, 15 }
    };

    /// <summary>
    /// Returns the table's own row array, not a copy. Any index at or past the table length gets a
    /// fresh empty array.
    /// </summary>
    public int[] hexNeighbours(int index)
    {
        if(index < mHexNeighbours.Length)
        {
            return mHexNeighbours[index];
        }
        return new int[0];
    }

    /// <summary>
    /// Builds a new GameObject carrying the controller and stores the match settings. It does not
    /// contact any backend; the caller must then call startMatch or continueMatch, and each of
    /// those runs initialize.
    /// </summary>
    public static MatchController createMatch(MatchType pMatchType, string pCampaignId)
    {
        MatchController mc;
        GameObject go = new GameObject();
        go.name = "MatchController";
        mc = go.AddComponent<MatchController>();
        mc.matchType = pMatchType;
        mc.campaignId = pCampaignId;
        // Keeps the controller's GameObject alive across scene loads, so the match state survives
        // the switch into the match scene.
        DontDestroyOnLoad(mc);

        return mc;
    }

    // Match settings
    public string campaignId { get; set; }
    public MatchType matchType { get; set; }

    // Match data
    public bool isContinuedMatch { get; private set; }
    /// <summary>
    /// Latest snapshot. updateStatus replaces it whenever data arrives, and validateMove also
    /// writes a placement into it before the backend answers.
    /// </summary>
    private GameData mGameData;

    /// <summary>
    /// The game data last received from the server.
    /// </summary>
    public GameData gameData { get { return mGameData; } }

    /// <summary>
    /// Set from the first non-null snapshot after initialize clears it. continueMatch sets it to
    /// the same object as mGameData.
    /// </summary>
    private GameData mOriginalGameData;

    /// <summary>
    /// The original board of the campaign or PVP match.
    /// </summary>
    public GameData originalGameData { get { return mOriginalGameData; } }

    /// <summary>
    /// The player's ranking after the match has ended
    /// </summary>
    public Ranking endRanking
    {
        get
        {
            // Reads the local player's entry through getPlayerData, which yields null while either
            // player entry is missing or myPlayerNumber is still 0.
            return getPlayerData(true).ranking;
        }
    }

    /// <summary>
    /// The player's end rewards after the match has ended
    /// </summary>
    public MatchReward[] endRewards 
    {
        get
        {
            return getPlayerData(true).endRewards;
        }
    }

    /// <summary>
    /// The player's advance rewards
    /// </summary>
    public RewardProduct[] advRewards
    {
        get
        {
            return getPlayerData(true).advRewards;
        }
    }

    /// <summary>
    /// Player number of the player (1 or 2)
    /// </summary>
	public uint myPlayerNumber { get; private set; }

    /// <summary>
    /// The score for a game to end with 1 star
    /// </summary>
    public int oneStarScore { get; private set; }

    /// <summary>
    /// The score for a game to end with 2 stars
    /// </summary>
    public int twoStarScore { get; private set; }

    /// <summary>
    /// The score for a game to end with 3 stars
    /// </summary>
    public int threeStarScore { get; private set; }

    /// <summary>
    /// Is it the player's turn
    /// </summary>
    public bool isPlayerTurn { get; private set; }

    /// <summary>
    /// Is the player on autoplay
    /// </summary>
    public bool isAutoplay { get; private set; }

    /// <summary>
    /// Has match ended
    /// </summary>
    public bool isGameEnded { get; private set; }

    /// <summary>
    /// Did the player level up in the match
    /// </summary>
    public bool levelUp { get; private set; }

    /// <summary>
    /// Has the last update changed the turn
    /// </summary>
    public bool turnChanged { get; private set; }

    /// <summary>
    /// True if there is game data available
    /// </summary>
    public bool hasGamedata { get { return mGameData != null; } }

    /// <summary>
    /// Stamped whenever a snapshot is applied, so the countdown measures from the moment the
    /// server's turnTimeLeft was received.
    /// </summary>
    private DateTime timeLeftReceived;

    /// <summary>
    /// Time left for the player to make the next move
    /// </summary>
    public TimeSpan timeLeftSpan
    {
        get
        {
            if (mGameData != null)
            {
                // Subtracts local wall-clock time since the last snapshot from the server's
                // remaining seconds. For example, turnTimeLeft 30 received 12 seconds ago gives 18
                // seconds. The result can go negative once the turn time has passed.
                TimeSpan elapsed = System.DateTime.Now - timeLeftReceived;
                TimeSpan turnTime = TimeSpan.FromSeconds(mGameData.turnTimeLeft);
                return turnTime - elapsed;
            }
            return TimeSpan.FromSeconds(0);
        }
    }

    /// <summary>
    /// Time left in seconds as a floating point value.
    /// </summary>
    public float timeLeft
    {
        get
        {
            // Same countdown as timeLeftSpan, including fractional and negative values.
            return (float)timeLeftSpan.TotalSeconds;
        }
    }

    /// <summary>
    /// Updated boardhex map returned from server
    /// </summary>
    public Dictionary<string, BoardHex> board
    {
        get
        {
            if (mGameData != null)
            {
                return mGameData.board;
            }
            return null;
        }
    }

    /// <summary>
    /// Original boardhex map returned from server
    /// </summary>
    public Dictionary<string, BoardHex> origboard
    {
        get
        {
            if (mOriginalGameData != null)
            {
                return mOriginalGameData.board;
            }
            return null;
        }
    }

    /// <summary>
    /// Updated units map returned from server
    /// </summary>
    public Dictionary<string, MatchUnit> tiles
    {
        get
        {
            if (mGameData != null)
            {
                return mGameData.tiles;
            }
            return null;
        }
    }

    /// <summary>
    /// Handle of the running keep-alive loop, so stopPing can end exactly that coroutine.
    /// </summary>
    private Coroutine pingCo;
    private Coroutine updateTimeCo;

    internal TutorialMatchController mTutorialMatchController;
    private LocalMatchController mLocalMatch;
    private matchAI AI;

    #region Initialization and match setup

    /// <summary>
    /// Resets match state and wires the backend for the current matchType. It then subscribes the
    /// message handlers. Each call adds one more subscription per event, and OnDestroy removes one,
    /// so this should run once per controller.
    /// </summary>
    private void initialize()
    {
        // Remove old data
        mGameData = null;
        mOriginalGameData = null;
        AI = new matchAI();

        // Local match setup
        if (matchType == MatchType.local)
        {
            mLocalMatch = gameObject.AddComponent<LocalMatchController>();
            // Local matches use fixed star thresholds of 7, 8 and 9 instead of server config.
            oneStarScore = 7;
            twoStarScore = 8;
            threeStarScore = 9;
        }

        // Tutorial match setup
        else if (matchType == MatchType.Tutorial)
        {
            // Tutorial matches set no star thresholds here, so the properties keep their previous
            // values.
            mTutorialMatchController = gameObject.AddComponent<TutorialMatchController>();
        }

        else
        {
            // The connection field is assigned only on this branch. For local and Tutorial matches
            // it stays unset, and sendPing and OnGameData check it for null.
            connection = Engine.Instance.connection;

            if (connection.config != null)
            {
                Dictionary<string, uint> scores = connection.config.minStarScores;
                // The thresholds are read by key from the server config; a missing key makes the
                // dictionary indexer throw KeyNotFoundException.
                oneStarScore = (int)scores["1Star"];
                twoStarScore = (int)scores["2Star"];
                threeStarScore = (int)scores["3Star"];
            }
            else
            {
                Debug.Log("ERROR: MatchController no config");
                oneStarScore = 7;
                twoStarScore = 8;
                threeStarScore = 9;
            }
        }

        // Starts the countdown base now, so timeLeftSpan has a sensible origin before the first
        // snapshot arrives.
        timeLeftReceived = System.DateTime.Now;
        levelUp = false;
        isGameEnded = false;
        isContinuedMatch = false;

        // The handlers are static events, so they stay registered until OnDestroy removes them;
        // OnGameData also removes the game-data handler once the match ends.
        ServerMessageGameData.onMessage += OnGameData;
        ServerMessageIllegalMove.onMessage += OnIllegalMove;
        ServerMessagePlayerRegistered.onMessage += OnPlayerRegistered;
        ServerMessageAutoplayEnabled.onMessage += RecvEnableAutoplay;
        ServerMessageAutoplayDisabled.onMessage += RecvDisableAutoplay;
    }

    // Clean up on destroy
    void OnDestroy()
	{ 
		// Ends the ping loop and any other coroutine started on this component, so nothing pings
		// after the match object is gone.
		StopAllCoroutines();
		// Restores the default sleep behaviour only if a match changed it, since PVP starts and
		// continued matches set NeverSleep.
		if (!Screen.sleepTimeout.Equals(SleepTimeout.SystemSetting))
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Debug.Log("<color=red>Screen.sleepTimeout = SleepTimeout.SystemSetting</color>");
		}

		ServerMessageGameData.onMessage -= OnGameData;
		ServerMessageIllegalMove.onMessage -= OnIllegalMove;
		ServerMessagePlayerRegistered.onMessage -= OnPlayerRegistered;
		ServerMessageAutoplayEnabled.onMessage -= RecvEnableAutoplay;
		ServerMessageAutoplayDisabled.onMessage -= RecvDisableAutoplay;
		AI = null;
	}
    #endregion

    #region Match start and continue 

    // Start new match
    public void startMatch() 
    {
        // Clears state via initialize and then kicks off the backend. Only server-backed types
        // start the keep-alive ping, and only PVP keeps the screen awake while waiting for
        // matchmaking.
        Debug.Log("MatchController.startMatch");
        initialize();

        switch (matchType)
        {
            case MatchType.Campaign:
                connection.playCampaign(campaignId);
                startPing();
                break;
            case MatchType.PVP:
                connection.startMatchmaking();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Debug.Log("<color=yellow>[NOTIFICATION] Screen.sleepTimeout = SleepTimeout.NeverSleep</color>");
                startPing();
                break;
            case MatchType.local:
                mLocalMatch.startMatchmaking();
                break;
            case MatchType.Tutorial:

                TutorialPart tutorialPart;
                // Reads the tutorial part from the scene arguments and falls back to
                // TutorialPart.One when the key is absent.
                if (Engine.Instance.sceneHelper.getSceneArguments().ContainsKey("tutorialPart"))
                {
                    tutorialPart = (TutorialPart)Engine.Instance.sceneHelper.getSceneArguments()["tutorialPart"];
                }
                else
                {
                    tutorialPart = TutorialPart.One;
                }
                mTutorialMatchController.createTutorial(tutorialPart);

                break;
        }
    }
    
    // Continue match from saved game
    public void continueMatch(GameData gameData) 
    {
        Debug.Log("MatchController.continueMatch");

        // A resumed match keeps the screen awake for any match type; OnDestroy restores the system
        // setting.
        if (!Screen.sleepTimeout.Equals(SleepTimeout.NeverSleep))
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Debug.Log("<color=red>Screen.sleepTimeout = SleepTimeout.NeverSleep</color>");
        }

        // initialize clears both snapshots, so they must be assigned after it.
        initialize();
        isContinuedMatch = true;
        mGameData = gameData;
        // Pre-filling both snapshots means updateStatus treats the saved game as both previous and
        // current. It then sees no tile or turn changes and keeps this object as the original
        // board.
        mOriginalGameData = gameData;

        if (matchType == MatchType.PVP || matchType == MatchType.Campaign)
        {
            startPing();
        }

        // Runs the normal update path so player number, turn, autoplay and listeners are set. That
        // path queues no turnChange here because the active player equals itself, which is why a
        // turnChange animation is appended explicitly right after.
        OnGameData(gameData);

        // Reset turn timer to last received sync from server
        mNewAnimations.Add(new BoardUnit(null, null, "turnChange", mGameData.activePlayer)); 
    }

    #endregion

    #region Ping server

    private void startPing()
    {
        // Stopping first guarantees at most one ping loop even if startPing is called again.
        stopPing();
        pingCo = StartCoroutine(sendPing());
    }

    private void stopPing() 
    {
        if (pingCo != null) {
            StopCoroutine(pingCo);
            pingCo = null;
        }
    }

    /// <summary>
    /// Pings immediately and then every 4 seconds of real time, so pausing via Time.timeScale does
    /// not stop the keep-alive. The loop only ends through stopPing or StopAllCoroutines.
    /// </summary>
    IEnumerator sendPing()
    {
        // Keep the connection alive by pinging every few seconds
        while (true)
        {
            if(connection != null)
            {
                connection.ping();
            }
            yield return new WaitForSecondsRealtime(4f);
        }
    }

    #endregion

    #region message handlers

    /// <summary>
    /// A registration message may carry a game snapshot; only then is it applied like regular game
    /// data.
    /// </summary>
    private void OnPlayerRegistered(ServerMessagePlayerRegistered message)
    {
        if (null != message.game)
        {
            OnGameData(message.game);
        }
    }

    private void OnGameData(ServerMessageGameData message)
    {
        OnGameData(message.game);
    }

    /// <summary>
    /// Central update path. It applies the snapshot, handles match end, notifies hand and board
    /// listeners, and re-announces autoplay when the snapshot changed it.
    /// </summary>
    private void OnGameData(GameData data)
    {
        // Remember the autoplay state before the update
        bool autoplay = false;

        // Captures the autoplay flag before updateStatus overwrites it. With no earlier snapshot
        // the baseline is false, so a first snapshot with autoplay enabled still notifies
        // listeners.
        if (mGameData != null)
        {
            autoplay = isAutoplay;
        }

        updateStatus(data);

        // Both a normal end and a forfeit mark the match ended and run the same cleanup below.
        if (mGameData.gameStatus.Equals("gameEnded") || mGameData.gameStatus == "gameForfeited") 
        {
            isGameEnded = true;

            if (matchType == MatchType.local || matchType == MatchType.Tutorial)
            {
                // Removes the local controller and stops listening for game data, so later
                // messages no longer reach this controller.
                Destroy(mLocalMatch);
                mLocalMatch = null;

                ServerMessageGameData.onMessage -= OnGameData;
            }
            else
            {
                // Server matches stop the keep-alive, finalize the game and unsubscribe only when
                // a connection exists. After that the rest of this branch works out levelUp.
                stopPing();

                if (connection != null)
                {
					connection.finalizeGame();
					ServerMessageGameData.onMessage -= OnGameData;
                }                    

                MatchPlayer player = getPlayerData(true);

                // Check if player leveled up by the match.
                if (player != null && Engine.Instance.playerController.ongoingEvent != null)
                {
                    // The league level is read before updateRanking and compared afterwards; any
                    // difference counts as a level-up.
                    int prevLeague = Engine.Instance.playerController.ongoingEvent.leagueLevel;
                    updateBattlelogInfo(player, getPlayerData(false));
                    Engine.Instance.playerController.updateRanking(player.ranking);

                    if (prevLeague != Engine.Instance.playerController.ongoingEvent.leagueLevel)
                    {
                        levelUp = true;
                    }
                }
                else if (player != null)
                {
                    //check if player reached max score
                    if (player.ranking.score >= Engine.Instance.connection.config.currentEvent.eventLeagues[Engine.Instance.connection.config.currentEvent.eventLeagues.Length-1])
                    {
                        // Without an ongoing event, reaching or passing the last entry of the
                        // current event's league list counts as a level-up.
                        levelUp = true;
                    }
                }
            }
        }           

        // Listeners fire after the end-of-match handling, so they can already read isGameEnded and
        // levelUp.
        if (onHandUpdate != null) 
        {
            onHandUpdate(mGameData, false);
        }

        if (onBoardUpdate != null) 
        {
            onBoardUpdate(mGameData, false);
        }

        // isAutoplay was already updated by updateStatus. SetAutoplay here only raises
        // onAutoPlayUpdated when the value differs from the captured baseline.
        if (autoplay != isAutoplay) 
        {
            SetAutoplay(isAutoplay);
        }
    }

    private void updateBattlelogInfo(MatchPlayer player, MatchPlayer opponent)
    {
        // Builds one battle-log entry from the local player's and the opponent's entries in the
        // current snapshot and stores it through OfflineDataController.
        LogItem logItem = new LogItem();

        MatchPlayer mySelf = getPlayerData(true);

        logItem.time = DateTime.Now;
        logItem.playerName = mySelf.nick;
        logItem.playerNewScore = mySelf.ranking.score;
        logItem.playerCurrentScore = mySelf.ranking.previousScore;
        // The change is the difference between new and previous ranking score; for example 1210
        // after 1180 logs 30.
        logItem.scoreChange = (int)(mySelf.ranking.score - mySelf.ranking.previousScore);
        logItem.result = mySelf.ranking.lastResult;
        logItem.playerAvatar = mySelf.avatar;

        MatchPlayer opp = getPlayerData(false);
        logItem.opponentName = opp.nick;
        logItem.opponentScore = opp.ranking.previousScore;
        logItem.opponentAvatar = opp.avatar;

        OfflineDataController.addToBattlelogData(logItem);
    }

    private void OnIllegalMove(ServerMessageIllegalMove message)
    {
        // Only logs the cause. A placement that validateMove already wrote into the local snapshot
        // stays as is.
        Debug.Log("Illegal move - " + message.cause);
    }

    /// <summary>
    /// Coroutine for the tutorial scene that pulses the three flying indicators and then hides
    /// their canvas.
    /// </summary>
    public IEnumerator PulseTutorialFlyingIndicators()
    {
        MatchSceneController matchScene = GameObject.FindObjectOfType<MatchSceneController>();

        Transform indic1 = matchScene.FlyingIndicator1.transform;
        Transform indic2 = matchScene.FlyingIndicator2.transform;
        Transform indic3 = matchScene.FlyingIndicator3.transform;

        // Two pulses. Each one grows every indicator by 0.02 per axis for 20 steps, adding 0.4 in
        // total, then shrinks it back by the same amount, so the scale ends where it started.
        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < 20; i++)
            {
                indic1.localScale = indic1.localScale + new Vector3(0.02f, 0.02f, 0.02f);
                indic2.localScale = indic2.localScale + new Vector3(0.02f, 0.02f, 0.02f);
                indic3.localScale = indic3.localScale + new Vector3(0.02f, 0.02f, 0.02f);
                // WaitForSeconds follows scaled time and yields at least one frame, so the
                // animation takes at least 80 frames.
                yield return new WaitForSeconds(0.01f);
            }

            for (int i = 0; i < 20; i++)
            {
                indic1.localScale = indic1.localScale - new Vector3(0.02f, 0.02f, 0.02f);
                indic2.localScale = indic2.localScale - new Vector3(0.02f, 0.02f, 0.02f);
                indic3.localScale = indic3.localScale - new Vector3(0.02f, 0.02f, 0.02f);
                yield return new WaitForSeconds(0.01f);
            }
        }

        // The canvas is hidden only after both pulses finish; stopping the coroutine early leaves
        // it visible.
        matchScene.tutorialFlightCanvas.SetActive(false);
    }

    #endregion

    #region Validation utilities

    /// <summary>
    /// Checks a drag of a hand tile onto a hex in a fixed order: inputs, lookup, turn, tutorial
    /// rule, then terrain and occupancy. Only when all checks pass does it place the unit locally
    /// and send the move, returning true.
    /// </summary>
    public bool validateMove(Tile tile, string hexId)
    {
        if (tile == null || hexId == null)
        {
            Debug.Log("validateMove failed - No tile or hex");
            return false;
        }

        // Both lookups go through the current snapshot and yield null for unknown ids, which the
        // next check rejects.
        BoardHex targetHex = GetBoardHex(hexId);
        MatchUnit unit = GetUnit(tile.tileId);

        if (unit == null || targetHex == null)
        {
            Debug.Log("validateMove failed - unit or targetHex is null");
            return false;
        }

        // Compares the snapshot's own player number with its active player, not the cached
        // isPlayerTurn.
        if (mGameData.myPlayerNumber != mGameData.activePlayer)
        {
            Debug.Log("validateMove failed - not my turn");
            return false;
        }

        // The tutorial controller may forbid moves that the normal rules would allow, so its check
        // runs before IsMoveLegal.
        if (matchType == MatchType.Tutorial)
        {
            if (!mTutorialMatchController.isMoveAllowed(unit, targetHex))
            {
                Debug.Log("validateMove failed - Tutorial move not allowed");
                return false;
            }
        }

        if (!IsMoveLegal(unit, targetHex))
        {
            Debug.Log("validateMove failed - Move not legal");
            return false;
        }

        // Set position locally
        targetHex.tile = unit.tileId;
        // Writes the placement into the current snapshot before the backend replies, so the board
        // reads as occupied right away. A later snapshot from the backend replaces these objects.
        unit.location = targetHex;

        // Send move to server
        if (matchType == MatchType.local)
        {
            // Coordinates are sent as an "x,y,z" string; a hex at cube position (1,-1,0) is sent
            // as "1,-1,0".
            mLocalMatch.playUnit(tile.tileId, string.Empty + mGameData.board[hexId].x + "," + mGameData.board[hexId].y + "," + mGameData.board[hexId].z);
        }
        else if (matchType == MatchType.Tutorial)
        {
            mTutorialMatchController.playUnit(tile.tileId, string.Empty + mGameData.board[hexId].x + "," + mGameData.board[hexId].y + "," + mGameData.board[hexId].z);
        }
        else
        {
            connection.playUnit(tile.tileId, string.Empty + mGameData.board[hexId].x + "," + mGameData.board[hexId].y + "," + mGameData.board[hexId].z);
        }

        return true;
    }

    /// <summary>
    /// A tie counts as not won. When player data is missing, both scores fall back to 7 and the
    /// result is false.
    /// </summary>
    public bool hasPlayerWon()
    {
        int playerScore = getPlayerScore();
        int opponentScore = getOpponentScore();

        return opponentScore < playerScore;
    }

    /// <summary>
    /// Resolves the terrain slot's board id to a hex in the current snapshot; an unknown id is
    /// illegal.
    /// </summary>
    public bool IsMoveLegal(MatchUnit unit, TerrainSlot slot)
    {
        BoardHex targetHex = GetBoardHex(slot.boardId);
        if (targetHex == null)
        {
            return false;
        }

        return IsMoveLegal(unit, targetHex);
    }

    /// <summary>
    /// Legality depends only on occupancy and terrain, not on turn or tutorial rules.
    /// </summary>
    public bool IsMoveLegal(MatchUnit unit, BoardHex targetHex)
    {
        if (unit == null || targetHex == null)
        {
            return false;
        }

        // The slot must be free and its terrain passable for the unit.
        if (targetHex.tile != null)
        {
            // Any tile id on the hex, even an empty string, counts as occupied.
            return false;
        }

        // Hexes with no special terrain accept every unit.
        if (string.IsNullOrEmpty(targetHex.special))
        {
            return true;
        }

        // Mountains admit only flying units, and water admits flying or swimming units. Every
        // other special terrain, such as hill or forest, is passable and only affects combat
        // through GetTerrainBonus.
        if ("mountain".Equals(targetHex.special))
        {
            if ("flying".Equals(unit.special)) return true;
            return false;
        }
        else if ("water".Equals(targetHex.special))
        {
            if ("flying".Equals(unit.special) || "swimming".Equals(unit.special)) return true;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search over the slot table; for example (0,0,0) returns 7 and a coordinate not on the
    /// board returns -1.
    /// </summary>
    public int GetBoardSlotIndex(int x, int y, int z)
    {
        for (int i = 0; i < MAX_SLOTS; i++)
        {
            if (x == mHexCoords[i][0] && y == mHexCoords[i][1] && z == mHexCoords[i][2]) 
            {
                return i;
            }
        }
        
        return -1;
    }

    /// <summary>
    /// Returns the table's own row, so changing the array changes the slot table; for example index
    /// 7 gives {0,0,0}.
    /// </summary>
    public int[] GetBoardCoordOfIndex(int i)
    {
        return mHexCoords[i];
    }

    /// <summary>
    /// Maps player number 1 to index 0 and 2 to index 1 for the local player; the opponent gets the
    /// other index. It returns null when either entry is missing or the player number is still 0.
    /// </summary>
    private MatchPlayer getPlayerData(bool player)
    {
        // normally this shouldn't happen, but sometimes MatchPlayer is null, then just return
        if (mGameData.players[0] == null || mGameData.players[1] == null || myPlayerNumber == 0)
            return null;

        if (player)
        {
            return mGameData.players[myPlayerNumber - 1];
        }
        else
        {
            int opponentIndex = (myPlayerNumber == 1) ? 1 : 0;
            return mGameData.players[opponentIndex];
        }
    }

    /// <summary>
    /// Score getters fall back to 7 and name and avatar getters to an empty string, so UI can call
    /// them before player data exists.
    /// </summary>
    public int getPlayerScore()
    {
        MatchPlayer p = getPlayerData(true);
        if (p == null)
        {
            return 7;
        }
        return (int)p.score;
    }

    public int getOpponentScore()
    {
        MatchPlayer p = getPlayerData(false);
        if (p == null)
        {
            return 7;
        }
        return (int)p.score;
    }

    public string getPlayerName()
    {
        MatchPlayer p = getPlayerData(true);
        if (p == null)
        {
            return string.Empty;
        }
        return p.nick;
    }

    public string getOpponentName()
    {
        MatchPlayer p = getPlayerData(false);
        if (p == null)
        {
            return string.Empty;
        }
        return p.nick;
    }

    public string getPlayerAvatar()
    {
        MatchPlayer p = getPlayerData(true);
        if (p == null)
        {
            return string.Empty;
        }
        return p.avatar;
    }

    public string getOpponentAvatar()
    {
        MatchPlayer p = getPlayerData(false);
        if (p == null)
        {
            return string.Empty;
        }
        return p.avatar;
    }

	public int getPlayerDeckStrength()
	{
		MatchPlayer p = getPlayerData(true);
		if (p == null)
		{
			return 0;
		}

		return 0;
	}

	public int getOpponentDeckStrength()
	{
		MatchPlayer p = getPlayerData(false);
		if (p == null)
		{
			return 0;
		}

		return 0;
	}

    /// <summary>
    /// Looks up in the current snapshot; the two-argument overload lets updateStatus and
    /// setTileLocations look up in a snapshot that is not current yet.
    /// </summary>
    public MatchUnit GetUnit(string tileId)
    {
        return GetUnit(tileId, mGameData);
    }

    public MatchUnit GetUnit(string tileId, GameData data)
    {
        if (data == null || string.IsNullOrEmpty(tileId))
        {
            return null;
        }

        if (data.tiles != null)
        {
            try
            {
                // An unknown id is caught and turned into null, the same result as a null
                // snapshot, empty id or missing tile map.
                return data.tiles[tileId];
            }
            catch(KeyNotFoundException)
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for no snapshot, an empty id or an id not on the board.
    /// </summary>
    public BoardHex GetBoardHex(string hexId)
    {
        if (mGameData == null || string.IsNullOrEmpty(hexId))
        {
            return null;
        }

        if (mGameData.board.ContainsKey(hexId))
        {
            return mGameData.board[hexId];
        }

        return null;
    }

    /// <summary>
    /// One slot per hex direction. Unset directions stay null, which callers use as "no hex there".
    /// </summary>
    private struct neighbours
    {
        public BoardHex sw, ne, se, nw, n, s;
    }

    private neighbours GetNeighboringEnemyTiles(MatchUnit unit, string targetHexId)
    {
        return GetNeighboringEnemyTiles(unit, GetBoardHex(targetHexId));
    }

    /// <summary>
    /// Like getNeighboringHexes, but only hexes holding a unit whose owner differs from the given
    /// unit's owner are kept.
    /// </summary>
    private neighbours GetNeighboringEnemyTiles(MatchUnit unit, BoardHex targetHex)
    {
        neighbours ret = new neighbours();

        if (targetHex == null)
        {
            return ret;
        }

        // Find every board hex that is adjacent and has an enemy unit
        foreach (BoardHex hex in mGameData.board.Values)
        {
            // Do we have an enemy unit?
            if (null != hex.tile && mGameData.tiles[hex.tile].owner != unit.owner)
            {
                // Each direction is a fixed cube-coordinate offset. For target (0,0,0), the sw
                // test matches y=-1, z=1, which is slot 11 at (0,-1,1). If several hexes matched
                // one direction, the last one in dictionary order would win.
                if (hex.y == targetHex.y - 1 && hex.z == targetHex.z + 1)
                {
                    ret.sw = hex;
                }
                else if (hex.y == targetHex.y + 1 && hex.z == targetHex.z - 1)
                {
                    ret.ne = hex;
                }
                else if (hex.x == targetHex.x + 1 && hex.z == targetHex.z - 1)
                {
                    ret.se = hex;
                }
                else if (hex.x == targetHex.x - 1 && hex.z == targetHex.z + 1)
                {
                    ret.nw = hex;
                }
                else if (hex.x == targetHex.x - 1 && hex.y == targetHex.y + 1)
                {
                    ret.n = hex;
                }
                else if (hex.x == targetHex.x + 1 && hex.y == targetHex.y - 1)
                {
                    ret.s = hex;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns the facing angle in degrees from one hex toward an adjacent one. Opposite directions
    /// differ by 180, for example sw 150 and ne 330. Any hex that is not adjacent, including the
    /// same hex, gives 0.
    /// </summary>
    public float getRotationForHex(BoardHex rotationHex, BoardHex lookAtHex)
    {
        neighbours n = getNeighboringHexes(rotationHex);

        float rotValue = 0;

        if (n.sw != null && lookAtHex.boardHexId == n.sw.boardHexId)
            rotValue = 150;
        else if (n.ne != null && lookAtHex.boardHexId == n.ne.boardHexId)
            rotValue = 330;
        else if (n.se != null && lookAtHex.boardHexId == n.se.boardHexId)
            rotValue = 30;
        else if (n.nw != null && lookAtHex.boardHexId == n.nw.boardHexId)
            rotValue = 210;
        else if (n.n != null && lookAtHex.boardHexId == n.n.boardHexId)
            rotValue = 270;
        else if (n.s != null && lookAtHex.boardHexId == n.s.boardHexId)
            rotValue = 90;

        return rotValue;
    }

    // Returns a struct specifying neighboring units and terrains
    public BattleInfo GetNeighboursInfoForUnit(string tileId)
    {
        return GetNeighboursInfoForUnit(GetUnit(tileId));
    }

    // Returns neighboring units and terrains for Unit
    public BattleInfo GetNeighboursInfoForUnit(MatchUnit unit)
    {
        if (unit == null)
        {
            return null;
        }
        // Uses the unit's current location, which setTileLocations refreshes for board units on
        // every snapshot.
        return GetNeighboursInfoForHex(unit.location);
    }

    // Returns neighboring units and terrains for BoardHex
    public BattleInfo GetNeighboursInfoForHex(string targetHexId)
    {
        return GetNeighboursInfoForHex(GetBoardHex(targetHexId));
    }

    // Returns neighboring units and terrains for BoardHex
    public BattleInfo GetNeighboursInfoForHex(BoardHex targetHex)
    {
        // Lists every adjacent hex and its unit, where GetUnit yields null for empty hexes. Unlike
        // GetBattleInfo, no outcome is computed and every win flag stays false.
        BattleInfo battleInfo = new BattleInfo();
        battleInfo.HexId = targetHex.boardHexId;
        
        neighbours n = getNeighboringHexes(targetHex);
        if (n.sw != null)
        {
            battleInfo.swUnit = GetUnit(n.sw.tile);
            battleInfo.swHexId = n.sw.boardHexId;
            battleInfo.swWin = false;
        }
        if (n.ne != null)
        {
            battleInfo.neUnit = GetUnit(n.ne.tile);
            battleInfo.neHexId = n.ne.boardHexId;
            battleInfo.neWin = false;
        }
        if (n.se != null)
        {
            battleInfo.seUnit = GetUnit(n.se.tile);
            battleInfo.seHexId = n.se.boardHexId;
            battleInfo.seWin = false;
        }
        if (n.nw != null)
        {
            battleInfo.nwUnit = GetUnit(n.nw.tile);
            battleInfo.nwHexId = n.nw.boardHexId;
            battleInfo.nwWin = false;
        }
        if (n.n != null)
        {
            battleInfo.nUnit = GetUnit(n.n.tile);
            battleInfo.nHexId = n.n.boardHexId;
            battleInfo.nWin = false;
        }
        if (n.s != null)
        {
            battleInfo.sUnit = GetUnit(n.s.tile);
            battleInfo.sHexId = n.s.boardHexId;
            battleInfo.sWin = false;
        }
        return battleInfo;
    }

    // Find every board hex that is adjacent
    private neighbours getNeighboringHexes(string targetHexId)
    {
        return getNeighboringHexes(GetBoardHex(targetHexId));
    }

    // Find every board hex that is adjacent
    private neighbours getNeighboringHexes(BoardHex targetHex)
    {
        // Scans every board hex against the target's cube coordinates, so the cost grows with
        // board size. A null target gives all six directions null.
        neighbours ret = new neighbours();

        if (targetHex == null)
        {
            return ret;
        }

        // Find every board hex that is adjacent
        foreach (BoardHex hex in mGameData.board.Values)
        {
            if (hex.y == targetHex.y - 1 && hex.z == targetHex.z + 1)
            {
                ret.sw = hex;
            }
            else if (hex.y == targetHex.y + 1 && hex.z == targetHex.z - 1)
            {
                ret.ne = hex;
            }
            else if (hex.x == targetHex.x + 1 && hex.z == targetHex.z - 1)
            {
                ret.se = hex;
            }
            else if (hex.x == targetHex.x - 1 && hex.z == targetHex.z + 1)
            {
                ret.nw = hex;
            }
            else if (hex.x == targetHex.x - 1 && hex.y == targetHex.y + 1)
            {
                ret.n = hex;
            }
            else if (hex.x == targetHex.x + 1 && hex.y == targetHex.y - 1)
            {
                ret.s = hex;
            }
        }

        return ret;
    }

    /// <summary>
    /// Adds the terrain bonus of the hex the attacker is placed on to the attacker only, then
    /// requires strictly more power. For example, a ranged attacker with 3 on a hill becomes 4 and
    /// beats a defender with 3.
    /// </summary>
    private bool DoesAttackerWin(int attackerPower, int defenderPower, string attackerType, string defenderType, string attackerSpecial, string targetHexSpecial)
    {
        attackerPower += GetTerrainBonus(attackerType, attackerSpecial, targetHexSpecial);

        // On equal power the type triangle decides: infantry beats cavalry, cavalry beats ranged
        // and ranged beats infantry. Infantry 3 against cavalry 3 on plain ground wins; every
        // other tie loses.
        if (attackerPower > defenderPower)
        {
            return true;
        }
        else if (attackerPower == defenderPower)
        {
            // Attacker wins if equal with types I > C, C > R, R > I
            if ((attackerType == "infantry" && defenderType == "cavalry") || 
                (attackerType == "cavalry" && defenderType == "ranged") || 
                (attackerType == "ranged" && defenderType == "infantry"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns 0 when the hex id or the unit is unknown; otherwise it delegates with the unit's
    /// type and special and the hex's terrain.
    /// </summary>
    public int GetTerrainBonus(MatchUnit unit, string hexId)
    {
        BoardHex hex = GetBoardHex(hexId);
        int bonus = 0;
        if (hex == null || unit == null) return bonus;
        return GetTerrainBonus(unit.type, unit.special, hex.special);
    }

    // Special terrain handling
    public int GetTerrainBonus(string unitType, string unitSpecial, string hexSpecial)
    {
        // Hill, forest and plains adjust by unit type. Swamp, ruins and desert adjust by unit
        // special, where an empty special counts as its own category. Fort gives +1 to any unit,
        // and unknown terrain gives 0.
        int bonus = 0;
        if ("hill".Equals(hexSpecial))
        {
            if ("ranged".Equals(unitType)) bonus = 1;
            else if ("cavalry".Equals(unitType)) bonus = -1;
        }
        else if ("forest".Equals(hexSpecial))
        {
            if ("infantry".Equals(unitType)) bonus = 1;
            else if ("ranged".Equals(unitType)) bonus = -1;
        }
        else if ("plains".Equals(hexSpecial))
        {
            if ("cavalry".Equals(unitType)) bonus = 1;
            else if ("infantry".Equals(unitType)) bonus = -1;
        }
        else if ("swamp".Equals(hexSpecial))
        {
            // On swamp, swimming units get +1, units without a special get -1 and flying units get
            // 0.
            if ("swimming".Equals(unitSpecial)) bonus = 1;
            else if (String.IsNullOrEmpty(unitSpecial)) bonus = -1;
        }
        else if ("ruins".Equals(hexSpecial))
        {
            if (String.IsNullOrEmpty(unitSpecial)) bonus = 1;
            else if ("flying".Equals(unitSpecial)) bonus = -1;
        }
        else if ("desert".Equals(hexSpecial))
        {
            if ("flying".Equals(unitSpecial)) bonus = 1;
            else if ("swimming".Equals(unitSpecial)) bonus = -1;
        }
        else if ("fort".Equals(hexSpecial))
        {
            bonus = 1;
        }

        return bonus;
    }

    /// <summary>
    /// Predicts the combats that placing the unit on the target hex would trigger. Only the hex id
    /// is set when the move is illegal.
    /// </summary>
    public BattleInfo GetBattleInfo(MatchUnit unit, string targetHexId)
    {
        BattleInfo ret = new BattleInfo();
        BoardHex targetHex = GetBoardHex(targetHexId);
        ret.HexId = targetHexId;

        if (IsMoveLegal(unit, targetHex))
        {
            neighbours n = GetNeighboringEnemyTiles(unit, targetHexId);

            if (n.sw != null)
            {
                MatchUnit u = GetUnit(n.sw.tile);
                if (u != null)
                {
                    ret.swHexId = n.sw.boardHexId;
                    ret.swUnit = u;
                    // Each comparison pits the attacker's side facing the neighbour against the
                    // defender's opposite side; here the attacker's sw power meets the defender's
                    // ne power.
                    ret.swWin = DoesAttackerWin((int)unit.power.sw, (int)u.power.ne, unit.type, u.type, unit.special, targetHex.special);
                }
            }
            if (n.ne != null)
            {
                MatchUnit u = GetUnit(n.ne.tile);
                if (u != null)
                {
                    ret.neHexId = n.ne.boardHexId;
                    ret.neUnit = u;
                    ret.neWin = DoesAttackerWin((int)unit.power.ne, (int)u.power.sw, unit.type, u.type, unit.special, targetHex.special);
                }
            }
            if (n.se != null)
            {
                MatchUnit u = GetUnit(n.se.tile);
                if (u != null)
                {
                    ret.seHexId = n.se.boardHexId;
                    ret.seUnit = u;
                    ret.seWin = DoesAttackerWin((int)unit.power.se, (int)u.power.nw, unit.type, u.type, unit.special, targetHex.special);
                }
            }
            if (n.nw != null)
            {
                MatchUnit u = GetUnit(n.nw.tile);
                if (u != null)
                {
                    ret.nwHexId = n.nw.boardHexId;
                    ret.nwUnit = u;
                    ret.nwWin = DoesAttackerWin((int)unit.power.nw, (int)u.power.se, unit.type, u.type, unit.special, targetHex.special);
                }
            }
            if (n.n != null)
            {
                MatchUnit u = GetUnit(n.n.tile);
                if (u != null)
                {
                    ret.nHexId = n.n.boardHexId;
                    ret.nUnit = u;
                    ret.nWin = DoesAttackerWin((int)unit.power.n, (int)u.power.s, unit.type, u.type, unit.special, targetHex.special);
                }
            }
            if (n.s != null)
            {
                MatchUnit u = GetUnit(n.s.tile);
                if (u != null)
                {
                    ret.sHexId = n.s.boardHexId;
                    ret.sUnit = u;
                    ret.sWin = DoesAttackerWin((int)unit.power.s, (int)u.power.n, unit.type, u.type, unit.special, targetHex.special);
                }
            }
        }

        return ret;
    }

    #endregion

    #region Animation

    /// <summary>
    /// Number of queued animation entries not yet taken by nextAnimationBoardUnit.
    /// </summary>
    public int animationCount
    {
        get
        {
            return mNewAnimations.Count; 
        }
    }

    /// <summary>
    /// Takes entries in the order updateStatus queued them and returns null once the queue is
    /// empty.
    /// </summary>
    public BoardUnit nextAnimationBoardUnit()
    {
        if (mNewAnimations.Count > 0)
        {
            BoardUnit unit = mNewAnimations[0];
            mNewAnimations.RemoveAt(0);
            return unit;
        }
        return null;
    }

    /// <summary>
    /// Animation queue filled by updateStatus and continueMatch. It is never cleared here, so
    /// entries stay until the scene takes them.
    /// </summary>
    private List<BoardUnit> mNewAnimations = new List<BoardUnit>();


    /// <summary>
    /// Points each placed unit's location at the hex holding it in the given snapshot. Units not on
    /// the board keep whatever location they had.
    /// </summary>
    private void setTileLocations(GameData data) 
    {
        foreach (KeyValuePair<string, BoardHex> pair in data.board) 
        {
            BoardHex hex = pair.Value;

            if (hex.tile != null && !string.IsNullOrEmpty(hex.tile))
            {

                // Looks up in the incoming snapshot, which is not current yet when updateStatus
                // calls this.
                MatchUnit tile = GetUnit(hex.tile, data);
                tile.location = hex;
            }
        }
    }

    /// <summary>
    /// Applies a snapshot and works out what changed since the previous one. The animation queue is
    /// filled in a fixed order: for each newly placed board unit in board order, placement, then
    /// any power change, then any combat. After these come hand draws and last a turn change. A
    /// null snapshot leaves everything untouched.
    /// </summary>
    public void updateStatus(GameData newData) 
    {
        // Game data is null -> return
        if (newData == null) {
            return;
        }

        // Initialize original board
        if (mOriginalGameData == null)
        {
            // Only the first snapshot after initialize becomes the original board.
            mOriginalGameData = newData;
        }

        // Update tile locations
        setTileLocations(newData);

        // The previous snapshot is kept for comparison; with none, every tile-change check below
        // is skipped.
        GameData previousData = mGameData;
        mGameData = newData;
        myPlayerNumber = mGameData.myPlayerNumber;
        timeLeftReceived = System.DateTime.Now;

        List<BoardUnit> newUnits = new List<BoardUnit>();
        Dictionary<string, string> newBoardUnits = new  Dictionary<string,string>();

        if (previousData != null)
        {
            // turnChanged is only recomputed when there is a previous snapshot; on the first
            // snapshot it keeps its earlier value.
            turnChanged = !(previousData.activePlayer == mGameData.activePlayer);
        }
		
		isPlayerTurn = mGameData.activePlayer == mGameData.myPlayerNumber;

        // The autoplay flag is taken from the local player's entry, where only the exact string
        // "enabled" means on.
        if (mGameData.players[myPlayerNumber - 1] != null)
        {
            isAutoplay = mGameData.players[myPlayerNumber - 1].autoplay.Equals("enabled");
        }

        foreach (KeyValuePair<string, MatchUnit> tile in mGameData.tiles)
        {
            string newStatus = tile.Value.status;
            uint owner = tile.Value.owner;
            // The tile map key is copied into each unit, so later code can refer to a unit by its
            // id alone.
            tile.Value.tileId = tile.Key;

            if (previousData != null)
            {
                // A tile id absent before is expected to appear on the board and is treated as an
                // opponent placement.
                if (!previousData.tiles.ContainsKey(tile.Key))
                {
                    if (newStatus.Equals("board"))
                    {
                        newBoardUnits.Add(tile.Key, "opponentToBoard");
                    }
                    else
                    {
                        Debug.LogError( "ERROR: updateBoard with new tile should always be for board. -> " + tile.Key);
                    }
                }
                else if (!newStatus.Equals(previousData.tiles[tile.Key].status))
                {
                    // A status change to "board" becomes a placement animation, labelled by owner.
                    // Server matches expect only own units to move from hand to board this way.
                    if (newStatus.Equals("board"))
                    {
                        if (owner == myPlayerNumber)
                        {
                            newBoardUnits.Add(tile.Key, "ownToBoard");
                        }
                        else 
                        {
                            newBoardUnits.Add(tile.Key, "opponentToBoard");
                            if (matchType != MatchType.local && matchType != MatchType.Tutorial) 
                            {
                                Debug.LogError("ERROR: updateBoard with hand to board should always be for own unit. -> " + tile.Key);
                            }
                        }
                    }
                    else if (newStatus.Equals("hand"))
                    {
                        // Hand draws are gathered separately and queued only after all board
                        // animations.
                        newUnits.Add(new BoardUnit(null, tile.Key, "deckToHand", tile.Value.owner));
                    }
                    else
                    {
                        if (matchType != MatchType.local) 
                        { 
                            Debug.LogError("ERROR: New unit cannot go anywhere else than board or hand." + tile.Key);
                        }
                    }
                }
            }
        }

        // Placement entries are created in board order, not tile order, so each gets the hex it
        // landed on. newBoardUnits is only filled when a previous snapshot exists, so previousData
        // is non-null inside this loop.
        foreach (KeyValuePair<string, BoardHex> hex in mGameData.board) 
        {
            if (hex.Value.tile != null && newBoardUnits.ContainsKey(hex.Value.tile))
            {
                BoardUnit u = new BoardUnit(hex.Value, hex.Value.tile, newBoardUnits[hex.Value.tile], mGameData.tiles[hex.Value.tile].owner);
                mNewAnimations.Add(u);

                // Power fly indicators if tile power changes
                if (previousData.tiles.ContainsKey(hex.Value.tile))
                {
                    UnitTile oldTile = previousData.tiles[hex.Value.tile];
                    UnitTile newTile = mGameData.tiles[hex.Value.tile];
                    // The power comparison uses the sums of both snapshots; a tile that is new in
                    // this snapshot gets no power animation.
                    int powerDiff = (int)(newTile.sumPower() - oldTile.sumPower());
                    if(powerDiff > 0) {
                        mNewAnimations.Add(new BoardUnit(hex.Value, hex.Value.tile, "powerIncrease", mGameData.tiles[hex.Value.tile].owner));
                    }
                    else if (powerDiff < 0)
                    {
                        mNewAnimations.Add(new BoardUnit(hex.Value, hex.Value.tile, "powerDecrease", mGameData.tiles[hex.Value.tile].owner));
                    }
                }

                // Enemies are found around the placed hex in both snapshots, each judged by
                // ownership in its own snapshot, so a neighbour captured by this move still counts
                // in the old list.
                List<BoardHex> oldEnemyHexList = getNeighboringEnemyTiles(u, previousData);
                List<BoardHex> enemyHexList = getNeighboringEnemyTiles(u, mGameData);

                if (oldEnemyHexList.Count > 0)
                {

                    BoardUnit combatUnit = new BoardUnit(hex.Value, hex.Value.tile, "combat", mGameData.tiles[hex.Value.tile].owner);
                    // A defender that was an enemy before and is still an enemy now kept its
                    // owner; these become "sureDef" entries.
                    List<BoardHex> surviveHex = enemyHexList.Where(newHex => oldEnemyHexList.Any(oldHex => oldHex.tile == newHex.tile)).ToList();
                    List<BoardUnit> defenders = new List<BoardUnit>();

                    foreach(BoardHex h in surviveHex)
                    {
                        BoardUnit defender = new BoardUnit(h, h.tile, "sureDef", mGameData.tiles[h.tile].owner);
                        defender.attacker = u;
                        defenders.Add(defender);
                    }

                    foreach (BoardHex h in oldEnemyHexList)
                    {
                        // Old enemies whose owner differs between snapshots were taken by this
                        // placement and become "sureWin" entries. Only when there were old enemies
                        // is a combat entry queued.
                        if (previousData.tiles[h.tile].owner != mGameData.tiles[h.tile].owner)
                        {
                            BoardUnit defender = new BoardUnit(h, h.tile, "sureWin", mGameData.tiles[h.tile].owner);
                            defender.attacker = u;
                            defenders.Add(defender);
                        }
                    }

                    combatUnit.defenders = defenders;

                    mNewAnimations.Add(combatUnit);
                }
            }
        }

        foreach (BoardUnit u in newUnits) 
        {
            mNewAnimations.Add(u);
        }

        // Send turnchange animation
        if (previousData == null)
        {
            // A turnChange entry comes last, either on the first snapshot or when the active
            // player changed.
            mNewAnimations.Add(new BoardUnit(null, null, "turnChange", mGameData.activePlayer));
        }
        else if (mGameData.activePlayer != previousData.activePlayer)
        {
            mNewAnimations.Add(new BoardUnit(null, null, "turnChange", mGameData.activePlayer));
        }
    }

    // Find every board hex that is adjacent and has an enemy unit
    public List<BoardHex> getNeighboringEnemyTiles(BoardUnit targetUnit, GameData data)
    {
        // Uses the unit's hex and owner against the given snapshot's ownership. All six directions
        // are collected into one list without direction labels, and every hex scanned is checked
        // against all of them.
        List<BoardHex> ret = new List<BoardHex>();

        // Find every board hex that is adjacent and has an enemy unit
        foreach (BoardHex hex in data.board.Values)
        {
            // Do we have an enemy unit?
            if (null != hex.tile && data.tiles[hex.tile].owner != targetUnit.owner)
            {
                if (hex.y == targetUnit.boardHex.y - 1 && hex.z == targetUnit.boardHex.z + 1)
                {
                    ret.Add(hex);
                }
                else if (hex.y == targetUnit.boardHex.y + 1 && hex.z == targetUnit.boardHex.z - 1)
                {
                    ret.Add(hex);
                }
                else if (hex.x == targetUnit.boardHex.x + 1 && hex.z == targetUnit.boardHex.z - 1)
                {
                    ret.Add(hex);
                }
                else if (hex.x == targetUnit.boardHex.x - 1 && hex.z == targetUnit.boardHex.z + 1)
                {
                    ret.Add(hex);
                }
                else if (hex.x == targetUnit.boardHex.x - 1 && hex.y == targetUnit.boardHex.y + 1)
                {
                    ret.Add(hex);
                }
                else if (hex.x == targetUnit.boardHex.x + 1 && hex.y == targetUnit.boardHex.y - 1)
                {
                    ret.Add(hex);
                }
            }
        }

        return ret;
    }

    #endregion

    #region Autoplay and Forfeit

    /// <summary>
    /// Server autoplay messages only act when they change the local flag, so listeners are notified
    /// once per change.
    /// </summary>
    private void RecvEnableAutoplay(ServerMessageAutoplayEnabled msg)
    {
        if (!isAutoplay)
        {
            SetAutoplay(true);
        }
    }

    private void RecvDisableAutoplay(ServerMessageAutoplayDisabled msg)
    {
        if (isAutoplay)
        {
            SetAutoplay(false);
        }
    }

    /// <summary>
    /// Sets the flag and notifies listeners whether or not the value changed; the server handlers
    /// and OnGameData call it only on real changes.
    /// </summary>
    public void SetAutoplay(bool enabled)
    {
        isAutoplay = enabled;

        if (onAutoPlayUpdated != null)
        {
            onAutoPlayUpdated(isAutoplay);
        }
    }

	/// <summary>
	/// Only asks the backend to change autoplay. The local flag changes when the backend answers
	/// with an autoplay message or a snapshot.
	/// </summary>
	public void SendAutoplay(bool enable)
	{
        Debug.Log("---------------SendAutoplay------------------" + enable);
		if (enable)
		{
            // Local matches go to the local controller; every other type goes to the engine's
            // shared connection rather than the cached connection field.
            if (matchType == MatchType.local)
            {
                mLocalMatch.enableAutoplay();
            }
            else
            {
                Debug.Log("MatchController->SendAutoplay()->enableAutoplay()");
                Engine.Instance.connection.enableAutoplay();
            }
        }
		else 
		{
            if (matchType == MatchType.local)
            {
                mLocalMatch.disableAutoplay();
            }
            else
            {
                Debug.Log("MatchController->SendAutoplay()->disableAutoplay()");
                Engine.Instance.connection.disableAutoplay();
            }
		}
	}

    /// <summary>
    /// Routes the forfeit like SendAutoplay. The match ends when game data with status
    /// "gameForfeited" arrives.
    /// </summary>
    public void SendForfeit()
    {
        if (matchType == MatchType.local)
        {
            mLocalMatch.forfeit();
        }
        else
        {
            Engine.Instance.connection.forfeit();
        }
    }

    #endregion

    /// <summary>
    /// Returns null until initialize has created the AI and a snapshot exists, and again after
    /// OnDestroy clears the AI.
    /// </summary>
    public AiMove createAiMove(string aiLevel)
    {
        if (AI == null || mGameData == null)
        {
            return null;
        }

        return AI.createAiMove(aiLevel, mGameData);
    }
}
