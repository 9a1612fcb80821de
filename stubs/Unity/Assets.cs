// Stand-in for Unity's asset types (textures, sprites, fonts) and Resources; not Unity. They hold
// no pixels, and no Resources folder is here, so Resources.Load finds nothing.
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Font : Object { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Find(typeof(T), true).Cast<T>().ToArray();
    }
}
