// Stand-in for UnityEngine.SceneManagement; not Unity. Loading a scene ends the objects of the one
// before (but those kept with DontDestroyOnLoad), records the new one and raises sceneLoaded, on
// which the host builds it.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded => !string.IsNullOrEmpty(name);
        public bool IsValid() => isLoaded;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "" };
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Engine.ResetStatics += () =>
            {
                active = new Scene { name = "" };
                sceneLoaded = null;
            };
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject g in Engine.gameObjects.ToList())
                if (!g.destroyed && g.transform.parent is null && !g.dontDestroyOnLoad) Object.DestroyImmediate(g);
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
