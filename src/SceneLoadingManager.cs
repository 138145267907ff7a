/*
 * Loads a scene by name behind a loading screen. The screen is shown first, its callback LoadScene
 * starts the async load, and sceneLoaded hides the screen and re-enables requests. Requests made
 * while a load is in progress are ignored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoadingManager : MonoBehaviour
{
    private bool _AllowSceneLoading = true;
    private string _SceneToLoad;

    public void LoadSceneByName(bool instantLoadingScreen, string sceneName)
    {
        if (!_AllowSceneLoading)
        {
            return;
        }

        // Stays false until OnSceneLoaded runs, blocking overlapping loads.
        _AllowSceneLoading = false;

        _SceneToLoad = sceneName;

        // Subscribed before the load starts, so the completion is not missed.
        SceneManager.sceneLoaded += OnSceneLoaded;
        GameManager.Instance.LoadingScreenManager.ShowLoadingScreen(instantLoadingScreen, LoadScene);

        GameManager.Instance.AudioManager.StopPlaySFX();
    }

    private void LoadScene()
    {
        SceneManager.LoadSceneAsync(_SceneToLoad);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GameManager.Instance.LoadingScreenManager.HideLoadingScreen();
        _AllowSceneLoading = true;
        // Unsubscribes so later scene loads do not call this again.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
