/*
 * Runs the tutorial as a phase machine that advances in one direction. It waits for the opening
 * text manager to finish, or starts at once if there is none or it has already finished. It then
 * sets the find-flashlight objective and shows a timed keyboard hint. Pickup and trigger
 * components call OnFlashlightPickedUp, OnCrouchPassageApproached and OnCrouchPassageCleared. Each
 * of these checks the current phase, updates the objective through ObjectiveManager and hands a
 * new hint coroutine to RestartHint, which stops the previous one first. Hint roots and
 * CanvasGroups can come from the Inspector, from the Bind methods, or from a scene search by
 * object name. tutorialText is the fallback label, and the crouch gate collider stays blocking
 * until the flashlight is picked up.
 */
using System.Collections;
using UnityEngine;
using TMPro;



public class TutorialProgressController : MonoBehaviour
{
    /// <summary>
    /// Phases are only moved forward. ReachCrouchPassage is set only by OnCrouchPassageApproached.
    /// TutorialComplete is set only after the crouch hint has finished fading in
    /// FadeOutCrouchThenComplete.
    /// </summary>
    public enum Phase
    {
        FindFlashlight,
        FlashlightPickedUp,
        ReachCrouchPassage,
        CrouchPassageCleared,
        TutorialComplete
    }

    [SerializeField]
    [TextArea(3, 6)]
    private string textMove = "移動　WASD\nジャンプ　Space\nダッシュ　Shift";

    [SerializeField]
    private string textFlashlight = "F：ライトをつける / 消す";

    [SerializeField]
    private string textCrouch = "しゃがむ／立ち上がる　C / Ctrl";

    [SerializeField]
    private string objectiveFindFlashlight = "懐中電灯を探そう";

    [SerializeField]
    private string objectiveCrouchThrough = "潜り抜けて先に進め";

    /// <summary>
    /// Seconds the keyboard hint stays fully visible. It fades afterwards only if the phase is
    /// still FindFlashlight.
    /// </summary>
    [SerializeField]
    private float moveHintHoldDuration = 8f;

    /// <summary>
    /// Seconds the flashlight hint stays fully visible before it fades. The wait starts after the
    /// keyboard hint has faded.
    /// </summary>
    [SerializeField]
    private float flashlightHintHoldDuration = 6f;

    /// <summary>
    /// Length in seconds of every hint fade. Zero or less hides the hint at once in FadeHintOut.
    /// </summary>
    [SerializeField]
    private float hintFadeOutDuration = 2f;

    [SerializeField]
    private GameObject tutorialCanvasRoot;

    /// <summary>
    /// Each hint is a root object with an optional CanvasGroup. A null group makes
    /// ShowHintImmediate read one from the root, while FadeHintOut just deactivates the root.
    /// </summary>
    [SerializeField]
    private GameObject keyboardHintRoot;
    [SerializeField]
    private CanvasGroup keyboardHintGroup;

    [SerializeField]
    private GameObject flashlightHintRoot;
    [SerializeField]
    private CanvasGroup flashlightHintGroup;

    [SerializeField]
    private GameObject crouchHintRoot;
    [SerializeField]
    private CanvasGroup crouchHintGroup;

    /// <summary>
    /// Label used instead of a hint root whenever that root is missing. Its CanvasGroup is read
    /// from the same object.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI tutorialText;

    [SerializeField]
    private CanvasGroup tutorialTextGroup;

    [SerializeField]
    private TutorialFlashlightPickup flashlightPickup;

    [SerializeField]
    private PlayerStateController playerState;

    [SerializeField]
    private OpeningTextManager openingTextManager;

    [SerializeField]
    private TutorialHintTrigger crouchEntranceTrigger;

    [SerializeField]
    private TutorialHintTrigger crouchCompleteTrigger;

    /// <summary>
    /// Collider that blocks the crouch passage. SetCrouchGateBlocking enables or disables it.
    /// </summary>
    [SerializeField]
    private Collider crouchGate;


    private Phase phase = Phase.FindFlashlight;
    /// <summary>
    /// Lets LateUpdate apply the find-flashlight objective exactly once, on the first LateUpdate
    /// after tutorialStarted becomes true.
    /// </summary>
    private bool startObjectiveApplied;
    /// <summary>
    /// Guards BeginTutorialAfterOpening so the start sequence runs once, even if both the finished
    /// event and the IsFinished check trigger it.
    /// </summary>
    private bool tutorialStarted;
    /// <summary>
    /// The crouch hint is shown at most once. After that OnCrouchPassageApproached returns early.
    /// </summary>
    private bool crouchHintShown;
    /// <summary>
    /// Wrapper coroutine from RestartHint. WrapHint sets it back to null when the routine ends on
    /// its own.
    /// </summary>
    private Coroutine hintCo;
    /// <summary>
    /// Keeps the exact instance that was subscribed to. UnsubscribeOpening removes the handler from
    /// that instance even if openingTextManager is rebound later.
    /// </summary>
    private OpeningTextManager subscribedOpening;
    /// <summary>
    /// If textCrouch equals this string, GetCrouchHintFallback replaces it with CrouchHintDisplay.
    /// </summary>
    private const string LegacyCrouchHint = "しゃがむ　C / Ctrl";
    private const string CrouchHintDisplay = "しゃがむ／立ち上がる　C / Ctrl";

    public Phase CurrentPhase => phase;

    /// <summary>
    /// Puts references and UI into a known hidden state before any phase logic runs. It clears
    /// flashlight ownership so the gate and the ownership check in OnCrouchPassageApproached both
    /// start from no flashlight.
    /// </summary>
    private void Awake()
    {
        if (playerState == null)
        {
            playerState = FindObjectOfType<PlayerStateController>();
        }

        // Resolved before HideAllHintsImmediate, so hint objects found by name are hidden as well.
        ResolveHintRoots();
        DisableLegacyFadeText();
        EnsureTextGroup();
        if (flashlightPickup != null)
        {
            flashlightPickup.BindProgress(this);
        }

        if (playerState != null)
        {
            playerState.SetFlashlightOwned(false);
        }

        SetCrouchGateBlocking(true);
        // Writes the crouch label now, while the hint is hidden, so the text is already in place
        // when the hint appears.
        ApplyCrouchHintLabel();
        HideAllHintsImmediate();
        KeepCanvasAlive();
    }

    /// <summary>
    /// Subscribing here rather than in Awake lets a BindOpening call made after Awake take effect.
    /// </summary>
    private void Start()
    {
        phase = Phase.FindFlashlight;
        crouchHintShown = false;
        tutorialStarted = false;
        SubscribeOpeningOrStart();
    }

    /// <summary>
    /// Removes the event handler so the opening manager no longer calls back into a destroyed
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeOpening();
    }

    /// <summary>
    /// Sets the find-flashlight objective once, on the LateUpdate after the tutorial starts, if the
    /// phase is still FindFlashlight. BeginTutorialLocalized sets the same objective again after
    /// its language wait.
    /// </summary>
    private void LateUpdate()
    {
        if (!tutorialStarted)
            return;

        if (startObjectiveApplied)
            return;

        startObjectiveApplied = true;

        if (phase == Phase.FindFlashlight)
        {
            ApplyObjective("Tutorial", "OBJECTIVE_FIND_FLASHLIGHT", objectiveFindFlashlight);
        }
    }

    public void NotifyNearPickup()
    {
    }

    /// <summary>
    /// Accepts FindFlashlight, or a repeated call in FlashlightPickedUp, which restarts the
    /// flashlight hint. Later phases are ignored. The timed hint fades only while the phase is
    /// still FlashlightPickedUp.
    /// </summary>
    public void OnFlashlightPickedUp()
    {
        if (phase != Phase.FindFlashlight && phase != Phase.FlashlightPickedUp)
            return;

        phase = Phase.FlashlightPickedUp;
        ApplyObjective("Tutorial", "OBJECTIVE_CROUCH_THROUGH", objectiveCrouchThrough);
        SetCrouchGateBlocking(false);
        RestartHint(ShowTimedHintRoutine(flashlightHintRoot, flashlightHintGroup, GetFlashlightHintText(), Phase.FlashlightPickedUp, flashlightHintHoldDuration));
    }

    /// <summary>
    /// Needs the player to own the flashlight. Approaching the passage earlier does nothing and can
    /// succeed later, because crouchHintShown stays false.
    /// </summary>
    public void OnCrouchPassageApproached()
    {
        if (phase == Phase.CrouchPassageCleared || phase == Phase.TutorialComplete)
            return;

        if (playerState == null || !playerState.OwnsFlashlight)
            return;

        if (crouchHintShown)
            return;

        phase = Phase.ReachCrouchPassage;
        crouchHintShown = true;
        ApplyObjective("Tutorial", "OBJECTIVE_CROUCH_THROUGH", objectiveCrouchThrough);
        ApplyCrouchHintLabel();
        // Persistent: this hint stays visible until OnCrouchPassageCleared fades it.
        RestartHint(ShowPersistentHintRoutine(crouchHintRoot, crouchHintGroup, GetCrouchHintText()));
    }

    /// <summary>
    /// There is no ownership check, so the phase jumps to CrouchPassageCleared from any earlier
    /// phase. A repeat call while the fade runs is ignored by the guard.
    /// </summary>
    public void OnCrouchPassageCleared()
    {
        if (phase == Phase.CrouchPassageCleared || phase == Phase.TutorialComplete)
            return;

        phase = Phase.CrouchPassageCleared;
        ApplyObjective("Tutorial", "OBJECTIVE_CROUCH_THROUGH", objectiveCrouchThrough);
        RestartHint(FadeOutCrouchThenComplete());
    }

    /// <summary>
    /// Also hands this controller to the new pickup through BindProgress. A null pickup just clears
    /// the reference.
    /// </summary>
    public void BindFlashlight(TutorialFlashlightPickup pickup)
    {
        flashlightPickup = pickup;
        if (flashlightPickup != null)
        {
            flashlightPickup.BindProgress(this);
        }
    }

    /// <summary>
    /// Clears the group and reads it again from the new text object, so a group belonging to the
    /// previous text is never faded.
    /// </summary>
    public void BindTutorialText(TextMeshProUGUI text)
    {
        tutorialText = text;
        tutorialTextGroup = null;

        if (tutorialText != null)
        {
            tutorialTextGroup = tutorialText.GetComponent<CanvasGroup>();
        }
    }

    /// <summary>
    /// Replaces every hint reference, including nulls. It does not look up groups here and hides
    /// everything afterwards.
    /// </summary>
    public void BindTutorialHints(
        GameObject canvas,
        GameObject keyboard,
        CanvasGroup kbGroup,
        GameObject flashlight,
        CanvasGroup flGroup,
        GameObject crouch,
        CanvasGroup crGroup)
    {
        tutorialCanvasRoot = canvas;
        keyboardHintRoot = keyboard;
        keyboardHintGroup = kbGroup;
        flashlightHintRoot = flashlight;
        flashlightHintGroup = flGroup;
        crouchHintRoot = crouch;
        crouchHintGroup = crGroup;
        HideAllHintsImmediate();
        KeepCanvasAlive();
    }

    public void BindKeyboardHint(GameObject root, CanvasGroup group)
    {
        keyboardHintRoot = root;
        keyboardHintGroup = group;
        HideHintImmediate(keyboardHintRoot, keyboardHintGroup);
        KeepCanvasAlive();
    }

    /// <summary>
    /// Binds each non-null trigger to this controller with its HintKind, entrance or completion.
    /// </summary>
    public void BindCrouchTriggers(TutorialHintTrigger entrance, TutorialHintTrigger complete)
    {
        crouchEntranceTrigger = entrance;
        crouchCompleteTrigger = complete;

        if (crouchEntranceTrigger != null)
        {
            crouchEntranceTrigger.Bind(this, TutorialHintTrigger.HintKind.CrouchEntrance);
        }

        if (crouchCompleteTrigger != null)
        {
            crouchCompleteTrigger.Bind(this, TutorialHintTrigger.HintKind.CrouchComplete);
        }
    }

    /// <summary>
    /// The gate follows current ownership, so binding it after pickup leaves it open.
    /// </summary>
    public void BindCrouchGate(Collider gate)
    {
        crouchGate = gate;

        bool hasFlashlight = playerState != null && playerState.OwnsFlashlight;
        SetCrouchGateBlocking(!hasFlashlight);
    }

    public void BindPlayer(PlayerStateController state)
    {
        playerState = state;
    }

    public void BindOpening(OpeningTextManager opening)
    {
        openingTextManager = opening;
    }

    /// <summary>
    /// FindObjectOfType with true also finds an inactive opening manager. A missing or already
    /// finished one starts the tutorial immediately.
    /// </summary>
    private void SubscribeOpeningOrStart()
    {
        if (openingTextManager == null)
        {
            openingTextManager = FindObjectOfType<OpeningTextManager>(true);
        }

        if (openingTextManager == null || openingTextManager.IsFinished)
        {
            BeginTutorialAfterOpening();
            return;
        }

        subscribedOpening = openingTextManager;
        subscribedOpening.OnOpeningFinished += HandleOpeningFinished;
        // Checks IsFinished again after subscribing in case the opening finished in between. The
        // tutorialStarted guard prevents a double start.
        if (subscribedOpening.IsFinished)
            HandleOpeningFinished();
    }

    /// <summary>
    /// Unsubscribes first, so a later event does nothing.
    /// </summary>
    private void HandleOpeningFinished()
    {
        UnsubscribeOpening();
        BeginTutorialAfterOpening();
    }

    private void UnsubscribeOpening()
    {
        if (subscribedOpening == null) return;
        subscribedOpening.OnOpeningFinished -= HandleOpeningFinished;
        subscribedOpening = null;
    }

    private void BeginTutorialAfterOpening()
    {
        if (tutorialStarted) return;
        tutorialStarted = true;
        StartCoroutine(BeginTutorialLocalized());
    }

    /// <summary>
    /// The objective and the keyboard hint text are read only after the LanguageManager wait
    /// completes.
    /// </summary>
    private IEnumerator BeginTutorialLocalized()
    {
        yield return LanguageManager.WaitUntilInitialized();
        ApplyObjective("Tutorial", "OBJECTIVE_FIND_FLASHLIGHT", objectiveFindFlashlight);
        KeepCanvasAlive();
        RestartHint(ShowKeyboardHintRoutine());
    }


    /// <summary>
    /// Hides the other hints and the fallback text first, so only the keyboard hint is visible.
    /// </summary>
    private IEnumerator ShowKeyboardHintRoutine()
    {
        HideHintImmediate(flashlightHintRoot, flashlightHintGroup);
        HideHintImmediate(crouchHintRoot, crouchHintGroup);
        HideTextImmediate();
        ApplyHintLabel(keyboardHintRoot, GetMoveHintText());
        ShowHintImmediate(keyboardHintRoot, keyboardHintGroup);

        yield return new WaitForSeconds(moveHintHoldDuration);

        // Once the phase has moved on, the keyboard hint is left for FadeOutIfVisible in the next
        // hint routine.
        if (phase != Phase.FindFlashlight)
            yield break;

        yield return FadeHintOut(keyboardHintRoot, keyboardHintGroup, hintFadeOutDuration);
    }

    /// <summary>
    /// fallbackText becomes the root's label, or the tutorialText content when the root is missing.
    /// For example, with a 2 s fade and a 6 s hold, the keyboard hint fades for 2 s and the
    /// flashlight hint then holds for 6 s.
    /// </summary>
    private IEnumerator ShowTimedHintRoutine(
        GameObject root,
        CanvasGroup group,
        string fallbackText,
        Phase requiredPhase,
        float holdDuration)
    {
        yield return FadeOutIfVisible(keyboardHintRoot, keyboardHintGroup);
        HideHintImmediate(crouchHintRoot, crouchHintGroup);

        if (root != null)
        {
            ApplyHintLabel(root, fallbackText);
            ShowHintImmediate(root, group);
        }
        else
        {
            ShowTextImmediate(fallbackText);
        }

        yield return new WaitForSeconds(holdDuration);

        // Skips the fade if the phase has changed during the hold.
        if (phase != requiredPhase)
            yield break;

        if (root != null)
        {
            yield return FadeHintOut(root, group, hintFadeOutDuration);
        }
        else
        {
            yield return FadeHintOut(
                tutorialText != null ? tutorialText.gameObject : null,
                tutorialTextGroup,
                hintFadeOutDuration);
        }
    }

    /// <summary>
    /// Fades the keyboard hint, the flashlight hint and the visible fallback text one after
    /// another. At worst this takes three fade durations, 6 s with the default 2 s, before the new
    /// hint appears. The hint is never hidden by this routine.
    /// </summary>
    private IEnumerator ShowPersistentHintRoutine(
        GameObject root,
        CanvasGroup group,
        string fallbackText)
    {
        yield return FadeOutIfVisible(keyboardHintRoot, keyboardHintGroup);
        yield return FadeOutIfVisible(flashlightHintRoot, flashlightHintGroup);

        if (tutorialTextGroup != null && tutorialText != null && tutorialText.gameObject.activeSelf && tutorialTextGroup.alpha > 0.01f)
        {
            yield return FadeHintOut(tutorialText.gameObject, tutorialTextGroup, hintFadeOutDuration);
        }

        if (root != null)
        {
            ApplyHintLabel(root, fallbackText);
            ShowHintImmediate(root, group);
        }
        else
        {
            ShowTextImmediate(fallbackText);
        }
    }

    /// <summary>
    /// Marks the tutorial complete only after the crouch hint has faded and every other hint and
    /// the text are hidden.
    /// </summary>
    private IEnumerator FadeOutCrouchThenComplete()
    {
        if (IsHintVisible(crouchHintRoot, crouchHintGroup))
        {
            yield return FadeHintOut(crouchHintRoot, crouchHintGroup, hintFadeOutDuration);
        }
        else
        {
            HideHintImmediate(crouchHintRoot, crouchHintGroup);
        }

        HideHintImmediate(keyboardHintRoot, keyboardHintGroup);
        HideHintImmediate(flashlightHintRoot, flashlightHintGroup);
        HideTextImmediate();
        KeepCanvasAlive();
        phase = Phase.TutorialComplete;
    }

    /// <summary>
    /// A hint that is not visible, such as an active root at zero alpha, is still deactivated so it
    /// is left in the hidden state.
    /// </summary>
    private IEnumerator FadeOutIfVisible(GameObject root, CanvasGroup group)
    {
        if (!IsHintVisible(root, group))
        {
            HideHintImmediate(root, group);
            yield break;
        }

        yield return FadeHintOut(root, group, hintFadeOutDuration);
    }

    /// <summary>
    /// Fades from the current alpha, not from 1, so a half-faded hint continues smoothly. With from
    /// 1 and duration 2, after 0.5 s t is 0.25, SmoothStep gives 0.15625 and alpha is 0.84375.
    /// After 1 s alpha is 0.5.
    /// </summary>
    private IEnumerator FadeHintOut(GameObject root, CanvasGroup target, float duration)
    {
        if (target == null)
        {
            if (root != null)
            {
                root.SetActive(false);
            }

            KeepCanvasAlive();
            yield break;
        }

        float from = target.alpha;
        if (duration <= 0f)
        {
            target.alpha = 0f;
            if (root != null)
            {
                root.SetActive(false);
            }

            KeepCanvasAlive();
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            float smoothT = Mathf.SmoothStep(0f, 1f, t);
            target.alpha = Mathf.Lerp(from, 0f, smoothT);
            yield return null;
        }

        target.alpha = 0f;
        // Deactivates the root once it is transparent. KeepCanvasAlive then ensures hiding a child
        // never leaves the canvas inactive.
        if (root != null)
        {
            root.SetActive(false);
        }

        KeepCanvasAlive();
    }

    /// <summary>
    /// Stopping the wrapper also stops the nested routine it is yielding on, so only the newest
    /// hint routine drives the UI.
    /// </summary>
    private void RestartHint(IEnumerator routine)
    {
        if (hintCo != null)
        {
            StopCoroutine(hintCo);
        }

        hintCo = StartCoroutine(WrapHint(routine));
    }

    /// <summary>
    /// Clears hintCo only on natural completion. When the wrapper is stopped, RestartHint
    /// overwrites hintCo immediately anyway.
    /// </summary>
    private IEnumerator WrapHint(IEnumerator routine)
    {
        yield return routine;
        hintCo = null;
    }

    /// <summary>
    /// Activates the canvas before the root so the hint can show. Raycasts and interaction are
    /// turned off so hints never catch input.
    /// </summary>
    private void ShowHintImmediate(GameObject root, CanvasGroup group)
    {
        KeepCanvasAlive();

        if (root == null)
        {
            return;
        }

        root.SetActive(true);
        if (group == null)
        {
            group = root.GetComponent<CanvasGroup>();
        }

        if (group != null)
        {
            group.alpha = 1f;
            group.blocksRaycasts = false;
            group.interactable = false;
        }
    }

    private void HideHintImmediate(GameObject root, CanvasGroup group)
    {
        if (group != null)
        {
            group.alpha = 0f;
        }

        if (root != null)
        {
            root.SetActive(false);
        }

        KeepCanvasAlive();
    }

    private void HideAllHintsImmediate()
    {
        HideHintImmediate(keyboardHintRoot, keyboardHintGroup);
        HideHintImmediate(flashlightHintRoot, flashlightHintGroup);
        HideHintImmediate(crouchHintRoot, crouchHintGroup);
        HideTextImmediate();
        KeepCanvasAlive();
    }

    /// <summary>
    /// An active root without a group counts as visible. With a group, alpha must be above 0.01.
    /// </summary>
    private static bool IsHintVisible(GameObject root, CanvasGroup group)
    {
        if (root == null || !root.activeSelf)
            return false;

        if (group == null)
            return true;

        return group.alpha > 0.01f;
    }

    /// <summary>
    /// Called from every show and hide path. While the canvas reference is null it runs
    /// ResolveHintRoots again, which may scan every Transform in the scene.
    /// </summary>
    private void KeepCanvasAlive()
    {
        if (tutorialCanvasRoot == null)
        {
            ResolveHintRoots();
        }

        if (tutorialCanvasRoot != null && !tutorialCanvasRoot.activeSelf)
        {
            tutorialCanvasRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Turns off TutorialFadeText so that component does not also drive the label. Word wrapping is
    /// disabled before the text is set.
    /// </summary>
    private void ShowTextImmediate(string text)
    {
        if (tutorialText == null)
            return;

        DisableLegacyFadeText();
        EnsureTextGroup();
        tutorialText.gameObject.SetActive(true);
        tutorialText.enableWordWrapping = false;
        tutorialText.text = text;

        if (tutorialTextGroup != null)
        {
            tutorialTextGroup.alpha = 1f;
            tutorialTextGroup.blocksRaycasts = false;
            tutorialTextGroup.interactable = false;
        }
    }

    /// <summary>
    /// Clears the text as well as hiding it, so a reactivated label starts empty.
    /// </summary>
    private void HideTextImmediate()
    {
        if (tutorialTextGroup != null)
        {
            tutorialTextGroup.alpha = 0f;
        }

        if (tutorialText != null)
        {
            tutorialText.text = "";
            tutorialText.gameObject.SetActive(false);
        }
    }

    private void EnsureTextGroup()
    {
        if (tutorialText == null)
            return;

        if (tutorialTextGroup == null)
        {
            tutorialTextGroup = tutorialText.GetComponent<CanvasGroup>();
        }

        if (tutorialTextGroup != null)
        {
            tutorialTextGroup.blocksRaycasts = false;
            tutorialTextGroup.interactable = false;
        }
    }

    private void DisableLegacyFadeText()
    {
        if (tutorialText == null)
            return;

        TutorialFadeText legacy = tutorialText.GetComponent<TutorialFadeText>();
        if (legacy != null)
        {
            legacy.enabled = false;
        }
    }

    /// <summary>
    /// Fills only null references, so Inspector and Bind values take precedence. The three hints
    /// are looked up as direct children of the canvas. Only the keyboard hint also gets a
    /// scene-wide search by its own name, and groups are read from whichever roots were found.
    /// </summary>
    private void ResolveHintRoots()
    {
        if (tutorialCanvasRoot == null)
        {
            tutorialCanvasRoot = FindNamedObject("Tutorial_HintCanvas");
        }

        if (tutorialCanvasRoot != null)
        {
            if (keyboardHintRoot == null)
            {
                Transform found = tutorialCanvasRoot.transform.Find("KeyboardHint");
                if (found != null)
                {
                    keyboardHintRoot = found.gameObject;
                }
            }

            if (flashlightHintRoot == null)
            {
                Transform found = tutorialCanvasRoot.transform.Find("FlashlightHint");
                if (found != null)
                {
                    flashlightHintRoot = found.gameObject;
                }
            }

            if (crouchHintRoot == null)
            {
                Transform found = tutorialCanvasRoot.transform.Find("CrouchHint");
                if (found != null)
                {
                    crouchHintRoot = found.gameObject;
                }
            }
        }

        if (keyboardHintRoot == null)
        {
            keyboardHintRoot = FindNamedObject("Tutorial_KeyboardHint");
        }

        if (keyboardHintGroup == null && keyboardHintRoot != null)
        {
            keyboardHintGroup = keyboardHintRoot.GetComponent<CanvasGroup>();
        }

        if (flashlightHintGroup == null && flashlightHintRoot != null)
        {
            flashlightHintGroup = flashlightHintRoot.GetComponent<CanvasGroup>();
        }

        if (crouchHintGroup == null && crouchHintRoot != null)
        {
            crouchHintGroup = crouchHintRoot.GetComponent<CanvasGroup>();
        }
    }

    /// <summary>
    /// GameObject.Find only returns active objects. The fallback scans all Transforms, including
    /// inactive ones, and returns the first match by name.
    /// </summary>
    private static GameObject FindNamedObject(string objectName)
    {
        GameObject found = GameObject.Find(objectName);
        if (found != null)
        {
            return found;
        }

        Transform[] transforms = FindObjectsOfType<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i] != null && transforms[i].name == objectName)
            {
                return transforms[i].gameObject;
            }
        }

        return null;
    }

    private void SetCrouchGateBlocking(bool blocking)
    {
        if (crouchGate == null)
            return;

        // Flashlight gate is a solid collider until pickup.
        crouchGate.enabled = blocking;
    }

    /// <summary>
    /// Does nothing when no ObjectiveManager instance exists.
    /// </summary>
    private void ApplyObjective(string table, string key, string fallbackBody)
    {
        if (ObjectiveManager.Instance != null)
        {
            ObjectiveManager.Instance.SetObjective(table, key, fallbackBody);
        }
    }

    private string GetMoveHintText()
    {
        return LanguageManager.GetString("Tutorial", "HINT_MOVE", textMove);
    }

    private string GetFlashlightHintText()
    {
        return LanguageManager.GetString("Tutorial", "HINT_FLASHLIGHT", textFlashlight);
    }

    /// <summary>
    /// Returns CrouchHintDisplay when textCrouch is empty or equals LegacyCrouchHint. Any other
    /// value is returned unchanged.
    /// </summary>
    private string GetCrouchHintFallback()
    {
        if (string.IsNullOrEmpty(textCrouch) || textCrouch == LegacyCrouchHint)
            return CrouchHintDisplay;
        return textCrouch;
    }

    private string GetCrouchHintText()
    {
        return LanguageManager.GetString("Tutorial", "HINT_CROUCH", GetCrouchHintFallback());
    }

    /// <summary>
    /// Writes to the first TextMeshProUGUI on the root or its children, inactive ones included.
    /// Without one, nothing is written.
    /// </summary>
    private void ApplyHintLabel(GameObject root, string text)
    {
        if (root == null)
            return;
        var tmp = root.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
            tmp.text = text;
    }

    private void ApplyCrouchHintLabel()
    {
        ApplyHintLabel(crouchHintRoot, GetCrouchHintText());
    }
}
