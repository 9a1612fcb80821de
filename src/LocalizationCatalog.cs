/*
 * Holds fixed bilingual UI text as key, English and Japanese triples, with one array per table.
 * GetEntries maps a table name to the matching array. Callers then scan the returned entries for a
 * key and pick the English or Japanese field. FutureTableNames is a separate list of names that
 * GetEntries does not consult.
 */
using UnityEngine;

/// <summary>
/// Built-in English and Japanese strings for localized UI text, grouped by table name.
/// </summary>
public static class LocalizationCatalog
{
    /// <summary>
    /// Immutable value type whose fields are set only in the constructor, so an entry cannot be
    /// edited after creation.
    /// </summary>
    public readonly struct Entry
    {
        public readonly string Key;
        public readonly string English;
        public readonly string Japanese;

        public Entry(string key, string english, string japanese)
        {
            Key = key;
            English = english;
            Japanese = japanese;
        }
    }

    /// <summary>
    /// The array reference cannot be replaced, but its elements can, and GetEntries hands out this
    /// same instance, so assigning into it changes the text for every caller. The two language-name
    /// entries hold the same text in both columns, so each name appears in its own script whatever
    /// language is active.
    /// </summary>
    public static readonly Entry[] MainMenuEntries =
    {
        new Entry("MENU_START", "New Game", "はじめから"),
        new Entry("MENU_CONTINUE", "Continue", "途中から始める"),
        new Entry("MENU_QUIT", "Quit", "ゲームを終了"),
        new Entry("MENU_PLAY", "Play", "プレイ"),
        new Entry("MENU_GALLERY", "Gallery", "ギャラリー"),
        new Entry("MENU_OPTIONS", "Options", "オプション"),
        new Entry("MENU_PATREON", "Patreon", "Patreon"),
        new Entry("MENU_CREDITS", "Credits", "クレジット"),
        new Entry("LANGUAGE_ENGLISH", "English", "English"),
        new Entry("LANGUAGE_JAPANESE", "日本語", "日本語")
    };

    /// <summary>
    /// Strings containing \n render as separate lines; GAMEOVER_CONTROLS, for example, shows the
    /// camera and menu controls on two lines.
    /// </summary>
    public static readonly Entry[] UiEntries =
    {
        new Entry("OBJECTIVE_HEADER", "[Objective]", "【目標】"),
        new Entry("OBJECTIVE_HIDE_CRAWL", "Crawl through", "潜り抜けろ"),
        new Entry("OBJECTIVE_KEEP_MOVING", "Keep moving", "先に進め"),
        new Entry("OBJECTIVE_RUN", "Run", "逃げろ"),
        new Entry("OBJECTIVE_FILL_WATER", "Fill the cup at the water source", "水源で水を汲もう"),
        new Entry("OBJECTIVE_DOUSE_ALTAR", "Pour water on the altar", "祭壇に水をかけよう"),
        new Entry("OBJECTIVE_PROCEED", "Move onward", "先へ進もう"),
        new Entry("OBJECTIVE_NEED_KEY", "You need a key to open the door", "扉を開けるには鍵が必要だ"),
        new Entry("OBJECTIVE_USE_KEY", "Use the key to open the door", "鍵を使って扉を開ける"),
        new Entry("OBJECTIVE_INVESTIGATE_HALL", "Investigate the large room ahead", "奥の広い部屋を調べろ"),
        new Entry("OBJECTIVE_FOLLOW_HINT", "Use the hint to find the way", "ヒントを頼りに進め"),
        new Entry("OBJECTIVE_DONT_GET_CAUGHT", "Don't get caught!", "逃げ切れ！"),
        new Entry("OBJECTIVE_RUN_TO_EXIT", "Run for the exit", "出口へ走れ"),
        new Entry("QTE_MASH_SPACE", "[ Space ] Mash to resist", "[ Space ] 連打で抵抗"),
        new Entry("QTE_CAMERA_SWITCH", "[ E / R ] Switch camera", "［E / R］カメラ切り替え"),
        new Entry("GAMEOVER_PRESS_Q", "Press Q for Game Over", "Qでゲームオーバーへ"),
        new Entry("GAMEOVER_CONTROLS", "[ E / R ] Switch camera\n[ Q ] Return to menu", "[ E / R ] カメラ切り替え\n[ Q ] メニューへ戻る")
    };

    /// <summary>
    /// The opening page splits its paragraphs with doubled \n sequences, which leave a blank line
    /// between them.
    /// </summary>
    public static readonly Entry[] TutorialEntries =
    {
        new Entry("OPENING_PAGE_00", "You were playing in the forest when you were taken to a monster's den — an ordinary person, unlucky enough to be caught.\n\nYou managed to hide when you found an opening, but if you do not escape soon, you will be found.\n\nYou must flee the cave where the monster prowls.\n\nIf you are caught, you will be locked in the depths below, never to escape again.", "あなたは森で遊んでいたところ怪物の住処に連れ去られて、しまった哀れな一般人です。\n\n運よく隙をついて隠れることが出来ましたがここから脱出しなければ近いうちに見つかってしまうでしょう。\n\nあなたは怪物が徘徊する洞窟から逃げなければいけません。\n\n見つかれば捕まって二度と逃げられない地下の奥底に幽閉されてしまうでしょう"),
        new Entry("OPENING_ADVANCE", "Press Enter to continue", "Enterで進む"),
        new Entry("HINT_MOVE", "Move    WASD\nJump    Space\nSprint  Shift", "移動　WASD\nジャンプ　Space\nダッシュ　Shift"),
        new Entry("HINT_FLASHLIGHT", "F: Toggle flashlight", "F：ライトをつける / 消す"),
        new Entry("HINT_CROUCH", "Crouch / Stand    C / Ctrl", "しゃがむ／立ち上がる　C / Ctrl"),
        new Entry("OBJECTIVE_FIND_FLASHLIGHT", "Find the flashlight", "懐中電灯を探そう"),
        new Entry("OBJECTIVE_CROUCH_THROUGH", "Crouch through and keep going", "潜り抜けて先に進め"),
        new Entry("ZONE3_MURAL_HINT", "Look at the mural.\nThe passage to the right (south) is the correct path.\nStraight ahead is a dead end.", "壁画を見ろ。\n右（南）の通路が正しい道。\n真っ直ぐは行き止まりだ。")
    };

    /// <summary>
    /// USE_WATER is a composite format string: formatting it with 2 yields "E : Use Water (2 left)"
    /// in English.
    /// </summary>
    public static readonly Entry[] InteractionEntries =
    {
        new Entry("PICKUP_FLASHLIGHT", "E: Pick up flashlight", "E：懐中電灯を拾う"),
        new Entry("GET_CUP", "E : Get Cup", "E：カップを拾う"),
        new Entry("GET_WATER", "E : Get Water", "E：水を汲む"),
        new Entry("USE_WATER", "E : Use Water ({0} left)", "E：水を使う（残り{0}）"),
        new Entry("GET_KEY", "E : Get Key", "E：鍵を拾う"),
        new Entry("EXAMINE_DOOR", "E : Examine Door", "E：扉を調べる"),
        new Entry("OPEN_DOOR", "E : Open Door", "E：扉を開ける")
    };

    /// <summary>
    /// Text for the end-of-demo screen, returned by GetEntries for the name "Ending".
    /// </summary>
    public static readonly Entry[] EndingEntries =
    {
        new Entry("ENDING_DEMO_TITLE", "End of Demo", "デモ版はここまでです"),
        new Entry("ENDING_DEMO_FULL_VERSION", "Continue the story in the full version.", "続きは製品版でお楽しみください"),
        new Entry("ENDING_DEMO_RETURN", "Press Enter to return to the title", "Enterでタイトルへ戻る")
    };

    /// <summary>
    /// These strings are not read by GetEntries, whose own switch decides which tables exist.
    /// </summary>
    public static readonly string[] FutureTableNames =
    {
        "UI",
        "Tutorial",
        "Interaction",
        "Subtitle",
        "Ending"
    };

    /// <summary>
    /// Matching is exact and case-sensitive: "UI" returns UiEntries, while "ui", an unknown name or
    /// null falls to the default branch and returns null, so callers must check the result. The
    /// returned array is the shared static instance, not a copy.
    /// </summary>
    public static Entry[] GetEntries(string tableName)
    {
        switch (tableName)
        {
            case "MainMenu": return MainMenuEntries;
            case "UI": return UiEntries;
            case "Tutorial": return TutorialEntries;
            case "Interaction": return InteractionEntries;
            case "Ending": return EndingEntries;
            default: return null;
        }
    }
}
