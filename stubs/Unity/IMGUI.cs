// Stand-in for Unity's immediate-mode GUI (GUI, GUISkin, GUIStyle) and its text enums; not Unity.
// Nothing is drawn: a style keeps what the scripts set, and a copy takes its source's settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft = 3 }
    public enum FontStyle { Normal, Bold }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontStyle = other.fontStyle; fontSize = other.fontSize; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = ScriptableObject.CreateInstance<GUISkin>();
    }
}
