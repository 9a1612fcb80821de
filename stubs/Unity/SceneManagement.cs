// Stand-in for UnityEngine.SceneManagement; not Unity. Loading a scene ends the objects of the one
// before (but those kept with DontDestroyOnLoad), records the new one and raises sceneLoaded, on
// which the host builds it.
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
        public bool isLoaded => !string.IsNullOrEmpty(name);
        public bool IsValid() => isLoaded;
        public string path => "Assets/Scenes/" + name + ".unity";
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        private static readonly List<string> buildScenes = new List<string>();
        private static Scene active = new Scene { name = "", buildIndex = -1 };
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager()
        {
            Engine.ResetStatics += () =>
            {
                buildScenes.Clear();
                active = new Scene { name = "", buildIndex = -1 };
                sceneLoaded = null;
                sceneUnloaded = null;
            };
        }

        public static Scene GetActiveScene() => active;
        public static int sceneCount => active.isLoaded ? 1 : 0;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(buildScenes[sceneBuildIndex]);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The build settings' scene list is learnt as scenes are loaded.
            if (!buildScenes.Contains(sceneName)) buildScenes.Add(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                Scene old = active;
                foreach (GameObject g in Engine.gameObjects.ToList())
                    if (!g.destroyed && g.transform.parent is null && !g.dontDestroyOnLoad) Object.DestroyImmediate(g);
                if (old.isLoaded) sceneUnloaded?.Invoke(old);
                active = new Scene { name = sceneName, buildIndex = buildScenes.IndexOf(sceneName) };
                Engine.levelLoadTime = Time.time;
            }
            sceneLoaded?.Invoke(new Scene { name = sceneName, buildIndex = buildScenes.IndexOf(sceneName) }, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex);
            return new AsyncOperation();
        }
    }
}
