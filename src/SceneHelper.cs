using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes for the game, remembers the scene before the current one and keeps the arguments
/// handed to a scene until clearArguments. Each loaded scene is reported as a screen view.
/// </summary>
public class SceneHelper : MonoBehaviour
{
    private string mPreviousScene;
    private Hashtable mArguments = new Hashtable();

    void Awake()
    {
        SceneManager.sceneLoaded += sceneloaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= sceneloaded;
    }

    public void sceneloaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("SceneHelper: scene loaded " + scene.name);
        PlatformInterface platform = GetComponent<PlatformInterface>();
        if (platform != null)
        {
            platform.EventView(scene.name);
        }
    }

    /// <summary>
    /// Arguments given earlier stay until clearArguments.
    /// </summary>
    public void LoadScene(string name)
    {
        mPreviousScene = getCurrentSceneByName();
        SceneManager.LoadScene(name);
    }

    public void LoadSceneWithArguments(string name, Hashtable arguments)
    {
        mArguments = arguments ?? new Hashtable();
        LoadScene(name);
    }

    /// <summary>
    /// Never null; empty when no arguments were given.
    /// </summary>
    public Hashtable getSceneArguments()
    {
        return mArguments;
    }

    public void clearArguments()
    {
        mArguments = new Hashtable();
    }

    /// <summary>
    /// Goes back to the scene that was active before the last load; the main menu when there was
    /// none.
    /// </summary>
    public void LoadPreviousScene()
    {
        LoadScene(string.IsNullOrEmpty(mPreviousScene) ? "MainMenu" : mPreviousScene);
    }

    public string getCurrentSceneByName()
    {
        return SceneManager.GetActiveScene().name;
    }
}
