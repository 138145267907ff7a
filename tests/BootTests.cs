/*
 * Boots the whole game and follows it through its scene loads: main menu, world map and a
 * minigame. Boot registers both menu scenes, builds the GameManager, steps until the main menu is
 * active and then runs one more second. The tests check the music change, the camera chosen by
 * screen aspect, taps on world map elements, the guard against a second load or a second manager,
 * the reload key and the menu buttons. They also check that the world map still loads scenes when
 * no manager exists.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BootTests : GameTest
{
    static GameManager Boot()
    {
        Host.RegisterScene("Sc_Menu_Main", BootScene.MainMenu);
        Host.RegisterScene("Sc_Menu_Worldmap", BootScene.WorldMap);
        GameManager game = BootScene.Build("http://127.0.0.1:9");
        RunUntil("Sc_Menu_Main");
        Host.Run(1f);
        return game;
    }

    static void RunUntil(string scene)
    {
        // The scene change is given at most 300 frames, and the assert then reports the scene that
        // was reached instead.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != scene; i++) Host.Step();
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
    }

    static AudioSource Source(GameManager game, string name)
    {
        // Sources are matched by object name among the audio manager's children.
        return game.AudioManager.GetComponentsInChildren<AudioSource>().First(s => s.name == name);
    }

    [Fact]
    public void BootLandsInTheMainMenuAndPlayLeadsThroughTheWorldMapIntoAMinigame()
    {
        GameManager game = Boot();

        AudioSource music = Source(game, "m_MusicSource");
        Assert.True(music.isPlaying);
        Assert.Equal("TitleMusic", music.clip.name);
        // Once the menu shows, every loading screen image is fully transparent.
        Assert.All(game.LoadingScreenManager.GetComponentsInChildren<Image>(), i => Assert.Equal(0f, i.color.a));

        Object.FindObjectOfType<PlayButtonScript>().StartGame();
        RunUntil("Sc_Menu_Worldmap");
        Host.Run(1.5f);
        Assert.Equal("WorldMapMusic", music.clip.name);
        Assert.Same(Object.FindObjectOfType<WorldMapController>(), game.m_WorldMapController);
        // At the default screen size the wide screen camera is active. GameObject.Find skips
        // inactive objects, so the 4:3 one is not found.
        Assert.True(GameObject.Find("_WideScreenCamera").activeSelf);
        Assert.Null(GameObject.Find("_4_3_Camera"));

        GameObject element = GameObject.Find("Element_Puzzle");
        // A finger on a button over the element does not load it.
        Tap(ScreenOf(element.transform.position), overUI: true, touch: true);
        Assert.DoesNotContain("LOAD", Host.TriggersSet(element.GetComponent<Animator>()));
        // A plain tap sets LOAD. The load then carries on into the puzzle scene, with the same
        // GameManager still in place.
        Tap(ScreenOf(element.transform.position));
        Assert.Contains("LOAD", Host.TriggersSet(element.GetComponent<Animator>()));
        RunUntil("Sc_Game_Puzzle");
        Assert.Same(game, GameManager.Instance);
        NoErrors();
    }

    [Fact]
    public void ASecondLoadWhileOneRunsIsIgnoredAndASecondGameManagerDestroysItself()
    {
        GameManager game = Boot();
        var loads = new System.Collections.Generic.List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name);

        // The cannon request arrives while the world map load is still running and is dropped, so
        // only one scene loads.
        game.SceneLoadingManager.LoadSceneByName(false, "Sc_Menu_Worldmap");
        game.SceneLoadingManager.LoadSceneByName(false, "Sc_Game_Cannon");
        Host.Run(2f);
        Assert.Equal(new[] { "Sc_Menu_Worldmap" }, loads);

        // A second manager destroys itself within one frame. Destroyed Unity objects compare equal
        // to null, which is why == is used.
        GameManager second = BootScene.Build("http://127.0.0.1:9");
        Host.Step();
        Assert.True(second == null);
        Assert.Same(game, GameManager.Instance);

        // Once a load has finished the next one goes through again.
        game.SceneLoadingManager.LoadSceneByName(true, "Sc_Game_Cannon");
        Host.Run(0.5f);
        Assert.Equal("Sc_Game_Cannon", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ElementsOutsideTheBuildEmptySceneNamesTheReloadKeyAndTheMenuButtons()
    {
        Boot();
        Object.FindObjectOfType<PlayButtonScript>().StartGame();
        RunUntil("Sc_Menu_Worldmap");
        Host.Run(1f);

        GameObject element = GameObject.Find("Element_Cannon");
        // With _AllowInBuild cleared, a tap sets no trigger and no load happens, even after 2 s.
        Host.Wire(element.GetComponent<WorldMapElement>(), "_AllowInBuild", false);
        Tap(ScreenOf(element.transform.position));
        Host.Run(2f);
        Assert.Empty(Host.TriggersSet(element.GetComponent<Animator>()));
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);

        GameObject button = Obj("Back", null, typeof(Button));
        button.AddComponent<SceneLoadingButtonController>();
        // A button with no scene name only warns, naming its object.
        button.GetComponent<Button>().onClick.Invoke();
        Assert.True(Logged(LogType.Warning, "Scene name is empty in Back"));
        Object.FindObjectOfType<WorldMapController>().BackToStartScreen();
        RunUntil("Sc_Menu_Main");

        // R reloads the active scene by its build index: the menu's objects are made anew.
        PlayButtonScript play = Object.FindObjectOfType<PlayButtonScript>();
        // The component gets one frame before R is pressed, and two frames after it let the
        // reloaded menu appear.
        Obj("Reload").AddComponent<ReloadSceneOnKeyDown>();
        Host.Step();
        Host.PressKey(KeyCode.R);
        Host.Step();
        Host.Step();
        Assert.True(play == null);
        Assert.NotNull(Object.FindObjectOfType<PlayButtonScript>());
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

        // GoToWorldmap on a fresh GoToMainMenu component loads the world map.
        Obj("Map").AddComponent<GoToMainMenu>().GoToWorldmap();
        RunUntil("Sc_Menu_Worldmap");
        button = Obj("ToCannon", null, typeof(Button));
        button.AddComponent<SceneLoadingButtonController>().sceneToLoad = "Sc_Game_Cannon";
        button.GetComponent<Button>().onClick.Invoke();
        RunUntil("Sc_Game_Cannon");
    }

    [Fact]
    public void WithoutAGameManagerTheWorldMapStillLoadsItsScenesDirectly()
    {
        // At 1024 by 768, a 4:3 screen, the 4:3 camera is the active one.
        Host.SetScreen(1024, 768);
        SceneManager.LoadScene("Sc_Menu_Worldmap");
        Host.RegisterScene("Sc_Menu_Worldmap", BootScene.WorldMap);
        Host.Step();
        Assert.True(GameObject.Find("_4_3_Camera").activeSelf);
        // Without a manager this call leaves the world map active one frame later.
        Object.FindObjectOfType<WorldMapController>().GoToMainMenu();
        Host.Step();
        Assert.Equal("Sc_Menu_Worldmap", SceneManager.GetActiveScene().name);
        // With the loading delay zeroed, the element loads its scene within two frames.
        Host.Wire(GameObject.Find("Element_Soundboard").GetComponent<WorldMapElement>(), "_LoadingDelay", 0f);
        GameObject.Find("Element_Soundboard").GetComponent<WorldMapElement>().LoadScene();
        Host.Step();
        Host.Step();
        Assert.Equal("Sc_Game_Soundboard", SceneManager.GetActiveScene().name);
    }
}
