/*
 * The first access to Instance finds or creates a single persistent engine, which adds the
 * controller components to its GameObject and listens to the connection manager's error, exit,
 * old-version and maintenance events. Each of these events opens at most one dialog of its kind;
 * the dialog's buttons return to the splash screen or, when offline data exists, switch to offline
 * play. The engine also owns the current match controller, replacing it on each new match, and
 * runs timers as coroutines on itself. After it is destroyed or the application quits, Instance
 * returns null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Events;
using System;

public class Engine : MonoBehaviour
{
  /// <summary>
  /// Set only through setSplashScreenStarted; until then, checkIfSplashscreenStarted keeps sending
  /// the game to the splash scene.
  /// </summary>
  private bool mSplashScreenStarted;

  public SceneHelper sceneHelper;

  // the scripts that act as controllers - they take care of their isolated responsibilities
  // and communicate with each other when needed
  private ConnectionManager mConnection;
  private DeckEditorController mDeckEditorController;
  private AbilityController mAbilityController;
  private ShopController mShopController;
  private PlayerController mPlayerController;
  private DailyRewardsController mDailyRewardsController;
  private MatchController mMatchController;
  private MailController mMailController;
  private PlatformInterface mPlatformInterface;
  private CampaignController mCampaignController;

  /// <summary>
  /// There is one flag per dialog kind, and each is cleared only by that dialog's button actions.
  /// While a dialog is open, repeated events of its kind add no second dialog.
  /// </summary>
  private bool conErrDialogShown;
  private bool playerExitDialogShown;
  private bool oldVersionDialogShown;
  private bool maintenanceDialogShown;

  /// <summary>
  /// Static so that it outlives the destroyed instance; nothing here resets it to false.
  /// </summary>
  private static bool applicationIsQuitting = false;

  // getters + setters for controllers
  public ConnectionManager connection { get{ return mConnection; } }
  public DeckEditorController deckEditorController { get{ return mDeckEditorController; } }
  public AbilityController abilityController { get{ return mAbilityController; } }
  public ShopController shopController { get{ return mShopController; } }
  public PlayerController playerController { get{ return mPlayerController; } }
  public DailyRewardsController dailyRewardsController { get{ return mDailyRewardsController; } }
  public MatchController matchController { get{ return mMatchController; } }
  public MailController mailController { get { return mMailController; } }
  public PlatformInterface platformInterface { get { return mPlatformInterface; } }
  public CampaignController campaignController { get { return mCampaignController; } }

  /// <summary>
  /// Assigned only inside Instance, never in Awake.
  /// </summary>
  private static Engine mEngine;

  // returns the singleton instance of this engine object
  public static Engine Instance
  {
    get
    {
      // Without this guard, a destroyed engine compares equal to null during shutdown, and a fresh
      // engine object would be created.
      if ( applicationIsQuitting )
      {
        return null;
      }

      if ( mEngine == null )
      {
        // Prefers an engine already placed in a scene; either one runs initialize.
        mEngine = FindObjectOfType<Engine>();

        if ( mEngine == null )
        {
          GameObject obj = new GameObject();
          obj.name = "GameEngine";
          // AddComponent runs Awake immediately while mEngine is still null, so the new engine is
          // not destroyed as a duplicate.
          mEngine = obj.AddComponent<Engine>();
        }
        // initialize runs only here, once for whichever engine becomes the singleton.
        mEngine.initialize();
      }

      return mEngine;
    }
  }


  private void initialize()
  {
    Debug.Log("Engine.initialize");

    // Every controller is added to the engine's own GameObject, so the controllers last exactly as
    // long as that object.
    mConnection = gameObject.AddComponent<ConnectionManager>();
    mPlatformInterface = gameObject.AddComponent<PlatformInterface>();
    mPlayerController = gameObject.AddComponent<PlayerController>();
    mDeckEditorController = gameObject.AddComponent<DeckEditorController>();
    sceneHelper = gameObject.AddComponent<SceneHelper>();
    mCampaignController = gameObject.AddComponent<CampaignController>();
    mShopController = gameObject.AddComponent<ShopController>();
    mMailController = gameObject.AddComponent<MailController>();
    mAbilityController = gameObject.AddComponent<AbilityController>();
    mDailyRewardsController = gameObject.AddComponent<DailyRewardsController>();

    // Hands the scene helper the scene that is already active, as if it had just been loaded in
    // single mode.
    sceneHelper.sceneloaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);

    // These four subscriptions are removed again in OnDestroy.
    mConnection.onConnectionError += connectionError;
    mConnection.onPlayerExit += playerExit;
    mConnection.onOldVersion += oldVersion;
    mConnection.onMaintenance += maintenance;
  }

  private void Awake()
  {
    DontDestroyOnLoad( this );  // this object never gets loaded from another scene, so stay where you are!

    // A scene-placed engine that wakes after another has become the singleton removes only this
    // component; its GameObject stays.
    if (mEngine != null )
    {
      // we already have a singleton engine script, that's better since we can't just get rid of it
      Destroy( this );
    }
  }

  private void OnDestroy()
  {
    // Unity's bool test is false for a destroyed component, so unsubscribing is skipped once the
    // connection manager is gone.
    if ( mConnection )
    {
      mConnection.onConnectionError -= connectionError;
      mConnection.onPlayerExit -= playerExit;
      mConnection.onOldVersion -= oldVersion;
      mConnection.onMaintenance -= maintenance;
    }

    Debug.Log("-------------ENGINE: OnDestroy");

    // Only the singleton engine being destroyed sets this flag and makes Instance return null from
    // then on; a duplicate removed in Awake does not.
    if ( mEngine == this )
      applicationIsQuitting = true;
  }

  private void OnApplicationQuit()
  {
    Debug.Log("-------------ENGINE: OnApplicationQuit");

    // Set here as well, so that Instance returns null during shutdown even before OnDestroy runs.
    applicationIsQuitting = true;
  }

  public bool checkIfSplashscreenStarted()
  {
    // Returns false until setSplashScreenStarted is called, and each such call starts another load
    // of the splash scene.
    if (!mSplashScreenStarted)
    {
      StartCoroutine( startSplashScreen() );
      return false;
    }

    return true;
  }

  private IEnumerator startSplashScreen() 
  {
    // Defers the scene load to the next frame instead of changing scenes inside the caller's
    // frame.
    yield return null;
    sceneHelper.LoadScene( "SplashScreen" );
  }

  public void setSplashScreenStarted()
  {
    mSplashScreenStarted = true;
  }

  public void createCampaignMatch()
  {
    // Uses the player's next campaign, so playerController.player must already be set.
    createCampaignMatch( playerController.player.nextCampaign );
  }

  public void createCampaignMatch( string campaignId )
  {
    // Only one match controller is kept at a time: the previous one's whole GameObject is
    // destroyed before the new match is created.
    destroyMatch();
    mMatchController = MatchController.createMatch( MatchController.MatchType.Campaign, campaignId );
  }

  public void createDuelMatch()
  {
    destroyMatch();
    // The PVP, local and tutorial modes pass an empty id; only campaign matches supply one.
    mMatchController = MatchController.createMatch( MatchController.MatchType.PVP, string.Empty );
  }

  public void createLocalMatch()
  {
    destroyMatch();
    mMatchController = MatchController.createMatch( MatchController.MatchType.local, string.Empty );
  }

  public void createTutorialMatch()
  {
    destroyMatch();
    mMatchController = MatchController.createMatch( MatchController.MatchType.Tutorial, string.Empty );
  }

  private void destroyMatch()
  {
    if ( mMatchController != null )
    {
      Destroy( mMatchController.gameObject );
      mMatchController = null;
    }
  }

  private bool canGoOffline()
  {
    // Offline play is offered when a saved collection loads or the deck editor already holds
    // units. For example, no saved collection and 0 deck units means no offline button.
    return OfflineDataController.loadCollection() != null || Instance.deckEditorController.deckUnitCount != 0 ;
  }

  private void goOffline()
  {
    // The flag is set before the scene load starts, so it is already on when the deck editor
    // loads.
    mConnection.offlineMode = true;
    sceneHelper.LoadScene( "DeckEditor" );
  }

  // handle connection errors, we need to do some handling here
  private void connectionError( ConnectionManager.connectionErrorCode code )
  {
    Debug.Log( "Engine: connectionError:" + code );

    if ( !conErrDialogShown )
    {
      conErrDialogShown = true;

      // The dialog is built with no second button; the offline button is added below only if
      // canGoOffline allows it.
      var diag = new DialogConnectionErrorDetails();
      {
        diag.opacity = 0.8f;
        // Only this dialog turns its title off, though a title is still filled in.
        diag.useTitle = false;
        diag.title = Localization.getLocalization("dialog_connection_error_title");
        diag.content = Localization.getLocalization("dialog_connection_error_text");
        diag.buttonYes= new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_retry"),
          action = delegate()
          {
            // Clearing the flag lets the next connection error open a new dialog.
            conErrDialogShown = false;
            sceneHelper.LoadScene( "SplashScreen" );
          }
        };
        diag.buttonNo = null;
      }

      if ( canGoOffline() )
      {
        diag.buttonNo = new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_offline"),
          action = delegate()
          {
            conErrDialogShown = false;
            goOffline();
          }
        };
      }

      DialogSystem.instance.createDialog( diag );
    }
  }

  private void playerExit( string cause )
  {
    Debug.Log( "Engine: playerExit:" + cause );

    if ( !playerExitDialogShown )
    {
      // The cause is handed to the localized text under the key "cause".
      LocalizationParameter[] parameters = { new LocalizationParameter(){ Key = "cause", Value = cause } };

      playerExitDialogShown = true;

      var diag = new DialogConnectionErrorDetails();
      {
        diag.opacity = 0.8f;
        diag.title = Localization.getLocalization( "dialog_exit_title" );
        diag.content = Localization.getLocalization( "dialog_exit_text", parameters );
        if(!String.IsNullOrEmpty(cause))
          diag.content = diag.content + cause;

        // This dialog has a single OK button and never offers offline play.
        diag.buttonYes = new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_ok"),
          action = delegate()
          {
            playerExitDialogShown = false;
            sceneHelper.LoadScene( "SplashScreen" );
          }
        };
      }

      DialogSystem.instance.createDialog( diag );
    }
  }

  private void oldVersion( string minVersion, string curVersion )
  {
    if ( !oldVersionDialogShown )
    {
      // Both version strings are handed to the localized text by key.
      LocalizationParameter[] parameters = { new LocalizationParameter(){ Key = "minver", Value = minVersion }, 
        new LocalizationParameter(){ Key = "curver", Value = curVersion } };

      oldVersionDialogShown = true;

      var diag = new DialogConnectionErrorDetails();
      {
        diag.opacity = 0.8f;
        diag.title = Localization.getLocalization( "dialog_old_client_title" );
        diag.content = Localization.getLocalization( "dialog_old_client_text", parameters );
        diag.buttonYes = new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_store"),
          action = delegate()
          {
            // Clears the flag, opens the store page chosen by runtime platform (with a fixed web
            // page for any other platform), then returns to the splash screen.
            oldVersionDialogShown = false;

            // send us to the app store so we can update
            if ( Application.platform == RuntimePlatform.IPhonePlayer )
            {
              Application.OpenURL( ClientConfig.iosStoreUrl );
            }
            else if ( Application.platform == RuntimePlatform.Android )
            {
              Application.OpenURL( ClientConfig.androidStoreUrl );
            }
            else
            {
              Application.OpenURL( "http://studio.example/games/permia-duels" );
            }

            sceneHelper.LoadScene( "SplashScreen" );
          }
        };
        diag.buttonNo = null;
      }

      // The same rule as for connection errors decides whether an offline button is added.
      if ( canGoOffline() )
      {
        diag.buttonNo = new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_offline"),
          action = delegate()
          {
            oldVersionDialogShown = false;
            goOffline();
          }
        };
      }

      DialogSystem.instance.createDialog( diag );
    }
  }

  private void maintenance( string text )
  {
    if ( !maintenanceDialogShown )
    {
      // The server's maintenance text reaches the dialog only through this parameter.
      LocalizationParameter[] parameters = { new LocalizationParameter(){ Key = "text", Value = text } };

      maintenanceDialogShown = true;

      var diag = new DialogConnectionErrorDetails();
      {
        diag.opacity = 0.8f;
        diag.title = Localization.getLocalization( "dialog_maintenance_title" );
        diag.content = Localization.getLocalization( "dialog_maintenance_text", parameters );
        diag.buttonYes= new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_retry"),
          action = delegate()
          {
            maintenanceDialogShown = false;
            sceneHelper.LoadScene( "SplashScreen" );
          }
        };
        diag.buttonNo = null;
      }

      // The offline button is added only when a saved collection or deck units exist.
      if ( canGoOffline() )
      {
        diag.buttonNo = new DialogButtonDetails
        {
          buttonTitle = Localization.getLocalization("btn_offline"),
          action = delegate()
          {
            maintenanceDialogShown = false;
            goOffline();
          }
        };
      }

      DialogSystem.instance.createDialog( diag );
    }
  }

  private IEnumerator doStartTimer( float seconds, UnityAction action )
  {
    // The wait is scaled game time, so the action fires later when Time.timeScale is below 1, and
    // never while it is 0.
    yield return new WaitForSeconds(seconds);
    // Runs only if the coroutine was not stopped first by StopTimer or by the engine being
    // destroyed.
    action();
  }

  // start a timer that ends up firing the action after the specified time
  public Coroutine StartTimer( float seconds, UnityAction action )
  {
    // Returns the Coroutine handle that StopTimer needs to cancel this timer.
    return StartCoroutine( doStartTimer( seconds, action ) );
  }


  // listeners are required to implement the TimerListener interface
  private IEnumerator doStartTimer( float seconds, TimerListener listener, string timerId )
  {
    yield return new WaitForSeconds(seconds);
    // The timerId is passed back so that one listener can tell several of its timers apart.
    listener.timerReady(timerId);
  }

  // starts a timer that ends up firing the action after the specified time
  // listeners must implement the TimerListener interface
  public Coroutine StartTimer( float seconds, TimerListener listener, string timerId )
  {
    // This overload also runs on the engine, so the timer shares the engine's lifetime.
    return StartCoroutine( doStartTimer( seconds, listener, timerId ) );
  }

  public void StopTimer( Coroutine coroutine )
  {
    // Pass the handle returned by StartTimer; only coroutines started on this engine can be
    // stopped here.
    StopCoroutine( coroutine );
  }
}
