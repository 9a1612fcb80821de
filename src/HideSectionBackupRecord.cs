using UnityEngine;

/// <summary>
/// 旧 Blockout 面を OriginalParentPath へ戻すためのバックアップ記録。
/// </summary>
public class HideSectionBackupRecord : MonoBehaviour
{
    /// <summary>
    /// Each field holds a value captured before the object was moved, so that parent, order, name
    /// and enabled states can all be restored.
    /// </summary>
    public string OriginalParentPath;
    public int SiblingIndex;
    public string OriginalName;
    public bool WasActive = true;
    public bool ColliderEnabled = true;
    public bool RendererEnabled = true;
}
