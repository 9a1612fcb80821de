/*
 * Texture kinds, plus a covariant accessor returning an extension's typed MonoBehaviour.
 */
using UnityEngine;
namespace Bozo.AnimeCharacters
{
    public enum TextureType { Base,Decal,Pattern }
    public interface IOutfitExtension<out T> : IOutfitExtension where T : MonoBehaviour
    {
        T GetValue();
    }
}
