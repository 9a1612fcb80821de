/*
 * Shows the hint object while a Player-tagged collider is inside this trigger and hides it on
 * exit. Awake hides it at start.
 */
using UnityEngine;

public class HintTextTrigger : MonoBehaviour
{
    [SerializeField] private GameObject hintUI;

    void Awake()
    {
        if (hintUI != null)
            hintUI.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        if (hintUI != null)
        {
            hintUI.SetActive(true);
            Debug.Log("💡 ヒント表示：Cでしゃがむ");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        if (hintUI != null)
            hintUI.SetActive(false);
    }
}
