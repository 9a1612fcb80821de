/*
 * Holds height offsets and spiral entry and exit object names for the level. The two properties
 * add each offset to baseY; for example, a baseY of 2 gives walk heights of 8 and 14.
 */
using UnityEngine;

/// <summary>
/// Zone3 螺旋回廊用の高度定数と、螺旋の入口/出口オブジェクト名。
/// </summary>
public class Zone3VerticalLayout : MonoBehaviour
{
    public float baseY;
    public float upperLevelHeight = 6f;
    public float topLevelHeight = 12f;

    public string spiral01BottomName = "Corridor_Hint_N0";
    public string spiral01TopName = "Junction_N0";

    public string spiral02BottomName = "Junction_U3";
    public string spiral02TopName = "Junction_D0";

    public float UpperWalkY => baseY + upperLevelHeight;
    public float TopWalkY => baseY + topLevelHeight;
}
