/*
 * Runs a flashlight pickup. Awake puts the object and its children on the Interactable layer and
 * fits a solid BoxCollider around its renderers. The prompt text comes from LanguageManager, is
 * refreshed on language changes while enabled, and falls back to the serialized text. The first
 * successful Interact grants the flashlight to a PlayerStateController, notifies the bound
 * TutorialProgressController, and optionally deactivates the object. After that, CanInteract
 * returns false.
 */
using UnityEngine;

/// <summary>
/// 懐中電灯取得地点にアタッチ。プレイヤーが近づき E で懐中電灯を手に入れ <see cref="TutorialProgressController"/>へ通知する。
/// Colliderが見つからない場合は runtime で BoxCollider を補う。
/// </summary>
public class TutorialFlashlightPickup : MonoBehaviour, IInteractable
{
    [SerializeField] private string interactText = "E：懐中電灯を拾う";
    [SerializeField] private bool deactivateOnPickup = true;

    private bool pickedUp;
    private TutorialProgressController progress;
    private string localizedInteractText; // 翻訳済みの案内文

    private void Awake()
    {
        EnsureInteractableSetup();
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled pickup stops receiving language
        // events.
        LanguageManager.LanguageChanged += OnLanguageChanged;
        LanguageManager.WhenReady(RefreshLocalizedInteractText);
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string langCode)
    {
        RefreshLocalizedInteractText();
    }

    private void RefreshLocalizedInteractText()
    {
        localizedInteractText = LanguageManager.GetString(
            "Interaction",
            "PICKUP_FLASHLIGHT",
            interactText);
    }

    /// <summary>
    /// 動的スポーン時に呼び出し先の <see cref="TutorialProgressController"/>を紐づける。
    /// </summary>
    public void BindProgress(TutorialProgressController controller)
    {
        progress = controller;
    }

    /// <summary>
    /// Interactable レイヤー・ Collider を保証する。
    /// </summary>
    public void EnsureInteractableSetup()
    {
        int layer = LayerMask.NameToLayer("Interactable");
        // NameToLayer returns -1 for an undefined layer, in which case layers are left unchanged.
        if (layer >= 0)
        {
            SetLayerRecursive(gameObject, layer);
        }

        BoxCollider col = GetComponent<BoxCollider>();
        if (col == null)
        {
            col = gameObject.AddComponent<BoxCollider>();
        }

        // Inactive children are included, and their world bounds are merged starting from the
        // first renderer.
        Renderer[] rends = GetComponentsInChildren<Renderer>(true);
        if (rends != null && rends.Length > 0)
        {
            Bounds world = rends[0].bounds;
            for (int i = 1; i < rends.Length; i++)
            {
                if (rends[i] != null)
                {
                    world.Encapsulate(rends[i].bounds);
                }
            }

            // The centre is converted with InverseTransformPoint and the size is divided by the
            // absolute lossy scale. For example, a scale of 2 and a world width of 0.4 give 0.2,
            // which becomes 0.27 after padding and 0.55 after the minimum.
            Vector3 localCenter = transform.InverseTransformPoint(world.center);
            Vector3 worldSize = world.size;
            Vector3 scale = transform.lossyScale;
            Vector3 localSize = new Vector3(
                SafeDiv(worldSize.x, Mathf.Abs(scale.x)),
                SafeDiv(worldSize.y, Mathf.Abs(scale.y)),
                SafeDiv(worldSize.z, Mathf.Abs(scale.z)));

            // Pads the box by 35% and clamps each axis between (0.55, 0.40, 0.55) and (1.2, 0.9,
            // 1.2).
            localSize *= 1.35f;
            localSize = Vector3.Max(localSize, new Vector3(0.55f, 0.40f, 0.55f));
            localSize = Vector3.Min(localSize, new Vector3(1.2f, 0.9f, 1.2f));

            col.center = localCenter;
            col.size = localSize;
        }
        else if (col.size.sqrMagnitude < 0.01f)
        {
            col.center = new Vector3(0f, 0.2f, 0f);
            col.size = new Vector3(0.7f, 0.5f, 0.7f);
        }

        // The collider is left solid, not a trigger, on every path.
        col.isTrigger = false;
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        return !pickedUp && interactor != null;
    }

    public string GetInteractText(PlayerInteractor interactor)
    {
        // If no localized text has been stored yet, it is fetched now before being returned.
        if (string.IsNullOrEmpty(localizedInteractText))
        {
            RefreshLocalizedInteractText();
        }

        return localizedInteractText;
    }

    public void Interact(PlayerInteractor interactor)
    {
        if (!CanInteract(interactor)) return;

        // Set first so that CanInteract rejects any later call, even when no player or progress
        // controller is found below.
        pickedUp = true;

        PlayerStateController player = null;
        if (interactor != null)
        {
            player = interactor.GetComponentInParent<PlayerStateController>();
        }

        // Falls back to a scene-wide search when the interactor has no PlayerStateController above
        // it.
        if (player == null)
        {
            player = FindObjectOfType<PlayerStateController>();
        }

        if (player != null)
        {
            player.GrantFlashlight();
        }

        if (progress != null)
        {
            progress.OnFlashlightPickedUp();
        }

        if (deactivateOnPickup)
        {
            gameObject.SetActive(false);
        }
    }

    private static float SafeDiv(float a, float b)
    {
        // Divides only when b exceeds 0.0001; otherwise it returns a unchanged, so a zero scale
        // axis keeps the world size instead of producing infinity.
        if (b > 0.0001f)
        {
            return a / b;
        }

        return a;
    }

    private static void SetLayerRecursive(GameObject go, int layer)
    {
        if (go == null) return;

        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayerRecursive(t.GetChild(i).gameObject, layer);
        }
    }
}
