/*
 * Steps through pageKeys, showing each page's Tutorial-table text and the advance hint in the
 * opening panel. Start waits for localization before showing page 0. After that, Update moves one
 * page forward per Enter press. Stepping past the last key calls Finish, which hides the panel,
 * sets IsFinished and raises OnOpeningFinished; after that, Update ignores input.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 開幕のあらすじを 1 ページずつ表示し、Enter で進める。最後のページの後に閉じて
/// <see cref="OnOpeningFinished"/> を通知する（TutorialProgressController が待つ）。
/// </summary>
public class OpeningTextManager : MonoBehaviour
{
    [SerializeField] private GameObject openingRoot;
    [SerializeField] private TextMeshProUGUI openingText;
    [SerializeField] private TextMeshProUGUI nextText;
    [Tooltip("Tutorial テーブルのページキー（表示順）")]
    [SerializeField] private string[] pageKeys = { LocalizationKeys.OpeningPage00 };
    [SerializeField] private string advanceText = "Enterで進む";

    /// <summary>
    /// −1 means no page has been shown yet, which keeps Update from reacting to Enter before
    /// localization is ready.
    /// </summary>
    private int pageIndex = -1;

    public bool IsFinished { get; private set; }
    public event Action OnOpeningFinished;

    private void Start()
    {
        // Pages come from the tables, so the first one is shown once localization is ready.
        LanguageManager.WhenReady(() => ShowPage(0));
    }

    private void Update()
    {
        if (IsFinished || pageIndex < 0) return;
        if (WasEnterPressed())
        {
            ShowPage(pageIndex + 1);
        }
    }

    private void ShowPage(int index)
    {
        // This check also covers an empty pageKeys array, where ShowPage(0) finishes at once
        // without showing anything. With the default single key, the first Enter calls
        // ShowPage(1), which finishes.
        if (index >= pageKeys.Length)
        {
            Finish();
            return;
        }

        pageIndex = index;
        if (openingRoot != null) openingRoot.SetActive(true);
        if (openingText != null)
        {
            // A key missing from the table shows an empty page.
            openingText.text = LanguageManager.GetString(LocalizationTables.Tutorial, pageKeys[index], "");
        }
        if (nextText != null)
        {
            nextText.text = LanguageManager.GetString(LocalizationTables.Tutorial, LocalizationKeys.OpeningAdvance, advanceText);
        }
        Debug.Log("[Opening] Page " + index);
    }

    private void Finish()
    {
        IsFinished = true;
        if (openingRoot != null) openingRoot.SetActive(false);
        Debug.Log("[Opening] Finished");
        OnOpeningFinished?.Invoke();
    }

    private static bool WasEnterPressed()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null) return false;
        return keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame;
    }
}
