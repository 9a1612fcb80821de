// Stand-in for Unity's asset types (textures and the like) and Resources; not Unity. They hold no
// pixels, and no Resources folder is here, so Resources.Load finds nothing.

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }
}
