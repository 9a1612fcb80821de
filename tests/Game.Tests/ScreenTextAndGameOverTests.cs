/*
 * Checks tutorial and hint text, a screen fade, a dropdown sample and the game-over flow. Several
 * tests set Time.timeScale to 0 first, so the fades must advance on unscaled time. Others tap keys
 * and read SceneManager's active scene name, which stays "" until something loads a scene. Each
 * test resets the host in its constructor, builds objects with Scene, and steps time with Host.
 */
using System;
using System.Linq;
using Cinemachine;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class ScreenTextAndGameOverTests
{
    public ScreenTextAndGameOverTests() => Host.Reset();

    [Fact]
    public void TutorialFadeTextFadesInHoldsFadesOutAndDeactivatesWhilePaused()
    {
        // Time is frozen before the fade exists, and the text is fully transparent as soon as it
        // wakes.
        Time.timeScale = 0f;
        var text = Scene.Add<TextMeshProUGUI>("Hint");
        text.gameObject.AddComponent<TutorialFadeText>().With(("fadeDuration", 0.5f), ("displayDuration", 1f));
        Assert.Equal(0f, text.color.a);

        // The timeline is a 0.5 s fade in, a 1 s hold and a 0.5 s fade out. The checks fall at
        // 0.25, 0.75, 1.75 and 2.25 s: half, full, half, then gone with the object deactivated.
        Host.Run(0.25f);
        Assert.InRange(text.color.a, 0.3f, 0.7f);
        Host.Run(0.5f);
        Assert.Equal(1f, text.color.a);
        Host.Run(1f);
        Assert.InRange(text.color.a, 0.3f, 0.7f);
        Host.Run(0.5f);
        Assert.Equal(0f, text.color.a);
        Assert.False(text.gameObject.activeSelf);
    }

    [Fact]
    public void HintShowsOnlyWhileThePlayerIsInsideTheTrigger()
    {
        var hint = new GameObject("CrouchHint");
        // The trigger is a 4 m box around the origin. The hint object starts active, so the first
        // frame with the player away must hide it.
        Scene.Trigger<HintTextTrigger>("HintZone", Vector3.zero, new Vector3(4f, 4f, 4f)).With(("hintUI", hint));
        // The player is found through its Player tag and is given a CharacterController body to
        // enter the trigger with.
        var player = Scene.Add<CharacterController>("Player").With();
        player.tag = "Player";
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        Assert.False(hint.activeSelf);

        player.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.True(hint.activeSelf);
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.1f);
        Assert.False(hint.activeSelf);
    }

    [Fact]
    public void ScreenFadeRunsOnUnscaledTimeAndBlocksRaycastsWhileDark()
    {
        Time.timeScale = 0f;
        var panel = Scene.Add<Image>("FadePanel").With();
        panel.color = Color.black;
        var fade = Scene.Add<SimpleScreenFade>("Fade").With(("fadePanel", panel));
        Assert.Equal(0f, panel.color.a);
        Assert.False(panel.raycastTarget);

        // Halfway through a 1 s fade out the panel is about half dark and already blocks raycasts.
        // Fading back in keeps them blocked until the alpha reaches 0.
        fade.StartCoroutine(fade.FadeOut(1f));
        Host.Run(0.5f);
        Assert.InRange(panel.color.a, 0.4f, 0.6f);
        Assert.True(panel.raycastTarget);
        Host.Run(0.6f);
        Assert.Equal(1f, panel.color.a);

        fade.StartCoroutine(fade.FadeIn(1f));
        Host.Run(0.5f);
        Assert.True(panel.raycastTarget);
        Host.Run(0.6f);
        Assert.Equal(0f, panel.color.a);
        Assert.False(panel.raycastTarget);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAnErrorWithoutSelection()
    {
        var text = Scene.Add<TextMeshProUGUI>("Result").With();
        var plain = Scene.Add<TMP_Dropdown>("Dropdown").With();
        var withPlaceholder = Scene.Add<TMP_Dropdown>("DropdownWithPlaceholder").With();
        var sample = Scene.Add<DropdownSample>("Sample")
            .With(("text", text), ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", withPlaceholder));
        var button = Scene.Add<Button>("Button").With();
        button.onClick.AddListener(sample.OnButtonClick);

        // The plain dropdown's value comes first, then the placeholder dropdown's. A value of -1
        // on the placeholder dropdown counts as no selection and gives the error text.
        plain.value = 2;
        withPlaceholder.value = 1;
        button.onClick.Invoke();
        Assert.Equal("Selected values:\n2 - 1", text.text);
        withPlaceholder.value = -1;
        button.onClick.Invoke();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    [Fact]
    public void GameOverPromptShowsTheLocalizedTextAfterGameOverAndQLoadsTheGameOverScene()
    {
        var prompt = Scene.Add<TextMeshProUGUI>("PressQ").With();
        prompt.text = "PRESS Q";
        var transition = Scene.Add<TransitionToGameOver>("Transition").With(("gameOverPromptUI", prompt.gameObject));
        // Before SetGameOverState the prompt is hidden after the first frame and Q loads nothing.
        // Afterwards its text is replaced and Q loads the game-over scene.
        Host.Frame();
        Assert.False(prompt.gameObject.activeSelf);
        Host.Tap(KeyCode.Q);
        Assert.Equal("", SceneManager.GetActiveScene().name);

        transition.SetGameOverState();
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("Press Q for Game Over", prompt.text);
        Host.Tap(KeyCode.Q);
        Assert.Equal("HobgoblinGameOver", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GameOverSceneShowsTheIntroCameraThenCyclesCamerasAndQReturnsToTitle()
    {
        var cameras = new[] { "Intro", "Left", "Right" }
            .Select(n => Scene.Add<CinemachineVirtualCamera>(n).With()).ToArray();
        var switcher = Scene.Add<GameOverCameraSwitcher>("Switcher").With(("cameras", cameras));
        var guide = Scene.Add<TextMeshProUGUI>("GameOverControlGuide").With();
        var controller = Scene.Add<GameOverSceneController>("GameOver")
            .With(("gameOverCameraSwitcher", switcher), ("controlGuideText", guide));
        // The live camera is the one with priority 50; the others sit at 0.
        int Live() => Array.FindIndex(cameras, c => c.Priority == 50);
        Host.Frame();
        Assert.Equal(0, Live());
        Assert.Equal(0, cameras[1].Priority);
        Assert.Equal("[ E / R ] Switch camera\n[ Q ] Return to menu", guide.text);

        // Until OnIntroFinished is called, the R and Q taps leave the intro camera live and load
        // no scene.
        Host.Tap(KeyCode.R);
        Host.Tap(KeyCode.Q);
        Assert.Equal(0, Live());
        Assert.Equal("", SceneManager.GetActiveScene().name);

        // Once the intro ends, cycling moves only between cameras 1 and 2. R from 2 wraps to 1,
        // and E from 1 wraps to 2, so the intro camera is not revisited.
        controller.OnIntroFinished();
        Assert.Equal(1, Live());
        Host.Tap(KeyCode.R);
        Assert.Equal(2, Live());
        Host.Tap(KeyCode.R);
        Assert.Equal(1, Live());
        Host.Tap(KeyCode.E);
        Assert.Equal(2, Live());
        Host.Tap(KeyCode.Q);
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
    }
}
