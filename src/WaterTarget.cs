/*
 * A fire target that the player puts out by using a carried water cup a set number of times.
 * CanInteract allows use only while the target is still burning and the player holds a WaterCup.
 * Interact counts the hit, plays a sizzle and reports the count to an optional Zone2EnemyDirector.
 * It then either swaps the cup to empty and weakens the flames, or clears the carried item and
 * runs the extinguish step. Awake records the starting light intensities and flame scales, so
 * dimming is always measured from the originals. The prompt template comes from LanguageManager,
 * is refreshed on language changes, and falls back to a built-in English string.
 */
using UnityEngine;

public class WaterTarget : MonoBehaviour, IInteractable
{
    [Header("Hit Settings")]
    [SerializeField] private int requiredHits = 3;

    /// <summary>
    /// Counts successful waterings. It is compared against requiredHits to decide between partial
    /// dimming and full extinguishing.
    /// </summary>
    private int currentHits = 0;

    [Header("Flame Settings")]
    [SerializeField] private Light[] flameLights;
    [SerializeField] private GameObject[] flameVisuals;

    [Header("Result Objects")]
    [SerializeField] private GameObject[] objectsToDisable;
    [SerializeField] private GameObject[] objectsToEnable;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip sizzleSE;

    [Header("Zone2 (Optional)")]
    [Tooltip("未設定なら従来どおり WaterTarget のみ動作する。Zone2 以外では空のままにする。")]
    [SerializeField] private Zone2EnemyDirector zone2EnemyDirector;

    private const string UseWaterFallback = "E : Use Water ({0} left)";

    /// <summary>
    /// Set once in ExtinguishCompletely and never cleared here, so after the final hit the target
    /// refuses all further interaction.
    /// </summary>
    private bool isExtinguished = false;

    /// <summary>
    /// Index-aligned with flameLights and sized from it in Awake. Null lights leave a 0 entry. The
    /// array stays null when no lights are assigned, and UpdateFlameStrength then skips lights.
    /// </summary>
    private float[] defaultLightIntensities;
    private Vector3[] defaultFlameScales;
    private string useWaterTemplate;

    void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
        LanguageManager.WhenReady(RefreshUseWaterTemplate);
    }

    void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so the static event does not keep calling a
        // disabled component.
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    void OnLanguageChanged(string language)
    {
        RefreshUseWaterTemplate();
    }

    void RefreshUseWaterTemplate()
    {
        useWaterTemplate = LanguageManager.GetString(
            "Interaction", "USE_WATER", UseWaterFallback);
    }

    void Awake()
    {
        // AudioSource設定
        if (audioSource == null)
        {
            // Uses an existing AudioSource first and adds one only if none exists, so audioSource
            // is non-null after Awake.
            audioSource = GetComponent<AudioSource>();

            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        if (audioSource != null)
        {
            // Keeps a found or added source from playing on its own. The sizzle is played only
            // through PlayOneShot.
            audioSource.playOnAwake = false;
        }

        // デフォルト値保存
        if (flameLights != null && flameLights.Length > 0)
        {
            defaultLightIntensities = new float[flameLights.Length];

            for (int i = 0; i < flameLights.Length; i++)
            {
                if (flameLights[i] != null)
                {
                    defaultLightIntensities[i] = flameLights[i].intensity;
                }
            }
        }

        if (flameVisuals != null && flameVisuals.Length > 0)
        {
            defaultFlameScales = new Vector3[flameVisuals.Length];

            for (int i = 0; i < flameVisuals.Length; i++)
            {
                if (flameVisuals[i] != null)
                {
                    defaultFlameScales[i] = flameVisuals[i].transform.localScale;
                }
            }
        }
    }

    public bool CanInteract(PlayerInteractor interactor)
    {
        if (isExtinguished)
            return false;

        if (interactor == null)
            return false;

        if (interactor.CarryState == null)
            return false;

        return interactor.CarryState.HasItem(PlayerCarryState.CarryItemType.WaterCup);
    }

    public string GetInteractText(PlayerInteractor interactor)
    {
        // Covers the prompt being asked for before the template was loaded.
        if (string.IsNullOrEmpty(useWaterTemplate))
        {
            RefreshUseWaterTemplate();
        }

        // With requiredHits 3 and one hit done, this gives "2 left".
        int remaining = requiredHits - currentHits;

        try
        {
            return string.Format(useWaterTemplate, remaining);
        }
        catch (System.FormatException)
        {
            // A translated template with a malformed placeholder is shown unformatted instead of
            // throwing.
            return useWaterTemplate;
        }
    }

    public void Interact(PlayerInteractor interactor)
    {
        Debug.Log("[WaterTarget] Interact呼び出し");
        if (!CanInteract(interactor))
            return;

        // Incremented before the director call, so the director receives 1 on the first watering.
        currentHits++;

        // SE
        if (audioSource != null && sizzleSE != null)
        {
            // Varies each sizzle by up to 5%. The pitch stays set on the source afterwards.
            audioSource.pitch =
                UnityEngine.Random.Range(0.95f, 1.05f);

            audioSource.PlayOneShot(sizzleSE);
        }

        // Zone2
        if (zone2EnemyDirector != null)
        {
            zone2EnemyDirector.OnWaterApplied(currentHits);
        }

        // Partial hits return an EmptyCup to the player. The final hit leaves them carrying
        // nothing.
        if (currentHits < requiredHits)
        {
            interactor.CarryState.SetItem(
                PlayerCarryState.CarryItemType.EmptyCup);

            UpdateFlameStrength();
        }
        else
        {
            interactor.CarryState.SetItem(
                PlayerCarryState.CarryItemType.None);

            ExtinguishCompletely();
        }
    }

    void UpdateFlameStrength()
    {
        if (flameLights != null && defaultLightIntensities != null)
        {
            // With 3 required hits: 1 hit gives 0.667 and 2 hits give 0.333. The 0.2 floor only
            // matters when requiredHits is above 5.
            float strength =
                Mathf.Clamp(
                    1f - ((float)currentHits / requiredHits),
                    0.2f,
                    1f
                );

            for (int i = 0; i < flameLights.Length; i++)
            {
                if (flameLights[i] != null)
                {
                    flameLights[i].intensity =
                        defaultLightIntensities[i] * strength;
                }
            }
        }

        if (flameVisuals != null && defaultFlameScales != null)
        {
            // Shrinks linearly toward 60% of the original scale. With 3 required: 1 hit gives
            // 0.867 and 2 hits give 0.733.
            float scale =
                Mathf.Lerp(
                    1f,
                    0.6f,
                    (float)currentHits / requiredHits
                );

            for (int i = 0; i < flameVisuals.Length; i++)
            {
                if (flameVisuals[i] != null)
                {
                    flameVisuals[i].transform.localScale =
                        defaultFlameScales[i] * scale;
                }
            }
        }
    }

    void ExtinguishCompletely()
    {
        // Set first so CanInteract rejects any further watering.
        isExtinguished = true;

        if (flameLights != null)
        {
            foreach (Light light in flameLights)
            {
                if (light != null)
                    light.enabled = false;
            }
        }

        if (flameVisuals != null)
        {
            foreach (GameObject visual in flameVisuals)
            {
                if (visual != null)
                    visual.SetActive(false);
            }
        }

        if (objectsToDisable != null)
        {
            foreach (GameObject obj in objectsToDisable)
            {
                if (obj != null)
                    obj.SetActive(false);
            }
        }

        if (objectsToEnable != null)
        {
            foreach (GameObject obj in objectsToEnable)
            {
                if (obj != null)
                    obj.SetActive(true);
            }
        }

        // 目標更新
        if (ObjectiveManager.Instance != null)
        {
            // The objective changes only when an ObjectiveManager instance exists.
            ObjectiveManager.Instance.SetObjective(
                "UI",
                "OBJECTIVE_PROCEED",
                "先へ進もう"
            );
        }
    }
}
