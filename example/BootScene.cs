using UnityEngine;
using UnityEngine.UI;
using Lean.Touch;
using UnityEngine.EventSystems;

/// <summary>
/// What the boot scene and the two menu scenes hold, built as Unity would load them: objects made
/// under an inactive root, their serialized fields wired, then activated.
/// </summary>
public static class BootScene
{
    /// <summary>Every music clip the audio manager registers, by field name.</summary>
    public static readonly string[] MusicFields =
    {
        "m_TitleMusic", "m_Ambient", "m_WorldMapAmbient", "m_WorldMapMusic",
        "m_CannonMusic", "m_DressUpMusic", "m_HideAndSeekMusic", "m_PuzzleMusic"
    };

    public static AudioClip Clip(string name, float seconds = 2f)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The boot object: GameManager with its scene loading, audio, loading screen and server children.</summary>
    public static GameManager Build(string serverURI)
    {
        var root = new GameObject("GameManager");
        root.SetActive(false);
        GameManager gameManager = root.AddComponent<GameManager>();
        Child(root, "SceneLoadingManager").AddComponent<SceneLoadingManager>();

        GameObject audio = Child(root, "AudioManager");
        AudioManager audioManager = audio.AddComponent<AudioManager>();
        foreach (string source in new[] { "m_MusicSource", "m_AmbientSource", "m_SFXSource", "m_OneShotSFXSource" })
            Host.Wire(audioManager, source, Child(audio, source).AddComponent<AudioSource>());
        foreach (string music in MusicFields)
            Host.Wire(audioManager, music, Clip(music.Substring(2), 30f));

        GameObject loading = Child(root, "LoadingScreenManager");
        LoadingScreenManager loadingScreen = loading.AddComponent<LoadingScreenManager>();
        GameObject canvas = Child(loading, "LoadingScreen");
        Host.Wire(loadingScreen, "m_LoadingScreen", canvas.AddComponent<Canvas>());
        Child(canvas, "Background").AddComponent<Image>();
        Child(canvas, "Logo").AddComponent<Image>();

        Child(root, "ServerController").AddComponent<ServerController>().serverURI = serverURI;
        root.SetActive(true);
        return gameManager;
    }

    public static Camera MainCamera(Transform parent = null)
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(0f, 0f, -10f);
        return go.AddComponent<Camera>();
    }

    /// <summary>The main menu: its music handler and the Play button.</summary>
    public static void MainMenu()
    {
        new GameObject("MainMenuAudio").AddComponent<MainMenuAudioHandler>();
        new GameObject("PlayButton", typeof(Button)).AddComponent<PlayButtonScript>();
    }

    /// <summary>The world map: camera, input, the controller with its two cameras and one element per minigame.</summary>
    public static void WorldMap()
    {
        MainCamera();
        new GameObject("LeanTouch").AddComponent<LeanTouch>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var map = new GameObject("WorldMap");
        map.SetActive(false);
        WorldMapController controller = map.AddComponent<WorldMapController>();
        foreach (string camera in new[] { "_WideScreenCamera", "_4_3_Camera" })
        {
            GameObject cam = Child(map, camera);
            cam.AddComponent<Animator>();
            Host.Wire(controller, camera, cam);
        }
        int i = 0;
        foreach (WorldMapController.Minigames game in System.Enum.GetValues(typeof(WorldMapController.Minigames)))
        {
            GameObject element = Child(map, "Element_" + game);
            element.layer = LayerMask.NameToLayer("Worldmap");
            element.transform.position = new Vector3(-4f + 2f * i++, 0f, 0f);
            element.AddComponent<BoxCollider2D>();
            element.AddComponent<Animator>();
            Host.Wire(element.AddComponent<WorldMapElement>(), "_SceneToLoad", game);
            Host.Wire(element.GetComponent<WorldMapElement>(), "_LoadingDelay", 0.5f);
        }
        map.SetActive(true);
    }
}
