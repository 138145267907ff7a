/*
 * Persistent singleton: the first instance survives scene loads, and later copies destroy
 * themselves at once. Awake keeps the screen from sleeping, fills manager references from child
 * components, shows the loading screen and loads the main menu scene.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public SceneLoadingManager SceneLoadingManager { get; private set; }

    public AudioManager AudioManager;
    public ServerController ServerController;
    public LoadingScreenManager LoadingScreenManager;
    public WorldMapController m_WorldMapController;
    public DressUpController m_DressUpController;
    public SoundboardController m_SoundboardController;
    public HideAndSeekController m_HideAndSeekController;

    private void Awake()
    {
        if (Instance != null)
        {
            // Returning stops the duplicate from overwriting Instance or loading the menu again.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Child lookups here overwrite the public manager fields; the controller fields below are
        // not looked up.
        SceneLoadingManager = this.GetComponentInChildren<SceneLoadingManager>();
        AudioManager = this.GetComponentInChildren<AudioManager>();
        LoadingScreenManager = this.GetComponentInChildren<LoadingScreenManager>();
        ServerController = this.GetComponentInChildren<ServerController>();

        LoadingScreenManager.ShowLoadingScreen(true, null);

        SceneLoadingManager.LoadSceneByName(true, "Sc_Menu_Main");
    }
}
