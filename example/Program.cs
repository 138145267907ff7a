using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the host's part (Unity's player) for the game's boot. Starts the server
/// stand-in, builds the boot object, runs frames until the main menu has loaded, presses Play,
/// runs frames until the world map has loaded, and prints what happened.
/// </summary>
public static class Program
{
    static bool RunUntil(string scene, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && SceneManager.GetActiveScene().name != scene; i++) Host.Step(1f / 30f);
        return SceneManager.GetActiveScene().name == scene;
    }

    public static int Main()
    {
        using (var server = new GameServer())
        {
            Host.Reset();
            Host.SetScreen(1920, 1080);
            Host.RegisterScene("Sc_Menu_Main", BootScene.MainMenu);
            Host.RegisterScene("Sc_Menu_Worldmap", BootScene.WorldMap);
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Loaded scene " + scene.name + " at " + Time.time.ToString("F2") + " s");

            Console.WriteLine("Server stand-in at " + server.Url);
            GameManager game = BootScene.Build(server.Url);
            if (!RunUntil("Sc_Menu_Main")) return 1;
            Host.Run(1f);
            Console.WriteLine("Title music playing: " + game.AudioManager.GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip.name == "TitleMusic"));

            Console.WriteLine("Pressing Play");
            UnityEngine.Object.FindObjectOfType<PlayButtonScript>().StartGame();
            if (!RunUntil("Sc_Menu_Worldmap")) return 1;
            Host.Run(1.5f);
            AudioSource music = game.AudioManager.GetComponentsInChildren<AudioSource>().First(s => s.clip != null && s.clip.name == "WorldMapMusic");
            Console.WriteLine("World map music playing: " + music.isPlaying + ", volume " + music.volume);
            Console.WriteLine("Log: " + Host.Logs.Count + " messages, " + Host.Logs.Count(l => l.type != LogType.Log) + " warnings or errors");
            foreach (var entry in Host.Logs) Console.WriteLine("  " + entry.type + ": " + entry.message);
            return 0;
        }
    }
}
