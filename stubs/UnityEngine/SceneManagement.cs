// Stand-in for UnityEngine.SceneManagement. Scenes are not files here: the host registers what a
// scene holds (a builder) under its name, the build list comes from the game's
// ProjectSettings/EditorBuildSettings.txt, and a load unloads the active scene's objects (not the
// DontDestroyOnLoad ones), builds the new scene, runs its Awakes and raises sceneLoaded. LoadScene
// completes at the end of the frame, LoadSceneAsync on the next one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Content = new Dictionary<string, Action>();
        static List<string> s_Build;
        static readonly List<(string name, int frame, AsyncOperation op)> s_Loads = new List<(string, int, AsyncOperation)>();
        static Scene s_Active = new Scene { name = "", buildIndex = -1 };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static List<string> Build
        {
            get { return s_Build ?? (s_Build = Host.ReadSettings("EditorBuildSettings.txt").Select(p => p[0]).ToList()); }
        }

        internal static void Register(string name, Action build) { s_Content[name] = build; }

        internal static void Reset()
        {
            s_Content.Clear();
            s_Loads.Clear();
            sceneLoaded = null;
            s_Active = new Scene { name = "", buildIndex = -1 };
        }

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName) { s_Loads.Add((sceneName, Time.frameCount, new AsyncOperation())); }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Build.Count)
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
            else LoadScene(Build[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            s_Loads.Add((sceneName, Time.frameCount + 1, op));
            return op;
        }

        internal static void FinishLoads()
        {
            foreach (var load in s_Loads.Where(l => l.frame <= Time.frameCount).ToList())
            {
                s_Loads.Remove(load);
                Host.UnloadScene();
                s_Active = new Scene { name = load.name, buildIndex = Build.IndexOf(load.name) };
                Host.Suspend();
                try { if (s_Content.TryGetValue(load.name, out Action build)) build(); }
                finally { Host.Resume(); }
                load.op.isDone = true;
                sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
            }
        }
    }
}
