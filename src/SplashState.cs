/*
 * Runs first and decides where the game starts. It resets dialogs, marks the splash screen as
 * started, which other scenes check before using engine controllers, and reads tutorial progress.
 * A finished tutorial restarts the connection and waits for the server's player-registered
 * message, which resumes a running game or opens the main menu. Any unfinished part creates a
 * tutorial match and loads MatchMaking, passing parts One to Five as a scene argument.
 */
using System.Collections;
using UnityEngine;

public class SplashState : MonoBehaviour
{
  ConnectionManager connection;
  bool waitingForRegister = false;
  /// <summary>
  /// Progress is read once in Start and selects the branch below.
  /// </summary>
  TutorialPart currentTutorialProgress;

  void Start()
  {
    Debug.Log("SPLASH");
    DialogSystem.instance.reset();
    Engine.Instance.setSplashScreenStarted();
    connection = Engine.Instance.connection;

    currentTutorialProgress = checkTutorialProgress();
    print("<color=red>" + "[DEBUG] currentTutorialProgress = " + checkTutorialProgress() + "</color>");
    if (currentTutorialProgress == TutorialPart.Done)
    {
      print("<color=red>" + "[DEBUG] TutorialPart.Done => DO STUFF NORMALLY " + "</color>");
      ServerMessagePlayerRegistered.onMessage += onPlayerRegistered;
      // The flag marks the subscription so OnDestroy removes it if the scene ends before the
      // message arrives.
      waitingForRegister = true;
      connection.restart();
    }
    else if (currentTutorialProgress == TutorialPart.None)
    {
      // None starts the tutorial from its beginning, without a part argument.
      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadScene("MatchMaking");
    }
    else if (currentTutorialProgress == TutorialPart.One)
    {
      Hashtable sceneArguments = new Hashtable();
      sceneArguments.Add("tutorialPart", TutorialPart.One);

      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", sceneArguments);
    }
    else if (currentTutorialProgress == TutorialPart.Two)
    {
      Hashtable sceneArguments = new Hashtable();
      sceneArguments.Add("tutorialPart", TutorialPart.Two);

      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", sceneArguments);
    }
    else if (currentTutorialProgress == TutorialPart.Three)
    {
      Hashtable sceneArguments = new Hashtable();
      sceneArguments.Add("tutorialPart", TutorialPart.Three);
      
      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", sceneArguments);
    }
    else if (currentTutorialProgress == TutorialPart.Four)
    {
      Hashtable sceneArguments = new Hashtable();
      sceneArguments.Add("tutorialPart", TutorialPart.Four);

      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", sceneArguments);
    }
    else if (currentTutorialProgress == TutorialPart.Five)
    {
      Hashtable sceneArguments = new Hashtable();
      sceneArguments.Add("tutorialPart", TutorialPart.Five);
      Engine.Instance.createTutorialMatch();
      Engine.Instance.sceneHelper.LoadSceneWithArguments("MatchMaking", sceneArguments);
    }
    
  }

  TutorialPart checkTutorialProgress() {
    TutorialData data = OfflineDataController.loadTutorialData();

    //check if player has played regular matches
    if(data.part != TutorialPart.Done && OfflineDataController.loadPlayer() != null && OfflineDataController.loadPlayer().ranking.games >= 3)
    {
      // Three or more ranked games count as a finished tutorial, so progress is saved as Done and
      // later starts go straight to the connection.
      print("<color=red>" + "[DEBUG] data.part != TutorialPart.Done && OfflineDataController.loadPlayer().ranking.games > " + OfflineDataController.loadPlayer().ranking.games + " </color>");
      OfflineDataController.saveTutorialProgress(TutorialPart.Done, TutorialPhase.Done);
      return TutorialPart.Done;
    }
    return data.part;
  }

  void OnDestroy()
  {
    // Only unsubscribes while still waiting, since onPlayerRegistered removes itself once it has
    // run.
    if (waitingForRegister)
    {
      ServerMessagePlayerRegistered.onMessage -= onPlayerRegistered;
      waitingForRegister = false;
    }
  }

  void onPlayerRegistered(ServerMessagePlayerRegistered message)
  {
    // A game in the message is resumed: a campaign match when it has a campaign game id, otherwise
    // a duel, created before continueMatch receives the game.
    if (message.game != null)
    {
      if (message.game.campaignGameId != null)
      {
        Engine.Instance.createCampaignMatch();
      }
      else
      {
        Engine.Instance.createDuelMatch();
      }

      Engine.Instance.matchController.continueMatch(message.game);
      Engine.Instance.sceneHelper.LoadScene("Match");
    }
    else
    {
      StartCoroutine(nextScene());
    }

    // The handler removes itself, so only the first registration message is acted on.
    ServerMessagePlayerRegistered.onMessage -= onPlayerRegistered;
    waitingForRegister = false;
  }

  IEnumerator nextScene()
  {
    // Waits one frame before loading the main menu.
    yield return null;
    Engine.Instance.sceneHelper.LoadScene("MainMenu");
  }

}
