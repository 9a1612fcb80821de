/*
 * Runs a door that stays locked until the event manager reports the escape event finished. While
 * the player is in the trigger and the door is locked, each E press plays a rattle and shows a
 * timed locked message. Once unlocked, holding E for requiredHoldTime starts the opening, with a
 * chance of a scare sound partway through. Opening slerps the pivot toward openAngle of yaw from
 * its starting rotation; within one degree it snaps to the target and stops all further updates.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;

public class HeavyDoorController : MonoBehaviour
{
    [Header("Door Settings")]
    [SerializeField] private Transform doorPivot;
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float openSpeed = 1.5f;
    [SerializeField] private GameObject interactPromptUI;

    [Header("Locked Message UI")]
    [SerializeField] private GameObject lockedMessageUI;

    [Header("Interaction")]
    [SerializeField] private float requiredHoldTime = 1.5f;
    [SerializeField] private float messageDisplayTime = 2.0f;
    [SerializeField] private float fakeScareProbability = 0.5f;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip heavyOpenSE;
    [SerializeField] private AudioClip lockedRattleSE;
    [SerializeField] private AudioClip fakeScareSE;

    private bool isPlayerNear = false;
    private bool isOpening = false;
    private bool isOpen = false;
    /// <summary>
    /// The hold timer and the scare flag are reset on release and on leaving the trigger, so each
    /// hold attempt starts over.
    /// </summary>
    private float holdTimer = 0f;
    private bool hasPlayedFakeSound = false;

    private Quaternion closedRotation;
    private Quaternion targetOpenRotation;

    private void Start()
    {
        if (doorPivot == null)
        {
            doorPivot = transform;
        }

        closedRotation = doorPivot.rotation;
        // The Euler turn is applied on the right, so the door opens about its own local Y axis
        // from the closed rotation.
        targetOpenRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);

        if (interactPromptUI != null) interactPromptUI.SetActive(false);
        if (lockedMessageUI != null) lockedMessageUI.SetActive(false);

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    private void Update()
    {
        if (isOpen) return;

        // 玄関の鍵（脱出イベント完了フラグ）チェック
        if (isPlayerNear && !isOpening)
        {
            // A missing EventManager counts as locked, so the door can't open in a scene that has
            // none.
            bool isLocked = EventManager.Instance == null || !EventManager.Instance.isEscapeEventFinished;

            if (isLocked)
            {
                if (Input.GetKeyDown(KeyCode.E))
                {
                    PlayLockedSound();
                }
                return;
            }

            // 鍵が開いている場合
            if (interactPromptUI != null && !interactPromptUI.activeSelf)
            {
                // The prompt is also shown here, which covers the event finishing after the player
                // has already entered the trigger.
                interactPromptUI.SetActive(true);
            }

            if (Input.GetKey(KeyCode.E))
            {
                holdTimer += Time.deltaTime;

                // 捻り始めあたりで驚かせるSEを再生
                if (holdTimer > requiredHoldTime * 0.4f && !hasPlayedFakeSound)
                {
                    // Example: with requiredHoldTime 1.5 the roll happens once, after 0.6 s of
                    // holding. At the default probability of 0.5, about half of all holds play the
                    // scare.
                    hasPlayedFakeSound = true;
                    if (audioSource != null && fakeScareSE != null && Random.value <= fakeScareProbability)
                    {
                        audioSource.PlayOneShot(fakeScareSE);
                    }
                }

                if (holdTimer >= requiredHoldTime)
                {
                    StartOpening();
                }
            }
            else
            {
                holdTimer = 0f;
                hasPlayedFakeSound = false;
            }
        }

        // Sits outside the proximity block, so the door keeps opening after the player walks away.
        if (isOpening)
        {
            // Slerping from the current rotation each frame eases out, fast at first and slowing
            // near the target, which is why the one-degree snap below is needed.
            doorPivot.rotation = Quaternion.Slerp(
                doorPivot.rotation,
                targetOpenRotation,
                Time.deltaTime * openSpeed
            );

            if (Quaternion.Angle(doorPivot.rotation, targetOpenRotation) < 1.0f)
            {
                doorPivot.rotation = targetOpenRotation;
                isOpen = true;
                isOpening = false;
            }
        }
    }

    private void StartOpening()
    {
        if (isOpen || isOpening) return;

        isOpening = true;

        if (interactPromptUI != null) interactPromptUI.SetActive(false);
        if (lockedMessageUI != null) lockedMessageUI.SetActive(false);

        if (audioSource != null && heavyOpenSE != null)
        {
            audioSource.PlayOneShot(heavyOpenSE);
        }

        Debug.Log("🚪 固い扉をこじ開けた");
    }

    private void PlayLockedSound()
    {
        if (audioSource != null && lockedRattleSE != null)
        {
            audioSource.PlayOneShot(lockedRattleSE);
        }

        if (lockedMessageUI != null)
        {
            // Stopping the earlier routine restarts the timer, so rapid presses keep the message
            // up for the full time after the last press.
            StopAllCoroutines();
            StartCoroutine(ShowLockedMessageRoutine());
        }

        Debug.Log("🔒 扉は固く閉じられている");
    }

    private IEnumerator ShowLockedMessageRoutine()
    {
        lockedMessageUI.SetActive(true);
        yield return new WaitForSeconds(messageDisplayTime);
        lockedMessageUI.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // Entries during or after opening are ignored, so the prompt never reappears on an opening
        // door.
        if (isOpen || isOpening) return;

        isPlayerNear = true;

        bool hasManager = EventManager.Instance != null;
        bool isFinished = hasManager && EventManager.Instance.isEscapeEventFinished;

        Debug.Log($"🚪 [Door Check] プレイヤー接触: EventManagerあり={hasManager}, イベント完了フラグ={isFinished}");

        // イベントクリア済みの場合は、プレイヤー検知時点から E 選択肢を即時表示
        if (isFinished && interactPromptUI != null)
        {
            interactPromptUI.SetActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        isPlayerNear = false;
        holdTimer = 0f;
        hasPlayedFakeSound = false;

        if (interactPromptUI != null) interactPromptUI.SetActive(false);
        if (lockedMessageUI != null) lockedMessageUI.SetActive(false);
    }
}
