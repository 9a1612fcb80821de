/*
 * Editor hooks to create, fetch or reload a gradient's Texture2D.
 */
using UnityEngine;

namespace PellaRen.BetterFog.Runtime
{
    public interface IGradientTextureForEditor
    {
        void CreateTexture();
        Texture2D GetTexture();
        void LoadExisitingTexture();
    }
}
