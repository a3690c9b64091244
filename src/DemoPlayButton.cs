using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sets up a duel match and main music when it appears; the button loads matchmaking.
/// </summary>
public class DemoPlayButton : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        if (Engine.Instance.checkIfSplashscreenStarted()) {
            Engine.Instance.createDuelMatch();
            AudioManager.Instance.PlayMusic(MusicFile.main);
        }
    }

	public void StartLocalMatch()
	{
		// Loaded by scene name, so the scene must be in the build settings.
		SceneManager.LoadScene("MatchMaking");
	}
}
