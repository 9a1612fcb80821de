/*
 * Camera component, active in edit mode and the Scene view, that holds two serializable lists of
 * renderer entries, one for depth and one for fog offset, each pairing a renderer with a material
 * and draw flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PellaRen.BetterFog.Core
{
    [RequireComponent(typeof(Camera)),ImageEffectAllowedInSceneView]
    [ExecuteInEditMode]
    public class BetterFogRenderers : MonoBehaviour
    {
        public List<CustomRenderer> depthRenderers = new List<CustomRenderer>();
        public List<CustomRenderer> fogOffsetRenderers = new List<CustomRenderer>();
    }

    [System.Serializable]
    public class CustomRenderer
    {
        public bool render = true;
        public bool alwaysRender = true;
        public Renderer renderer;
        public bool drawAllSubmeshes;
        public Material material;
    }
}
