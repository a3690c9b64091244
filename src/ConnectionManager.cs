/*
 * Keeps the client's link to the game server. Callers queue outgoing messages; one coroutine
 * connects and registers the client, then starts a sender coroutine for each message, which
 * resends until a matching reply arrives or its waits run out. Two WebSockets are used: an account
 * socket for account registration and a game socket for everything else. doConnect moves
 * mConnectionStatus through a server check, account registration and player registration, or a
 * resume with the saved access token, before queued messages go out. Incoming text is matched by
 * command against the sent lists to stop retries, then handed to a factory in mServerMessages.
 * Server message events call back into this class to advance the status, requeue and reconnect, or
 * tear everything down and raise a public event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.WebSocket;
using JsonFx.Json;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Every wait and resend here is a coroutine started on this component, so destroying or disabling
/// it also ends any sends and retries in flight.
/// </summary>
public class ConnectionManager : MonoBehaviour
{
    #region Delegates
    /// <summary>
    /// Receives the server's text when the status check reports the server as not available.
    /// </summary>
    public delegate void OnMaintenance(string message);
    /// <summary>
    /// Receives the minimum version and the client version from a player registration refused with
    /// cause oldClientVersion.
    /// </summary>
    public delegate void OnOldVersion(string minVersion, string curVersion);
    public delegate void OnPlayerExit(string cause);
    /// <summary>
    /// Only timeout and fatalError are raised by fireOnConnectionError in this class.
    /// </summary>
    public delegate void OnConnectionError(connectionErrorCode code);
    #endregion
    public enum connectionErrorCode
    {
        unknown = 0,
        timeout = 1,
        fatalError = 2
    }

    #region Events
    /// <summary>
    /// All four events are raised only while offlineMode is false, and each is raised after the
    /// connection has been stopped.
    /// </summary>
    public event OnConnectionError onConnectionError;
    public event OnPlayerExit onPlayerExit;
    public event OnOldVersion onOldVersion;
    public event OnMaintenance onMaintenance;
    #endregion
    /// <summary>
    /// Holds the three arguments handed to the BestHTTP WebSocket constructor: URI, origin and
    /// subprotocol.
    /// </summary>
    private struct socketInfo
    {
        public socketInfo(Uri u, string o, string p)
        {
            uri = u;
            origin = o;
            protocol = p;
        }
        public Uri uri;
        public string origin;
        public string protocol;
    }
    #region variables
    /// <summary>
    /// Both socket infos use ClientConfig.gameServerUrl, or a built-in address when it is null.
    /// They differ only in the subprotocol string, which is what separates the account socket from
    /// the game socket.
    /// </summary>
    private socketInfo mSecureSocketInfo = new socketInfo(new Uri(ClientConfig.gameServerUrl ?? "wss://game-server.example/permia_duels2/v1.0"), string.Empty, "aaa");
    private socketInfo mGameSocketInfo = new socketInfo(new Uri(ClientConfig.gameServerUrl ?? "wss://game-server.example/permia_duels2/v1.0"), string.Empty, "permia_duels2");
    /// <summary>
    /// Written only through setOfflineMode, which tears the connection down or restarts it whenever
    /// the value changes.
    /// </summary>
    private bool mOfflineMode;
    /// <summary>
    /// Maps a server command name to a factory that takes the raw JSON text. The receive handlers
    /// look the command up here after matching it against sent messages. Commands with no entry are
    /// logged and dropped.
    /// </summary>
    private Dictionary<string, Func<string, MessageBase>> mServerMessages = new Dictionary<string, Func<string, MessageBase>>();
    /// <summary>
    /// Pending queues, filled by sendAccountMessage and sendGameMessage and drained one message per
    /// frame by msgProcessing, account messages first.
    /// </summary>
    private List<MessageSerializer> mAccountMessages = new List<MessageSerializer>();
    private List<MessageSerializer> mGameMessages = new List<MessageSerializer>();
    /// <summary>
    /// Messages that expect a reply and whose sender coroutine is still resending. Entries leave on
    /// a matching reply, are moved back to the pending queues by reQueueSentMessages, or are
    /// dropped by resetMsgQueues.
    /// </summary>
    private List<MessageSerializer> mSentAccountMessages = new List<MessageSerializer>();
    private List<MessageSerializer> mSentGameMessages = new List<MessageSerializer>();
    /// <summary>
    /// Counts socket errors in a row on either socket. Any non-empty incoming message sets it back
    /// to 0, and restart clears it. When it passes 5, the error handlers raise a timeout instead of
    /// reopening.
    /// </summary>
    private int socketRetryCount = 0;

    /// <summary>
    /// Set once a gameConfig message arrives and never cleared, so OnPlayerRegistered requests the
    /// config only on the first registration of a run.
    /// </summary>
    private bool configRecv = false;
    /// <summary>
    /// Starts as the config saved by OfflineDataController, so config returns the cached copy until
    /// the server sends a new one.
    /// </summary>
    private ServerMessageGameConfig mConfig;
    private WebSocket mGameSocket;
    private WebSocket mAccountSocket;
    #endregion
    #region public methods / properties
    /// <summary>
    /// Assigning the same value again does nothing, because setOfflineMode only acts on a change.
    /// </summary>
    public bool offlineMode
    {
        get => mOfflineMode;
        set => setOfflineMode(value);
    }
    #endregion

    #region private methods / properties
    /// <summary>
    /// Seconds to wait after each send of a message that expects a reply. There are four entries,
    /// so up to four sends. Starting from repeatCount 0, sends go out at 0, 2, 4 and 7 seconds, and
    /// messageTimeout runs at 10 seconds if no reply has stopped the coroutine.
    /// </summary>
    private float[] defaultWaits = new float[] { 2f, 2f, 3f, 3f };

    /// <summary>
    /// Platform tag sent with account registration. The Windows and macOS editors report the same
    /// tag as an iPhone build, and platforms not listed get "unknown".
    /// </summary>
    private string platform
    {
        get
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return "iosd";
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                return "androidd";
            }
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                return "live";
            }
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return "web";
            }
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "iosd";
            }
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                return "iosd";
            }
            return "unknown";
        }
    }

    /// <summary>
    /// Platform name sent with the config request. As with platform, both editors map to the iPhone
    /// value and platforms not listed give "unknown".
    /// </summary>
    public string offerPlatform
    {
        get
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return "IOS";
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                return "ANDROID";
            }
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                return "W8";
            }
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return "web";
            }
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "IOS";
            }
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                return "IOS";
            }
            return "unknown";
        }
    }

    /// <summary>
    /// Returns "unknown" for every platform.
    /// </summary>
    private string deviceType
    {
        get
        {
            string platform = this.platform;
            return "unknown";
        }
    }

    /// <summary>
    /// Fixed to "en". It goes into account registration, while language goes into the server check
    /// and config requests.
    /// </summary>
    private string locale
    {
        get
        {
            return "en";
        }
    }

    /// <summary>
    /// The application version is sent with the server check, player registration and resume, so
    /// the server can refuse an old client through playerRegistrationFailed.
    /// </summary>
    private string version
    {
        get
        {
            return Application.version;
        }
    }

    private string language
    {
        get
        {
            return "en";
        }
    }

    /// <summary>
    /// A fresh handshake goes Undefined, CheckServer, ServerChecked, RegisterAccount,
    /// AccountRegistered, RegisterPlayer, PlayerRegistered. When an account is already held, it
    /// jumps from Undefined to RegisterPlayer. A resume goes Resume, Resuming, PlayerRegistered.
    /// Error, Offline and Exited are end states that doConnect does not leave by itself.
    /// </summary>
    enum ConnectionStatus
    {
        Undefined = 0,
        CheckServer = 1,
        ServerChecked = 2,
        ConnectingSecure = 3,
        RegisterAccount = 4,
        AccountRegistered = 5,
        ConnectingNormal = 6,
        Resume = 7,
        Resuming = 8,
        RegisterPlayer = 9,
        PlayerRegistered = 10,
        ConnectionClosed = 11,
        Error = 12,
        Offline = 13,
        Exited = 14,
    }
    /// <summary>
    /// Game messages are only written to the socket while this is PlayerRegistered. Sender
    /// coroutines poll it each frame through waitForStatus.
    /// </summary>
    private ConnectionStatus mConnectionStatus;
    #endregion

    /// <summary>
    /// Registers the command factories and subscribes to the server message events this class
    /// reacts to. These must be in place before any socket opens, since replies are routed only
    /// through this table.
    /// </summary>
    void Awake()
    {
        mConfig = OfflineDataController.loadConfig();

        Debug.Log(DateTime.Now + ":ConnectionManager: start");
        mConnectionStatus = ConnectionStatus.Undefined;
        // Dictionary.Add throws on a key that is already present, so each command may appear once.
        // Lookups use the default comparer, so keys must match the server's command names exactly,
        // case included.
        mServerMessages.Add("pingResponse", ServerMessagePingResponse.createMessage);
        mServerMessages.Add("streakInfo", ServerMessageStreakInfo.createMessage);
        mServerMessages.Add("gameFinalized", ServerMessageGameFinalized.createMessage);
        mServerMessages.Add("achievements", ServerMessageAchievements.createMessage);
        mServerMessages.Add("lastSeasonResults", ServerMessageLastSeasonResults.createMessage);
        mServerMessages.Add("newRewards", ServerMessageNewRewards.createMessage);
        mServerMessages.Add("seasonTimeLeft", ServerMessageSeasonTimeLeft.createMessage);
        mServerMessages.Add("claimRewardFailed", ServerMessageRewardClaimFailed.createMessage);
        mServerMessages.Add("rewardClaimed", ServerMessageRewardClaimed.createMessage);
        mServerMessages.Add("inventoryTilesChangeFailed", ServerMessageInventoryTilesChangeFailed.createMessage);
        mServerMessages.Add("ErrorWhichShouldNewerHappen", ServerMessageFatalError.createMessage);
        mServerMessages.Add("illegalMove", ServerMessageIllegalMove.createMessage);
        mServerMessages.Add("nickChangeFailed", ServerMessagePlayerNickChangeFailed.createMessage);
        mServerMessages.Add("accountRegistrationFailed", ServerMessageAccountRegistrationFailed.createMessage);
        mServerMessages.Add("playerRegistrationFailed", ServerMessagePlayerRegistrationFailed.createMessage);
        mServerMessages.Add("matchMakingFailed", ServerMessageMatchMakingFailed.createMessage);
        mServerMessages.Add("gameConfig", ServerMessageGameConfig.createMessage);
        mServerMessages.Add("purchaseFailed", ServerMessagePurchaseFailed.createMessage);
        mServerMessages.Add("PurchaseSuccessful", ServerMessagePurchaseSuccessful.createMessage);
        mServerMessages.Add("timeLeftUnavailable", ServerMessageTimeLeftFailed.createMessage);
        mServerMessages.Add("timeLeft", ServerMessageTimeLeft.createMessage);
        mServerMessages.Add("playerNickRejected", ServerMessagePlayerNickRejected.createMessage);
        mServerMessages.Add("playerNickReserved", ServerMessagePlayerNickReserved.createMessage);
        mServerMessages.Add("nickRules", ServerMessageNickRules.createMessage);
        mServerMessages.Add("rankings", ServerMessageRankings.createMessage);
        mServerMessages.Add("playerAvatarChanged", ServerMessagePlayerAvatarChanged.createMessage);
        mServerMessages.Add("playerNickChanged", ServerMessagePlayerNickChanged.createMessage);
        mServerMessages.Add("playerExitCompleted", ServerMessagePlayerExitCompleted.createMessage);
        mServerMessages.Add("playerData", ServerMessagePlayerData.createMessage);
        mServerMessages.Add("fbFriends", ServerMessageFBFriends.createMessage);
        mServerMessages.Add("friendsInvited", ServerMessageFriendsInvited.createMessage);
        mServerMessages.Add("friendsInviteFailed", ServerMessageFriendsInviteFailed.createMessage);
        mServerMessages.Add("playCampaignFailed", ServerMessagePlayCampaignFailed.createMessage);
        mServerMessages.Add("tutorialInfoSet", ServerMessageKeyValueSaved.createMessage);
        mServerMessages.Add("tutorialInfoSetFailed", ServerMessageKeyValueSaveFailed.createMessage);
        mServerMessages.Add("playCampaignCancelled", ServerMessageCampaignMatchCancelled.createMessage);
        mServerMessages.Add("autoplayEnabled", ServerMessageAutoplayEnabled.createMessage);
        mServerMessages.Add("autoplayDisabled", ServerMessageAutoplayDisabled.createMessage);
        mServerMessages.Add("messageFeedbackSent", ServerMessageFeedbackSent.createMessage);
        mServerMessages.Add("sendFeedbackFailed", ServerMessageFeedbackFailed.createMessage);
        mServerMessages.Add("setMessageShownFailed", ServerMessageSetMessageShownFailed.createMessage);
        mServerMessages.Add("setMessageRemovedFailed", ServerMessageSetMessageRemovedFailed.createMessage);
        mServerMessages.Add("newMailMessages", ServerMessageNewMailMessages.createMessage);
        mServerMessages.Add("campaignDifficulties", ServerMessageCampaignDifficulties.createMessage);
        mServerMessages.Add("onlineFriendCount", ServerMessageOnlineFriendCount.createMessage);
        mServerMessages.Add("currentSpecialOffer", ServerMessageCurrentSpecialOffer.createMessage);
        mServerMessages.Add("emote", ServerMessageEmote.createMessage);
        mServerMessages.Add("serverStatusResponse", ServerMessageServerStatusResponse.createMessage);

        mServerMessages.Add("playerRegistered", ServerMessagePlayerRegistered.createMessage);
        mServerMessages.Add("inventoryTiles", ServerMessageInventoryTiles.createMessage);
        mServerMessages.Add("inventoryTilesChangeOk", ServerMessageInventoryTilesChangeOk.createMessage);
        mServerMessages.Add("gameData", ServerMessageGameData.createMessage);
        mServerMessages.Add("matchMakingEnded", ServerMessageMatchMakingEnded.createMessage);
        mServerMessages.Add("endMatchMakingFailed", ServerMessageEndMatchMakingFailed.createMessage);
        mServerMessages.Add("askForRating", ServerMessageAskForRating.createMessage);
        mServerMessages.Add("profileInfo", ServerMessageProfileInfo.createMessage);

        mServerMessages.Add("accountRegistered", ServerMessageAccountRegistered.createMessage);

        mServerMessages.Add("unitTrained", ServerMessageUnitTrained.createMessage);
        mServerMessages.Add("unitTrainFailed", ServerMessageUnitTrainFailed.createMessage);
        mServerMessages.Add("tokenInventory", ServerMessageTokenInventory.createMessage);
        mServerMessages.Add("resumeConnectionFailed", ServerMessageResumeConnectionFailed.createMessage);
        mServerMessages.Add("resumeConnectionOk", ServerMessageResumeConnectionSuccess.createMessage);
        mServerMessages.Add("resumeConnectionNeeded", ServerMessageResumeConnectionNeeded.createMessage);
        mServerMessages.Add("dailyRewards", ServerMessageDailyRewardsQuestUpdate.createMessage);
        mServerMessages.Add("dailyTokensClaimed", ServerMessageDailyTokenClaimed.createMessage);
        mServerMessages.Add("claimDailyTokensFailed", ServerMessageDailyTokensClaimFailed.createMessage);

        // These events are static, so they outlive this component. OnDestroy and OnApplicationQuit
        // remove the same handlers so that a destroyed manager is not called back.
        ServerMessageServerStatusResponse.onMessage += OnServerChecked;

        ServerMessagePlayerRegistered.onMessage += OnPlayerRegistered;
        ServerMessagePlayerRegistrationFailed.onMessage += onPlayerRegistrationFailed;

        ServerMessageAccountRegistered.onMessage += OnAccountRegistered;
        ServerMessageAccountRegistrationFailed.onMessage += onAccountRegistrationFailed;

        ServerMessageGameConfig.onMessage += OnConfigReceived;

        ServerMessagePlayerExitCompleted.onMessage += OnPlayerExitReceived;

        ServerMessageResumeConnectionFailed.onMessage += resumeFailed;
        ServerMessageResumeConnectionSuccess.onMessage += resumeSuccess;
        ServerMessageResumeConnectionNeeded.onMessage += resumeNeeded;

        ServerMessageFatalError.onMessage += fatalError;
    }

    private PlatformInterface platformInterface;
    /// <summary>
    /// platformInterface receives timeout reports and reply timings from messageTimeout and the two
    /// receive handlers.
    /// </summary>
    void Start()
    {
        platformInterface = Engine.Instance.platformInterface;
    }

    /// <summary>
    /// Only the return to foreground (pauseStatus false) acts. During a match the session is
    /// abandoned and the game returns to the splash scene. Elsewhere the session is resumed with
    /// its queued messages, unless offline mode is on.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("----------------OnApplicationPause--------------- " + pauseStatus);
        if (!pauseStatus)
        {
            // In the Match scene there is no resume. Processing is stopped, queues are cleared,
            // sockets are closed and the status is reset before the splash scene loads.
            if (Engine.Instance.sceneHelper.getCurrentSceneByName() == "Match")
            {
                stopMessageProcessing();
                resetMsgQueues();
                resetState();
                Engine.Instance.sceneHelper.LoadScene("SplashScreen");
            }
            else if (mConnectionStatus != ConnectionStatus.Offline)
            {
                resumeConnection();
            }
        }
    }
    /// <summary>
    /// Sockets stay open, in-flight messages go back to the queues, and Resume makes the next
    /// doConnect send a resume request with the saved access token instead of a full handshake.
    /// </summary>
    void resumeConnection()
    {
        // Passing false keeps the sockets open, so the resume request can reuse the existing game
        // socket when it is still there.
        stopMessageProcessing(false);
        reQueueSentMessages();
        mConnectionStatus = ConnectionStatus.Resume;
        startMessageProcessing();
    }
    /// <summary>
    /// The server asked for a resume, so this does the same as returning from the background.
    /// </summary>
    void resumeNeeded(ServerMessageResumeConnectionNeeded msg)
    {
        resumeConnection();
    }
    /// <summary>
    /// Only a failure during Resuming counts. The saved account is dropped and the status is set to
    /// Undefined, so the restarted processing runs the full handshake from the server check onward.
    /// </summary>
    void resumeFailed(ServerMessageResumeConnectionFailed msg)
    {
        if (mConnectionStatus == ConnectionStatus.Resuming)
        {
            stopMessageProcessing();
            reQueueSentMessages();
            mAccount = null;
            mConnectionStatus = ConnectionStatus.Undefined;
            startMessageProcessing();
        }
    }
    /// <summary>
    /// A resume success ends the resume. This is the same end state OnPlayerRegistered sets for a
    /// resume.
    /// </summary>
    void resumeSuccess(ServerMessageResumeConnectionSuccess msg)
    {
        if (mConnectionStatus == ConnectionStatus.Resuming)
        {
            mConnectionStatus = ConnectionStatus.PlayerRegistered;
        }
    }
    /// <summary>
    /// Detaching the socket handlers before Close keeps the close callbacks from running on this
    /// component while it is being destroyed.
    /// </summary>
    void OnDestroy()
    {
        ServerMessageServerStatusResponse.onMessage -= OnServerChecked;

        ServerMessagePlayerRegistered.onMessage -= OnPlayerRegistered;
        ServerMessagePlayerRegistrationFailed.onMessage -= onPlayerRegistrationFailed;

        ServerMessageAccountRegistered.onMessage -= OnAccountRegistered;
        ServerMessageAccountRegistrationFailed.onMessage -= onAccountRegistrationFailed;

        ServerMessageGameConfig.onMessage -= OnConfigReceived;

        ServerMessagePlayerExitCompleted.onMessage -= OnPlayerExitReceived;

        ServerMessageResumeConnectionFailed.onMessage -= resumeFailed;
        ServerMessageResumeConnectionSuccess.onMessage -= resumeSuccess;
        ServerMessageResumeConnectionNeeded.onMessage -= resumeNeeded;

        ServerMessageFatalError.onMessage -= fatalError;

        if (mGameSocket != null)
        {
            mGameSocket.OnOpen -= OnGameOpen;
            mGameSocket.OnMessage -= OnGameMessageReceived;
            mGameSocket.OnClosed -= OnGameClosed;
            mGameSocket.OnError -= OnGameError;

            mGameSocket.Close();
            mGameSocket = null;
        }
        if (mAccountSocket != null)
        {
            mAccountSocket.OnOpen -= OnAccountOpen;
            mAccountSocket.OnMessage -= OnAccountMessageReceived;
            mAccountSocket.OnClosed -= OnAccountClosed;
            mAccountSocket.OnError -= OnAccountError;

            mAccountSocket.Close();
            mAccountSocket = null;
        }
    }
    /// <summary>
    /// Does the same cleanup as OnDestroy. If both run, the second pass changes nothing: removing a
    /// handler that is not subscribed has no effect, and both sockets are already null.
    /// </summary>
    void OnApplicationQuit()
    {
        ServerMessageServerStatusResponse.onMessage -= OnServerChecked;

        ServerMessagePlayerRegistered.onMessage -= OnPlayerRegistered;
        ServerMessagePlayerRegistrationFailed.onMessage -= onPlayerRegistrationFailed;

        ServerMessageAccountRegistered.onMessage -= OnAccountRegistered;
        ServerMessageAccountRegistrationFailed.onMessage -= onAccountRegistrationFailed;

        ServerMessageGameConfig.onMessage -= OnConfigReceived;

        ServerMessagePlayerExitCompleted.onMessage -= OnPlayerExitReceived;

        ServerMessageResumeConnectionFailed.onMessage -= resumeFailed;
        ServerMessageResumeConnectionSuccess.onMessage -= resumeSuccess;
        ServerMessageResumeConnectionNeeded.onMessage -= resumeNeeded;

        ServerMessageFatalError.onMessage -= fatalError;

        if (mGameSocket != null)
        {
            mGameSocket.OnOpen -= OnGameOpen;
            mGameSocket.OnMessage -= OnGameMessageReceived;
            mGameSocket.OnClosed -= OnGameClosed;
            mGameSocket.OnError -= OnGameError;

            mGameSocket.Close();
            mGameSocket = null;
        }
        if (mAccountSocket != null)
        {
            mAccountSocket.OnOpen -= OnAccountOpen;
            mAccountSocket.OnMessage -= OnAccountMessageReceived;
            mAccountSocket.OnClosed -= OnAccountClosed;
            mAccountSocket.OnError -= OnAccountError;

            mAccountSocket.Close();
            mAccountSocket = null;
        }
    }

    /// <summary>
    /// Two outcomes. For an outdated client, everything stops, the pending queues are dropped and
    /// the game is told the minimum version. For any other cause, in-flight messages are kept, the
    /// account is dropped and the full handshake runs again.
    /// </summary>
    private void onPlayerRegistrationFailed(ServerMessagePlayerRegistrationFailed msg)
    {
        if (msg.cause == "oldClientVersion")
        {
            stopMessageProcessing();
            resetMsgQueues();
            mConnectionStatus = ConnectionStatus.Undefined;
            if (onOldVersion != null && !offlineMode)
            {
                onOldVersion(msg.minimumVersion, msg.clientVersion);
            }
        }
        else
        {
            stopMessageProcessing();
            reQueueSentMessages();
            mAccount = null;
            mConnectionStatus = ConnectionStatus.Undefined;
            startMessageProcessing();
        }
    }

    /// <summary>
    /// Subscribed but empty, so a refused account registration leaves the status as it was.
    /// </summary>
    private void onAccountRegistrationFailed(ServerMessageAccountRegistrationFailed msg)
    {
    }

    /// <summary>
    /// The named account failure cause is treated as a stale account: messages are requeued and the
    /// handshake restarts with a new account. Every other cause ends the connection with a
    /// fatalError event.
    /// </summary>
    private void fatalError(ServerMessageFatalError msg)
    {
        if (msg.cause == "ValmeniaAccountFailure")
        {
            stopMessageProcessing();
            reQueueSentMessages();
            mAccount = null;
            mConnectionStatus = ConnectionStatus.Undefined;
            startMessageProcessing();
        }
        else
        {
            fireOnConnectionError(connectionErrorCode.fatalError);
        }
    }

    /// <summary>
    /// Called by a sender coroutine after its last wait. The timeout is reported, then
    /// fireOnConnectionError stops processing and clears all queues, so one unanswered message
    /// drops every other pending message as well.
    /// </summary>
    public void messageTimeout(MessageSerializer message)
    {
        Debug.Log("-----------------------------messageTimeout--------------------------------- " + message.command);
        platformInterface.BackendTimeout(message);
        fireOnConnectionError(connectionErrorCode.timeout);
    }

    /// <summary>
    /// Runs for any accountRegistered message, not only during the handshake. The status moves
    /// forward only if doConnect is waiting for it.
    /// </summary>
    private void OnAccountRegistered(ServerMessageAccountRegistered msg)
    {
        if (mConnectionStatus == ConnectionStatus.RegisterAccount)
        {
            mConnectionStatus = ConnectionStatus.AccountRegistered;
        }
        if (mAccount == null)
        {
            mAccount = msg;
        }
        else
        {
            // The same token just refreshes the stored account. A different token means the
            // account changed under a running session: messages are requeued and the status goes
            // back to Undefined. Because mAccount is set, the next doConnect skips straight to
            // player registration with the new token.
            if (mAccount.accesToken == msg.accesToken)
            {
                mAccount = msg;
            }
            else
            {
                stopMessageProcessing();
                reQueueSentMessages();
                mAccount = msg;
                mConnectionStatus = ConnectionStatus.Undefined;
                startMessageProcessing();
            }
        }
    }

    /// <summary>
    /// A false serverStatus stops processing and drops all queued messages before raising
    /// onMaintenance. A true one advances the status only while doConnect waits in CheckServer.
    /// </summary>
    private void OnServerChecked(ServerMessageServerStatusResponse message)
    {
        Debug.Log("Server status response: " + message.status);
        if (message.serverStatus)
        {
            if (mConnectionStatus == ConnectionStatus.CheckServer)
            {
                mConnectionStatus = ConnectionStatus.ServerChecked;
            }
        }
        else
        {
            stopMessageProcessing();
            resetMsgQueues();
            mConnectionStatus = ConnectionStatus.Undefined;
            if (onMaintenance != null && !offlineMode)
            {
                onMaintenance(message.text);
            }
        }
    }

    /// <summary>
    /// Config and the campaign difficulties are requested once per run. configRecv stays true through later reconnects.
    /// </summary>
    private void OnPlayerRegistered(ServerMessagePlayerRegistered message)
    {
        // Accepting Resuming as well lets a playerRegistered reply end a resume just as
        // resumeConnectionOk does.
        if (mConnectionStatus == ConnectionStatus.RegisterPlayer || mConnectionStatus == ConnectionStatus.Resuming)
        {
            mConnectionStatus = ConnectionStatus.PlayerRegistered;
            if (!configRecv)
            {
                requestConfig();
                requestCampaignDifficulties();
            }
        }
    }

    /// <summary>
    /// Each config from the server replaces the cached one and is saved, so the next launch starts
    /// from it in Awake.
    /// </summary>
    private void OnConfigReceived(ServerMessageGameConfig message)
    {
        configRecv = true;
        mConfig = message;
        OfflineDataController.saveConfig(mConfig);
    }

    /// <summary>
    /// parallelLogin and resumeConnectionNeeded lead to a resume. Any other cause is a real exit:
    /// everything is torn down, the account is forgotten, and the status becomes Exited, where
    /// doConnect does nothing until something resets it.
    /// </summary>
    private void OnPlayerExitReceived(ServerMessagePlayerExitCompleted message)
    {
        if (message.cause == "parallelLogin" || message.cause == "resumeConnectionNeeded")
        {
            resumeConnection();
        }
        else
        {
            stopMessageProcessing();
            resetMsgQueues();
            resetState();
            mConnectionStatus = ConnectionStatus.Exited;
            mAccount = null;
            if (onPlayerExit != null && !offlineMode)
            {
                onPlayerExit(message.cause);
            }
        }
    }

    /// <summary>
    /// Yields each frame until a server config has arrived in this run, then one more frame. The
    /// cached config loaded in Awake does not count.
    /// </summary>
    public IEnumerator waitForConfig()
    {
        while (!configRecv)
        {
            yield return null;
        }
        yield return null;
    }

    #region matchmaking
    /// <summary>
    /// Removes every start-matchmaking request from both lists and stops its resend coroutine. A
    /// request that has already been written to the socket still reaches the server; only its
    /// retries end.
    /// </summary>
    public void stopWaitingForMatch()
    {
        print("<color=magenta>stopWaitingForMatch</color>");
        mSentGameMessages.RemoveAll(message =>
        {
            if (message is ClientMessageStartMatchmaking)
            {
                if (message.sendCo != null)
                {
                    StopCoroutine(message.sendCo);
                    message.sendCo = null;
                }
                return true;
            }
            return false;
        });
        mGameMessages.RemoveAll(message => { return message is ClientMessageStartMatchmaking; });
    }
    #endregion

    /// <summary>
    /// The last accountRegistered reply. Its access token is used for player registration and
    /// resume. When it is null, doConnect runs the server check and account registration first.
    /// </summary>
    private ServerMessageAccountRegistered mAccount { get; set; }

    /// <summary>
    /// Stops each in-flight message's resend coroutine and appends the message to the end of its
    /// pending queue, behind messages that were never sent. Each keeps its repeatCount, so its
    /// retries pick up where they stopped.
    /// </summary>
    private void reQueueSentMessages()
    {
        foreach (MessageSerializer msg in mSentAccountMessages)
        {
            if (msg.sendCo != null)
            {
                StopCoroutine(msg.sendCo);
                msg.sendCo = null;
            }
            mAccountMessages.Add(msg);
        }
        foreach (MessageSerializer msg in mSentGameMessages)
        {
            if (msg.sendCo != null)
            {
                StopCoroutine(msg.sendCo);
                msg.sendCo = null;
            }
            mGameMessages.Add(msg);
        }
        mSentAccountMessages.Clear();
        mSentGameMessages.Clear();
        // Registration and resume requests are dropped rather than resent, because doConnect
        // builds a new one with the current token and status.
        mAccountMessages.RemoveAll(message => { return message is ClientMessageRegisterAccount; });
        mGameMessages.RemoveAll(message => { return message is ClientMessageRegisterPlayer; });
        mGameMessages.RemoveAll(message => { return message is ClientMessageResumeConnection; });
    }

    #region secure socket functions

    /// <summary>
    /// Any existing account socket is closed first, so each call ends with a newly created socket
    /// object.
    /// </summary>
    void startSecureConnection()
    {
        Debug.Log("ConnectionManager: startSecureConnection");
        if (mAccountSocket != null)
        {
            Debug.Log("Start secure connection - clear old connection");
            closeSecureConnection();
        }
        createSecureConnection();
    }

    void createSecureConnection()
    {
        // Guard against opening a second socket while one is still connecting. It is cleared when
        // this socket opens, errors or is closed.
        if (!accSocketOpening)
        {
            accSocketOpening = true;
            // The socket is stored in mAccountSocket before Open. waitForSocketReady polls it
            // through getSocket until IsOpen turns true.
            mAccountSocket = new BestHTTP.WebSocket.WebSocket(mSecureSocketInfo.uri, mSecureSocketInfo.origin, mSecureSocketInfo.protocol);
            mAccountSocket.OnOpen += OnAccountOpen;
            mAccountSocket.OnMessage += OnAccountMessageReceived;
            mAccountSocket.OnClosed += OnAccountClosed;
            mAccountSocket.OnError += OnAccountError;
            mAccountSocket.Open();
        }
    }

    /// <summary>
    /// Detaching the handlers before Close means OnAccountClosed does not run for a socket this
    /// class closes on purpose. The field is nulled and the opening flag cleared right away, so a
    /// new socket can be created at once.
    /// </summary>
    void closeSecureConnection()
    {
        Debug.Log("ConnectionManager: closeSecureConnection");
        if (mAccountSocket != null)
        {
            var socket = mAccountSocket;
            mAccountSocket = null;
            accSocketOpening = false;
            socket.OnOpen -= OnAccountOpen;
            socket.OnMessage -= OnAccountMessageReceived;
            socket.OnClosed -= OnAccountClosed;
            socket.OnError -= OnAccountError;
            socket.Close();
        }
    }

    #endregion secure socket functions
    #region normal socket functions

    /// <summary>
    /// Mirrors startSecureConnection for the game socket.
    /// </summary>
    void startNormalConnection()
    {
        Debug.Log("ConnectionManager: startNormalConnection");
        if (mGameSocket != null)
        {
            Debug.Log("Start normal connection - clear old connection");
            closeNormalConnection();
        }
        createNormalConnection();
    }

    /// <summary>
    /// Guarded by gameSocketOpening in the same way as the account socket. The flag clears when
    /// this socket opens or errors, or when closeNormalConnection runs.
    /// </summary>
    void createNormalConnection()
    {
        if (!gameSocketOpening)
        {
            gameSocketOpening = true;
            mGameSocket = new BestHTTP.WebSocket.WebSocket(mGameSocketInfo.uri, mGameSocketInfo.origin, mGameSocketInfo.protocol);
            mGameSocket.OnOpen += OnGameOpen;
            mGameSocket.OnMessage += OnGameMessageReceived;
            mGameSocket.OnClosed += OnGameClosed;
            mGameSocket.OnError += OnGameError;
            mGameSocket.Open();
        }
    }

    /// <summary>
    /// Mirrors closeSecureConnection. Because the handlers are removed first, OnGameClosed does not
    /// run, and mConnectionStatus is left as it is.
    /// </summary>
    void closeNormalConnection()
    {
        Debug.Log("ConnectionManager: closeNormalConnection");
        if (mGameSocket != null)
        {
            var socket = mGameSocket;
            mGameSocket = null;
            gameSocketOpening = false;
            socket.OnOpen -= OnGameOpen;
            socket.OnMessage -= OnGameMessageReceived;
            socket.OnClosed -= OnGameClosed;
            socket.OnError -= OnGameError;
            socket.Close();
        }
    }

    #endregion normal socket functions

    #region socket state functions
    /// <summary>
    /// Chooses which socket a sender coroutine uses. Anything other than game is treated as the
    /// account socket.
    /// </summary>
    private enum socketType
    {
        game,
        acc,
    }

    bool isSocketOpen(WebSocket ws)
    {
        if (ws != null)
            return ws.IsOpen;
        return false;
    }

    /// <summary>
    /// May return null when the socket has been closed or failed. Sender coroutines check for that
    /// before sending.
    /// </summary>
    WebSocket getSocket(socketType type)
    {
        switch (type)
        {
            case socketType.game:
                return mGameSocket;
            case socketType.acc:
            default:
                return mAccountSocket;
        }
    }

    /// <summary>
    /// Always creates a new socket, closing an existing one of the same type first.
    /// </summary>
    void openSocket(socketType type)
    {
        switch (type)
        {
            case socketType.game:
                startNormalConnection();
                break;
            case socketType.acc:
            default:
                startSecureConnection();
                break;
        }
    }

    /// <summary>
    /// Polls once per frame. A null socket counts as not open, so if the socket errors and is
    /// reopened, this keeps waiting for the new one. It has no time limit of its own.
    /// </summary>
    IEnumerator waitForSocketReady(socketType type)
    {
        var opened = isSocketOpen(getSocket(type));
        while (!opened)
        {
            yield return null;
            opened = isSocketOpen(getSocket(type));
        }
    }

    #endregion socket state functions

    #region message sending functions

    /// <summary>
    /// Sender used for the handshake messages and the account queue. It opens the target socket on
    /// demand, and for a message that expects a reply it resends on a schedule until the reply
    /// handler stops this coroutine.
    /// </summary>
    IEnumerator sendMessageProcess(socketType type, MessageSerializer message)
    {
        Debug.Log(DateTime.Now + "Start sendMessageProcess:" + message.command);
        message.SendStartTime = DateTime.Now;
        if (message.expectsResponse())
        {
            float[] waits = defaultWaits;
            if (message.repeatWaitsOverreride != null)
            {
                waits = message.repeatWaitsOverreride;
            }
            // Starting at repeatCount lets a requeued message continue its schedule. With the
            // default waits, a message requeued after its third send (repeatCount 2) starts again
            // at i = 2, so it gets two more sends followed by waits of 3 and 3 seconds.
            for (int i = message.repeatCount; i < waits.Length; i++)
            {
                // Only a null socket triggers a reopen. A socket that exists but is still
                // connecting is used as it is.
                if (getSocket(type) == null)
                {
                    openSocket(type);
                    yield return waitForSocketReady(type);
                }
                Debug.Log(DateTime.Now + ":Send message to server: " + message.command);
                getSocket(type).Send(message.serializedMessage);
                // repeatCount is written after the send, so it holds the index of the last attempt
                // made, not the number of the next one.
                message.repeatCount = i;
                yield return new WaitForSeconds(waits[i]);
            }
            // Reached only if no reply stopped this coroutine during the last wait.
            messageTimeout(message);
        }
        else
        {
            // A message with no expected reply is written once and never tracked, so it cannot be
            // requeued or timed out.
            if (getSocket(type) == null)
            {
                openSocket(type);
                yield return waitForSocketReady(type);
            }
            Debug.Log(DateTime.Now + ":Send game message to server: " + message.command);
            getSocket(type).Send(message.serializedMessage);
        }
    }

    /// <summary>
    /// Sender for the game queue. Unlike sendMessageProcess, it does not open the socket itself; it
    /// makes sure the player is registered first, which brings up the game socket through
    /// doConnect.
    /// </summary>
    IEnumerator sendGameMessageProcess(MessageSerializer message)
    {
        Debug.Log(DateTime.Now + "Start sendGameMessageProcess:" + message.command);
        if (message.expectsResponse())
        {
            float[] waits = defaultWaits;
            if (message.repeatWaitsOverreride != null)
            {
                waits = message.repeatWaitsOverreride;
            }
            for (int i = message.repeatCount; i < waits.Length; i++)
            {
                // doConnect only acts in Undefined or Resume. In any other status it returns at
                // once, and this coroutine simply waits until something sets PlayerRegistered. In
                // Error, Offline or Exited that can take until a restart.
                if (mConnectionStatus != ConnectionStatus.PlayerRegistered)
                {
                    yield return doConnect();
                    yield return waitForStatus(ConnectionStatus.PlayerRegistered);
                }
                Debug.Log(DateTime.Now + ":Send message to server: " + message.serializedMessage);
                mGameSocket.Send(message.serializedMessage);
                message.repeatCount = i;
                yield return new WaitForSeconds(waits[i]);
            }
            messageTimeout(message);
        }
        else
        {
            if (mConnectionStatus != ConnectionStatus.PlayerRegistered)
            {
                yield return doConnect();
                yield return waitForStatus(ConnectionStatus.PlayerRegistered);
            }
            Debug.Log(DateTime.Now + ":Send game message to server: " + message.serializedMessage);
            mGameSocket.Send(message.serializedMessage);
        }
    }

    /// <summary>
    /// Polls mConnectionStatus once per frame with no time limit. Any timeout comes from the resend
    /// schedule of the message that is awaited.
    /// </summary>
    IEnumerator waitForStatus(ConnectionStatus status)
    {
        Debug.Log("waitForStatus:" + status);
        while (mConnectionStatus != status)
        {
            yield return null;
        }
        Debug.Log("waitForStatus END:" + status);
    }

    /// <summary>
    /// Runs the handshake that matches the current status and returns once the player is
    /// registered. It starts each handshake message on its own sender coroutine and then only
    /// watches mConnectionStatus, which the reply handlers move forward.
    /// </summary>
    IEnumerator doConnect()
    {
        // A full handshake needs Undefined. Only the server check and account registration are
        // skipped when an account is already held, and player registration always runs.
        if (mConnectionStatus == ConnectionStatus.Undefined)
        {
            if (mAccount == null)
            {
                mConnectionStatus = ConnectionStatus.CheckServer;

                // The server check goes over the game socket. OnServerChecked moves the status to
                // ServerChecked, or tears everything down for maintenance, which also stops this
                // coroutine.
                MessageSerializer checkserverMessage = new ClientMessageCheckServerStatus(language, version);
                checkserverMessage.serializeMessage();
                if (checkserverMessage.expectsResponse())
                {
                    mSentGameMessages.Add(checkserverMessage);
                }
                checkserverMessage.sendCo = StartCoroutine(sendMessageProcess(socketType.game, checkserverMessage));
                yield return waitForStatus(ConnectionStatus.ServerChecked);

                // The socket used for the check is closed here, so the later player registration
                // opens a new game socket through sendMessageProcess.
                closeNormalConnection();
                mConnectionStatus = ConnectionStatus.RegisterAccount;

                // The device ID, platform, device type and locale identify this install to the
                // server. The reply is handled by OnAccountRegistered.
                MessageSerializer regAccMessage = new ClientMessageRegisterAccount(
                   SystemInfo.deviceUniqueIdentifier,
                   platform,
                   string.Empty,
                   deviceType,
                   locale);
                regAccMessage.serializeMessage();
                if (regAccMessage.expectsResponse())
                {
                    mSentAccountMessages.Add(regAccMessage);
                }
                regAccMessage.sendCo = StartCoroutine(sendMessageProcess(socketType.acc, regAccMessage));
                yield return waitForStatus(ConnectionStatus.AccountRegistered);

                // The account socket is only needed for registration and is closed as soon as it
                // succeeds.
                closeSecureConnection();
            }
            // From here mAccount is never null, because it was either held already or set by
            // OnAccountRegistered before AccountRegistered was reached.
            mConnectionStatus = ConnectionStatus.RegisterPlayer;

            MessageSerializer regPlayerMessage = new ClientMessageRegisterPlayer(
                mAccount.accesToken,
                version);
            regPlayerMessage.serializeMessage();
            if (regPlayerMessage.expectsResponse())
            {
                mSentGameMessages.Add(regPlayerMessage);
            }
            regPlayerMessage.sendCo = StartCoroutine(sendMessageProcess(socketType.game, regPlayerMessage));
            yield return waitForStatus(ConnectionStatus.PlayerRegistered);
        }
        else
        {
            // A Resume with no account cannot be resumed, so it becomes a full handshake. The
            // processing coroutine, which may be the one running this code, is restarted from
            // Undefined.
            if (mConnectionStatus == ConnectionStatus.Resume)
            {
                if (mAccount == null)
                {
                    stopMessageProcessing();
                    reQueueSentMessages();
                    mConnectionStatus = ConnectionStatus.Undefined;
                    startMessageProcessing();
                }
                else
                {
                    mConnectionStatus = ConnectionStatus.Resuming;

                    MessageSerializer resumeMessage = new ClientMessageResumeConnection(
                    mAccount.accesToken,
                    version);
                    resumeMessage.serializeMessage();
                    if (resumeMessage.expectsResponse())
                    {
                        mSentGameMessages.Add(resumeMessage);
                    }
                    resumeMessage.sendCo = StartCoroutine(sendMessageProcess(socketType.game, resumeMessage));
                    yield return waitForStatus(ConnectionStatus.PlayerRegistered);
                }
            }
        }
    }

    /// <summary>
    /// Runs as a single coroutine held in mMessageProcessingCo. It finishes the handshake first,
    /// then each frame starts a sender for at most one queued message.
    /// </summary>
    IEnumerator msgProcessing()
    {
        yield return doConnect();

        while (true)
        {
            // The account queue has priority. With two account messages and three game messages
            // pending, the account ones start in the first two frames and the game ones in the
            // next three.
            if (mAccountMessages.Count > 0)
            {
                MessageSerializer message = mAccountMessages[0];
                mAccountMessages.RemoveAt(0);
                Debug.Log(DateTime.Now + ":Send game message to server: " + message.serializedMessage);
                if (message.expectsResponse())
                {
                    mSentAccountMessages.Add(message);
                }
                message.sendCo = StartCoroutine(sendMessageProcess(socketType.acc, message));
            }
            else
            {
                if (mGameMessages.Count > 0)
                {
                    MessageSerializer message = mGameMessages[0];
                    mGameMessages.RemoveAt(0);
                    Debug.Log(DateTime.Now + ":Send game message to server: " + message.serializedMessage);
                    if (message.expectsResponse())
                    {
                        mSentGameMessages.Add(message);
                    }
                    message.sendCo = StartCoroutine(sendGameMessageProcess(message));
                }
            }
            // Yielding every frame spaces out the starts. The loop never ends by itself and is
            // only stopped through stopMessageProcessing.
            yield return null;
        }
    }
    #endregion message sending functions

    /// <summary>
    /// Non-null while the processing coroutine runs. This is what keeps startMessageProcessing from
    /// starting a second copy.
    /// </summary>
    Coroutine mMessageProcessingCo;

    /// <summary>
    /// Called after every enqueue. It does nothing while processing already runs, and the running
    /// loop picks up the new message.
    /// </summary>
    private void startMessageProcessing()
    {
        if (mMessageProcessingCo == null)
        {
            mMessageProcessingCo = StartCoroutine(msgProcessing());
        }
    }

    /// <summary>
    /// Stops only the processing loop. Sender coroutines already started for individual messages
    /// keep running unless the caller also runs reQueueSentMessages or resetMsgQueues. With
    /// closeCons true, both sockets are closed as well.
    /// </summary>
    private void stopMessageProcessing(bool closeCons = true)
    {
        if (mMessageProcessingCo != null)
        {
            StopCoroutine(mMessageProcessingCo);
            mMessageProcessingCo = null;
        }

        if (closeCons)
        {
            if (mAccountSocket != null)
            {
                closeSecureConnection();
            }
            if (mGameSocket != null)
            {
                closeNormalConnection();
            }
        }
    }
    #region game websocket functions
    /// <summary>
    /// The identity check ignores callbacks from a socket that has since been replaced.
    /// </summary>
    private void OnAccountOpen(WebSocket ws)
    {
        Debug.Log(string.Format("-Acc WebSocket Open!\n"));
        if (ws == mAccountSocket)
        {
            accSocketOpening = false;
        }
    }
    /// <summary>
    /// Each flag is true from the moment a socket is created until it opens, errors or is closed
    /// through the close helpers. While true, the matching create call does nothing.
    /// </summary>
    bool accSocketOpening = false;
    bool gameSocketOpening = false;
    /// <summary>
    /// Every account reply stops the resend coroutines of all sent account messages that expect its
    /// command and reports their response time. Only then is the reply passed to its factory.
    /// </summary>
    private void OnAccountMessageReceived(WebSocket ws, string messageFromServer)
    {
        Debug.Log(DateTime.Now + ":Received account message");
        if (!string.IsNullOrEmpty(messageFromServer))
        {
            // Any real message counts as proof the connection works, so the socket error budget
            // starts over.
            socketRetryCount = 0;
            MessageHelper message = JsonFx.Json.JsonReader.Deserialize<MessageHelper>(messageFromServer);
            Debug.Log("Received:" + message.command);
            var answered = mSentAccountMessages.FindAll(m => { return m.expectedResponseFound(message.command); });
            foreach (var sent in answered)
            {
                Debug.Log("Sent message found for " + sent.command);
                if (sent.sendCo != null)
                {
                    StopCoroutine(sent.sendCo);
                    sent.sendCo = null;
                }
                platformInterface.BackendResponseTime(sent);
            }
            // Removal uses the same predicate as the FindAll above, so exactly the answered
            // messages leave the sent list.
            int found = mSentAccountMessages.RemoveAll(m => { return m.expectedResponseFound(message.command); });
            if (mServerMessages.ContainsKey(message.command))
            {
                Debug.Log("Sent message removed from list " + found + " " + message.command);
                // The factory receives the full raw JSON. The MessageHelper parse above is only
                // used to read the command name.
                mServerMessages[message.command](messageFromServer);
            }
            else
            {
                Debug.Log("ConnectionManager: account: No handler for message " + message.command);
            }
        }
        else
        {
            Debug.Log("ConnectionManager: account: Empty or null message");
        }
    }

    /// <summary>
    /// A close clears the account socket field and leaves the status alone, since the account
    /// socket is only used during account registration.
    /// </summary>
    private void OnAccountClosed(WebSocket ws, UInt16 code, string message)
    {
        Debug.Log(string.Format("-Acc WebSocket closed! Code: {0} Message: {1}\n", code, message));
        ws.OnOpen -= OnAccountOpen;
        ws.OnMessage -= OnAccountMessageReceived;
        ws.OnClosed -= OnAccountClosed;
        ws.OnError -= OnAccountError;
        if (ws == mAccountSocket)
        {
            Debug.Log("ws == mAccountSocket");
            mAccountSocket = null;
        }
    }

    /// <summary>
    /// The HTTP response may be missing when no connection was made, and the exception may be null,
    /// so the log falls back to whatever detail exists.
    /// </summary>
    private void OnAccountError(WebSocket ws, Exception ex)
    {
        string errorMsg = string.Empty;
        if (ws.InternalRequest.Response != null)
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);

        Debug.Log(string.Format("-An error occured: {0}\n", (ex != null ? ex.Message : "Unknown Error " + errorMsg)));
        ws.OnOpen -= OnAccountOpen;
        ws.OnMessage -= OnAccountMessageReceived;
        ws.OnClosed -= OnAccountClosed;
        ws.OnError -= OnAccountError;
        ws.Close();
        if (ws == mAccountSocket)
        {
            accSocketOpening = false;
            mAccountSocket = null;
        }
        // Account and game errors share this counter. The sixth error in a row with no message
        // between them raises a timeout; before that, each error reopens the socket right away.
        socketRetryCount++;
        if (socketRetryCount > 5)
        {
            fireOnConnectionError(connectionErrorCode.timeout);
        }
        else
        {
            openSocket(socketType.acc);
        }
    }
    /// <summary>
    /// Clears the opening flag only for the current socket, as OnAccountOpen does.
    /// </summary>
    private void OnGameOpen(WebSocket ws)
    {
        Debug.Log(string.Format("- Game WebSocket Open!\n"));
        if (ws == mGameSocket)
        {
            gameSocketOpening = false;
        }
    }

    /// <summary>
    /// Same matching and dispatch as OnAccountMessageReceived, against the game sent list, with one
    /// exception for ping messages.
    /// </summary>
    private void OnGameMessageReceived(WebSocket ws, string messageFromServer)
    {
        Debug.Log(DateTime.Now + ":Received:" + messageFromServer);
        if (!string.IsNullOrEmpty(messageFromServer))
        {
            socketRetryCount = 0;
            MessageHelper message = JsonFx.Json.JsonReader.Deserialize<MessageHelper>(messageFromServer);
            Debug.Log("Received: ( " + message.command + " )" + JsonHelper.FormatJson(messageFromServer));
            // Any incoming game message stops the resend coroutine of every pending ping and
            // counts as its response, whatever the command.
            var answered = mSentGameMessages.FindAll(m => { return m.expectedResponseFound(message.command) || (m is ClientMessagePing); });
            foreach (var sent in answered)
            {
                Debug.Log("Sent message found for " + sent.command);
                if (sent.sendCo != null)
                {
                    StopCoroutine(sent.sendCo);
                    sent.sendCo = null;
                }
                platformInterface.BackendResponseTime(sent);
            }
            // Removal checks only the expected response, so a ping whose reply has not come stays
            // in the sent list after its coroutine was stopped above.
            int found = mSentGameMessages.RemoveAll(m => { return m.expectedResponseFound(message.command); });
            if (mServerMessages.ContainsKey(message.command))
            {
                Debug.Log("Sent message removed from list " + found + " " + message.command + " msgFunc:" + mServerMessages[message.command]);
                mServerMessages[message.command](messageFromServer);
            }
            else
            {
                Debug.Log("ConnectionManager: game: No handler for message " + message.command);
            }
        }
        else
        {
            Debug.Log("ConnectionManager: game: Empty or null message");
        }
    }

    /// <summary>
    /// Closing the current game socket also drops the registration, so the next sender that checks
    /// sees Undefined and runs the handshake again. Sockets closed through closeNormalConnection
    /// never get here, because their handlers are already removed.
    /// </summary>
    private void OnGameClosed(WebSocket ws, UInt16 code, string message)
    {
        Debug.Log(string.Format("-Game WebSocket closed! Code: {0} Message: {1}\n", code, message));
        ws.OnOpen -= OnGameOpen;
        ws.OnMessage -= OnGameMessageReceived;
        ws.OnClosed -= OnGameClosed;
        ws.OnError -= OnGameError;
        if (ws == mGameSocket)
        {
            Debug.Log("ws == mGameSocket");
            mGameSocket = null;
            mConnectionStatus = ConnectionStatus.Undefined;
        }
    }

    /// <summary>
    /// Same retry rules as OnAccountError. The socket is reopened through openSocket directly, so
    /// player registration is redone only when a sender finds the status is no longer
    /// PlayerRegistered.
    /// </summary>
    private void OnGameError(WebSocket ws, Exception ex)
    {
        string errorMsg = string.Empty;
        if (ws.InternalRequest.Response != null)
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);

        Debug.Log(string.Format("-An error occured: {0}\n", (ex != null ? ex.Message : "Unknown Error " + errorMsg)));
        ws.OnOpen -= OnGameOpen;
        ws.OnMessage -= OnGameMessageReceived;
        ws.OnClosed -= OnGameClosed;
        ws.OnError -= OnGameError;
        ws.Close();
        if (ws == mGameSocket)
        {
            gameSocketOpening = false;
            mGameSocket = null;
            // As on a close, the player is registered on no socket now; a handshake step keeps its status.
            if (mConnectionStatus == ConnectionStatus.PlayerRegistered)
                mConnectionStatus = ConnectionStatus.Undefined;
        }
        socketRetryCount++;
        if (socketRetryCount > 5)
        {
            fireOnConnectionError(connectionErrorCode.timeout);
        }
        else
        {
            openSocket(socketType.game);
        }
    }
    #endregion game websocket functions

    #region public messaging interface
    /// <summary>
    /// Choosing this overload is what puts the message at the head of the queue; the bool value is
    /// not read. The message is serialized here once, and every resend reuses that text.
    /// </summary>
    public void sendAccountMessage(MessageSerializer message, bool beginningOfQueue)
    {
        message.serializeMessage();
        mAccountMessages.Insert(0, message);
        startMessageProcessing();
    }

    /// <summary>
    /// Appends to the tail of the account queue, so account messages go out in the order they were
    /// sent.
    /// </summary>
    public void sendAccountMessage(MessageSerializer message)
    {
        message.serializeMessage();
        mAccountMessages.Add(message);
        startMessageProcessing();
    }

    /// <summary>
    /// As with the account overload, any call to this one inserts at the front whatever the flag
    /// says.
    /// </summary>
    public void sendGameMessage(MessageSerializer message, bool beginningOfQueue)
    {
        message.serializeMessage();
        mGameMessages.Insert(0, message);
        startMessageProcessing();
    }

    /// <summary>
    /// All the request helpers below go through this overload, so their messages are sent in call
    /// order once the player is registered.
    /// </summary>
    public void sendGameMessage(MessageSerializer message)
    {
        message.serializeMessage();
        mGameMessages.Add(message);
        startMessageProcessing();
    }


    // Inventory & Deck functions

    public void requestInventory()
    {
        sendGameMessage(new ClientMessageRequestInventoryTiles());
    }

    public void requestTokenInventory()
    {
        sendGameMessage(new ClientMessageRequestTokenInventory());
    }

    public void updateDeck(string[] pTileIds)
    {
        sendGameMessage(new ClientMessageInventoryTilesChanged(pTileIds));
    }

    /// <summary>
    /// A start-matchmaking request that is still queued or resending can be taken back with
    /// stopWaitingForMatch.
    /// </summary>
    public void startMatchmaking()
    {
        sendGameMessage(new ClientMessageStartMatchmaking());
    }
    public void stopMatchmaking()
    {
        sendGameMessage(new ClientMessageStopMatchmaking());
    }

    public void playUnit(string unitId, string boardHexId)
    {
        sendGameMessage(new ClientMessagePlayUnit(unitId, boardHexId));
    }

    public void setNickname(string nickname)
    {
        sendGameMessage(new ClientMessageSetNickname(nickname));
    }

    public void setAvatar(string avatarId)
    {
        sendGameMessage(new ClientMessageSetAvatar(avatarId));
    }

    public void requestRankings()
    {
        sendGameMessage(new ClientMessageRequestRankings());
    }

    public void forfeit()
    {
        sendGameMessage(new ClientMessageForfeit());
    }

    public void requestNickRules()
    {
        sendGameMessage(new ClientMessageRequestNickRules());
    }

    public void verifyNickname(string nickname)
    {
        sendGameMessage(new ClientMessageReservePlayerNick(nickname));
    }

    public void sendFeedback(string title, string text)
    {
        sendGameMessage(new ClientMessageSendFeedback(title, text));
    }

    public void setMessageShown(string messageId)
    {
        sendGameMessage(new ClientMessageSetMessageShown(messageId));
    }

    public void setMessageRemoved(string messageId)
    {
        sendGameMessage(new ClientMessageSetMessageRemoved(messageId));
    }

    public void synchMatchTimeWithServer()
    {
        sendGameMessage(new ClientMessageSynchMatchTime());
    }

    /**
     * productId: productid from product master ( bought product )
     * price: product price,
     * priceType: price type ( qual, coins, abilityPoints or a craft token type )
     * receipt: for IAP it is the receipt of the purchase, otherwise null
     */
    public void buyProduct(string productId, uint price, string priceType, IAPBaseReceipt receipt, string receiptId)
    {
        Debug.Log("-----buyProduct------");
        PlayerController playerController = Engine.Instance.playerController;
        // Without a loaded player there is no buyCounter to send, so the purchase is dropped
        // without telling the server.
        if (playerController.player == null)
        {
            Debug.Log("-----buyProduct---No player---");
            return;
        }
        // Exactly one of the seven price slots receives the price, chosen by exact match on
        // priceType. For example, priceType "coins" with price 50 sends coinsPrice 50 and zeros in
        // the rest. A priceType not listed sends all zeros.
        uint qualPrice = 0, coinsPrice = 0, abilityPointsPrice = 0;
        uint ctComPrice = 0, ctUncPrice = 0, ctRarePrice = 0, ctEpicPrice = 0;

        if (priceType == "qual")
        {
            qualPrice = price;
        }

        if (priceType == "coins")
        {
            coinsPrice = price;
        }

        if (priceType == "abilityPoints")
        {
            abilityPointsPrice = price;
        }

        if (priceType == "ctCom")
        {
            ctComPrice = price;
        }

        if (priceType == "ctUnc")
        {
            ctUncPrice = price;
        }

        if (priceType == "ctRare")
        {
            ctRarePrice = price;
        }

        if (priceType == "ctEpic")
        {
            ctEpicPrice = price;
        }

        // A null receipt ID becomes an empty string before it is serialized, whereas a null
        // receipt object is passed through as it is.
        if (receiptId == null)
        {
            receiptId = string.Empty;
        }


        sendGameMessage(new ClientMessageBuyProduct(productId, playerController.buyCounter, qualPrice, coinsPrice, abilityPointsPrice, ctComPrice, ctUncPrice, ctRarePrice, ctEpicPrice, receipt, receiptId));
    }

    /// <summary>
    /// Sent automatically after the first player registration of a run, and the reply is handled by
    /// OnConfigReceived.
    /// </summary>
    public void requestConfig()
    {
        sendGameMessage(new ClientMessageRequestConfig(language, offerPlatform));
    }

    public void requestSeasonTimeLeft()
    {
        sendGameMessage(new ClientMessageRequestSeasonTimeLeft());
    }

    public void requestPlayerData()
    {
        sendGameMessage(new ClientMessageRequestPlayerData());
    }

    public void finalizeGame()
    {
        sendGameMessage(new ClientMessageFinalizeGame());
    }

    public void claimReward(string rewardId, uint level, string league)
    {
        // A null league becomes an empty string before it is serialized. addReward passes its
        // league unchanged.
        if (league == null)
        {
            league = string.Empty;
        }

        sendGameMessage(new ClientMessageClaimReward(rewardId, level, league));
    }

    public void claimDailyToken(string tokenId)
    {
        sendGameMessage(new ClienClaimDailyToken(tokenId));
    }

    public void addReward(string rewardId, uint level, string league)
    {
        sendGameMessage(new ClientMessageAddReward(rewardId, level, league));
    }

    public void requestLastSeasonResults()
    {
        sendGameMessage(new ClientMessageRequestLastSeasonResults());
    }

    public void requestAchievements()
    {
        sendGameMessage(new ClientMessageRequestAchievements());
    }

    public void notificationShown(string advertId)
    {
        sendGameMessage(new ClientMessageAdvertShown(advertId));
    }

    public void requestStreakInfo()
    {
        sendGameMessage(new ClientMessageRequestStreakInfo());
    }

    /// <summary>
    /// Pings get special treatment on receipt: any incoming game message ends their resend
    /// schedule.
    /// </summary>
    public void ping()
    {
        sendGameMessage(new ClientMessagePing());
    }

    public void removeAdvert(string advertId)
    {
        sendGameMessage(new ClientMessageRemoveAdvert(advertId));
    }

    public void requestProfileInfo(string playerId)
    {
        sendGameMessage(new ClientMessageRequestProfileInfo(playerId));
    }

    public void requestFBFriends(string[] idList, string ownId)
    {
        sendGameMessage(new ClientMessageRequestFBFriends(idList, ownId));
    }

    public void setTermsRead()
    {
        sendGameMessage(new ClientMessageTermsRead());
    }

    public void friendsInvited(string[] inviteIds, string type)
    {
        sendGameMessage(new ClientMessageFriendsInvited(inviteIds, type));
    }

    public void playCampaign(string campaignId)
    {
        sendGameMessage(new ClientMessagePlayCampaign(campaignId));
    }

    public void saveKeyValue(string key, string value)
    {
        sendGameMessage(new ClientMessageSaveKeyValue(key, value));
    }

    public void cancelCampaignMatch()
    {
        sendGameMessage(new ClientMessageCancelCampaignMatch());
    }

    public void enableAutoplay()
    {
        sendGameMessage(new ClientMessageEnableAutoplay());
    }

    public void disableAutoplay()
    {
        sendGameMessage(new ClientMessageDisableAutoplay());
    }

    public void requestCampaignDifficulties()
    {
        sendGameMessage(new ClientMessageRequestCampaignDifficulties());
    }

    public void requestOnlineFriendsCount()
    {
        sendGameMessage(new ClientMessageRequestOnlineFriendCount());
    }

    public void requestCurrentSpecialOffer()
    {
        sendGameMessage(new ClientMessageRequestCurrentSpecialOffer());
    }

    public void requestChangeQuest(string questId)
    {
        sendGameMessage(new ClientMessageRequestChangeQuest(questId));
    }

    public void ratingAsked(string result)
    {
        sendGameMessage(new ClientMessageRatingAsked(result));
    }

    public void sendEmote(string emoteId)
    {
        sendGameMessage(new ClientMessageSendEmote(emoteId));
    }

    public void sendTrainUnit(string tileId, string[] sacrificeTileIds, int coinCost, UnitPowers directionPriority)
    {
        sendGameMessage(new ClientMessageTrainUnit(tileId, sacrificeTileIds, coinCost, directionPriority));
    }
    #endregion

    /// <summary>
    /// Everything is dropped: pending and in-flight messages, both sockets and the account session
    /// state. Error is set after resetState, so the status ends as Error rather than Undefined, and
    /// doConnect does nothing from there until a restart.
    /// </summary>
    private void fireOnConnectionError(connectionErrorCode code)
    {
        stopMessageProcessing();
        resetMsgQueues();
        resetState();
        mConnectionStatus = ConnectionStatus.Error;
        if (onConnectionError != null && !offlineMode)
        {
            onConnectionError(code);
        }
    }

    /// <summary>
    /// Turning offline mode on leaves the status at Offline. OnApplicationPause checks for it and
    /// skips resuming, and the public events stay silent. Turning it off runs a full restart with a
    /// fresh account.
    /// </summary>
    public void setOfflineMode(bool enabled)
    {
        if (mOfflineMode != enabled)
        {
            mOfflineMode = enabled;
            if (enabled)
            {
                stopMessageProcessing();
                resetMsgQueues();
                resetState();
                mConnectionStatus = ConnectionStatus.Offline;
            }
            else
            {
                restart();
            }
        }
    }

    /// <summary>
    /// Closes both sockets through the helpers, so no close callbacks run, and sets Undefined. It
    /// does not touch queues, the account or the processing coroutine.
    /// </summary>
    public void resetState()
    {
        Debug.Log("ConnectionManager: resetState");
        if (mAccountSocket != null)
        {
            closeSecureConnection();
        }
        if (mGameSocket != null)
        {
            closeNormalConnection();
        }
        mConnectionStatus = ConnectionStatus.Undefined;
    }

    /// <summary>
    /// Stops every in-flight message's resend coroutine before clearing, so no sender is left
    /// running for a message that is no longer tracked.
    /// </summary>
    public void resetMsgQueues()
    {
        Debug.Log("ConnectionManager: resetMsgQueues");
        foreach (MessageSerializer msg in mSentAccountMessages)
        {
            if (msg.sendCo != null)
            {
                StopCoroutine(msg.sendCo);
                msg.sendCo = null;
            }
        }
        foreach (MessageSerializer msg in mSentGameMessages)
        {
            if (msg.sendCo != null)
            {
                StopCoroutine(msg.sendCo);
                msg.sendCo = null;
            }
        }
        mAccountMessages.Clear();
        mGameMessages.Clear();
        mSentAccountMessages.Clear();
        mSentGameMessages.Clear();
    }

    /// <summary>
    /// Full reset. A running sender is stopped and the retry budget and account are cleared, so the
    /// next doConnect runs the server check and account registration again.
    /// </summary>
    public void restart()
    {
        Debug.Log("ConnectionManager: restart");
        socketRetryCount = 0;
        mAccount = null;
        stopMessageProcessing();
        resetMsgQueues();
        resetState();
        // Starting processing with empty queues still runs the handshake right away through
        // doConnect.
        startMessageProcessing();
    }

    /// <summary>
    /// Returns the cached config until the server sends one; use waitForConfig to wait for the
    /// server copy.
    /// </summary>
    public ServerMessageGameConfig config
    {
        get
        {
            return mConfig;
        }
    }
}
