/*
 * Shared bold, 12-point, middle-left GUIStyle copied from the current GUI skin's label style.
 */
using UnityEngine;

namespace PellaRen.BetterFog.Core
{
    public class BetterFogUtility
    {
        public static GUIStyle centeredBoldLabel = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft,
            fontStyle = FontStyle.Bold,
        fontSize = 12};
    }
}
