// Stand-in for Unity's asset types (textures and the like); not Unity. They hold no pixels.
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
}
