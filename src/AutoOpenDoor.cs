/*
 * Rotates a door pivot between its starting rotation and a fixed open rotation. OpenDoor and
 * CloseDoorFast only set flags and play a sound, and Update does the easing each frame. Opening is
 * slow and closing is fast. The blocking colliders are switched off only once the door is fully
 * open, and back on only once it is fully closed.
 */
using UnityEngine;
/// <summary>
/// 扉の親（Rotation）にアタッチし、特定条件をクリアしたら自動で開く o(*^▽^*)ゝ
/// </summary>
public class AutoOpenDoor : MonoBehaviour
{
    [Header("Door Settings (扉の設定)")]
    [SerializeField] private Transform doorPivot;
    [SerializeField] private float openAngle = -90f;

    [Header("Audio (音響)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip openSE;

    [Tooltip("バタン！と閉まる時の大きな音")]
    [SerializeField] private AudioClip slamSE; 
    
    [Header("Collision (見えない壁の無効化/有効化)")]
    [Tooltip("扉が開いた時に通れるように無効化するCollider（壁）")]
    [SerializeField] private Collider[] collidersToDisableOnOpen;

    [Tooltip("開くスピード（ゆっくり）")]
    [SerializeField] private float openSpeed = 2f;

    [Tooltip("閉まるスピード（バタン！と閉めるため数値を大きく）")]
    [SerializeField] private float closeSpeed = 15f; // 高速で閉める！

    private bool isOpening = false;
    private bool isClosing = false; // 閉まっている最中かどうかを判定するフラグ！
    /// <summary>
    /// isOpen stays true until a close finishes, so OpenDoor is refused while the door is slamming;
    /// it stays false until an open finishes, so CloseDoorFast is refused mid-opening.
    /// </summary>
    public bool isOpen = false;

    private Quaternion closedRotation;
    private Quaternion targetOpenRotation;

    private void Start()
    {
        if (doorPivot == null)
        {
            doorPivot = transform;
        }

        closedRotation = doorPivot.rotation;
        // Multiplying on the right turns openAngle around the pivot's own Y axis, measured from
        // the rotation captured here at Start.
        targetOpenRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    private void Update()
    {
        // 開く処理
        if (isOpening)
        {
            // Slerp by deltaTime × speed closes a fixed share of the remaining angle each frame.
            // At 60 fps with openSpeed 2 that is about 3.3%, so 90° falls under the 1° snap
            // threshold after roughly 133 frames.
            doorPivot.rotation = Quaternion.Slerp(doorPivot.rotation, targetOpenRotation, Time.deltaTime * openSpeed);

            if (Quaternion.Angle(doorPivot.rotation, targetOpenRotation) < 1.0f)
            {
                doorPivot.rotation = targetOpenRotation;
                isOpening = false;
                isOpen = true;

                // 開いた瞬間に壁（Collider）を無効化して通れるようにする☆
                SetCollidersEnabled(false);
                Debug.Log("🚪 自動扉の開放完了");
            }
        }

        // 閉める処理（ここがカッコいいポイントだよ☆）
        if (isClosing)
        {
            // closeSpeed を大きくしているので、ガシャン！と一瞬で閉まる -ωー☆
            doorPivot.rotation = Quaternion.Slerp(doorPivot.rotation, closedRotation, Time.deltaTime * closeSpeed);

            // With closeSpeed 15 at 60 fps, each frame removes a quarter of the remaining angle,
            // so 90° drops below 1° in about 16 frames.
            if (Quaternion.Angle(doorPivot.rotation, closedRotation) < 1.0f)
            {
                doorPivot.rotation = closedRotation;
                isClosing = false;
                isOpen = false;

                // 閉まった瞬間に壁（Collider）をまた有効化してロックする☆
                SetCollidersEnabled(true);
                Debug.Log("🚪 扉がバタンと閉まってロックされた！");
            }
        }
    }

    /// <summary>
    /// 扉を開ける命令だよ o(*^▽^*)ゝ
    /// </summary>
    public void OpenDoor()
    {
        if (isOpen || isOpening) return;

        isOpening = true;
        isClosing = false;

        if (audioSource != null && openSE != null)
        {
            audioSource.PlayOneShot(openSE);
        }
        Debug.Log("🚪 扉が自動で開き始めました");
    }

    /// <summary>
    /// 扉を【バタン！と高速で閉める】命令だよ☆
    /// </summary>
    public void CloseDoorFast()
    {
        if (!isOpen || isClosing) return;

        isOpening = false;
        isClosing = true;

        // 「閉まる時の効果音」を鳴らす処理☆
        if (audioSource != null && slamSE != null)
        {
            audioSource.PlayOneShot(slamSE);
        }
        Debug.Log("🚪 扉を高速で閉めます！");
    }

    
    private void SetCollidersEnabled(bool state)
    {
        // A null or empty array means the door changes no colliders, and null entries are skipped.
        if (collidersToDisableOnOpen == null || collidersToDisableOnOpen.Length == 0) return;

        foreach (Collider c in collidersToDisableOnOpen)
        {
            if (c != null) c.enabled = state;
        }
    }
}
