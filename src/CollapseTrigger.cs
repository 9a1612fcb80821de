using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Activates the listed collapse objects the first time the player enters (each time with oneShot
/// off); the collider is forced into a trigger.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CollapseTrigger : MonoBehaviour
{
    [Header("Collapse Objects")]
    [Tooltip("発動時に SetActive(true) する崩落オブジェクト（初期は Editor で OFF）")]
    [SerializeField] private GameObject[] collapseObjects;

    [Header("Audio (Optional)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip collapseSE;

    [Header("Options")]
    [SerializeField] private bool oneShot = true;

    [Header("Events")]
    [Tooltip("崩落直後に呼ばれる。画面揺れなどを後から接続できる")]
    [SerializeField] private UnityEvent onCollapsed;

    private bool triggered;
    private Collider triggerCol;

    private void Awake()
    {
        triggerCol = GetComponent<Collider>();
        if (triggerCol != null)
        {
            triggerCol.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only kept with oneShot on, so with it off every entry fires the collapse.
        if (triggered) return;
        if (!other.CompareTag("Player")) return;

        triggered = oneShot;
        ActivateCollapse();

        if (oneShot)
        {
            if (triggerCol != null)
            {
                triggerCol.enabled = false;
            }

            // Turns off both the collider and the component so no further trigger events arrive.
            enabled = false;
        }
    }

    private void ActivateCollapse()
    {
        if (collapseObjects != null)
        {
            for (int i = 0; i < collapseObjects.Length; i++)
            {
                // Empty slots in the array are skipped instead of stopping the loop.
                if (collapseObjects[i] != null)
                {
                    collapseObjects[i].SetActive(true);
                }
            }
        }

        if (audioSource != null && collapseSE != null)
        {
            audioSource.PlayOneShot(collapseSE);
        }

        onCollapsed?.Invoke();
    }
}
