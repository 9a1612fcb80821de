/// <summary>
/// String constants for language codes, localization table names and entry keys, grouped by screen
/// or feature. Being const, each value is copied into every referencing call site at compile time,
/// so a changed value takes effect only once the code using it is rebuilt.
/// </summary>
public static class LanguageCodes
{
    public const string English = "en";
    public const string Japanese = "ja";
}

/// <summary>
/// Table names, each value identical to its identifier, unlike the keys below, which use upper
/// snake case.
/// </summary>
public static class LocalizationTables
{
    public const string MainMenu = "MainMenu";
    public const string UI = "UI";
    public const string Tutorial = "Tutorial";
    public const string Interaction = "Interaction";
    public const string Subtitle = "Subtitle";
    public const string Ending = "Ending";
    public const string Fonts = "Fonts";
}

/// <summary>
/// Entry keys. Each value is roughly its identifier in upper snake case, but not mechanically:
/// GameOverPressQ becomes GAMEOVER_PRESS_Q and OpeningPage00 keeps its two-digit suffix, so copy
/// values rather than deriving them from the identifier.
/// </summary>
public static class LocalizationKeys
{
    public const string MenuStart = "MENU_START";
    public const string MenuContinue = "MENU_CONTINUE";
    public const string MenuQuit = "MENU_QUIT";
    public const string MenuPlay = "MENU_PLAY";
    public const string MenuGallery = "MENU_GALLERY";
    public const string MenuOptions = "MENU_OPTIONS";
    public const string MenuPatreon = "MENU_PATREON";
    public const string MenuCredits = "MENU_CREDITS";
    public const string LanguageEnglish = "LANGUAGE_ENGLISH";
    public const string LanguageJapanese = "LANGUAGE_JAPANESE";

    /// <summary>
    /// Keys for in-game UI text: font, objectives, quick-time prompts and game-over messages.
    /// </summary>
    public const string UiFont = "UI_FONT";
    public const string ObjectiveHeader = "OBJECTIVE_HEADER";
    public const string ObjectiveHideCrawl = "OBJECTIVE_HIDE_CRAWL";
    public const string ObjectiveKeepMoving = "OBJECTIVE_KEEP_MOVING";
    public const string ObjectiveRun = "OBJECTIVE_RUN";
    public const string ObjectiveFillWater = "OBJECTIVE_FILL_WATER";
    public const string ObjectiveDouseAltar = "OBJECTIVE_DOUSE_ALTAR";
    public const string ObjectiveProceed = "OBJECTIVE_PROCEED";
    public const string ObjectiveNeedKey = "OBJECTIVE_NEED_KEY";
    public const string ObjectiveUseKey = "OBJECTIVE_USE_KEY";
    public const string ObjectiveInvestigateHall = "OBJECTIVE_INVESTIGATE_HALL";
    public const string ObjectiveFollowHint = "OBJECTIVE_FOLLOW_HINT";
    public const string ObjectiveDontGetCaught = "OBJECTIVE_DONT_GET_CAUGHT";
    public const string ObjectiveRunToExit = "OBJECTIVE_RUN_TO_EXIT";
    public const string QteMashSpace = "QTE_MASH_SPACE";
    public const string QteCameraSwitch = "QTE_CAMERA_SWITCH";
    public const string GameOverPressQ = "GAMEOVER_PRESS_Q";
    public const string GameOverControls = "GAMEOVER_CONTROLS";

    /// <summary>
    /// Keys for the opening sequence, control hints and the first objectives.
    /// </summary>
    public const string OpeningPage00 = "OPENING_PAGE_00";
    public const string OpeningAdvance = "OPENING_ADVANCE";
    public const string HintMove = "HINT_MOVE";
    public const string HintFlashlight = "HINT_FLASHLIGHT";
    public const string HintCrouch = "HINT_CROUCH";
    public const string ObjectiveFindFlashlight = "OBJECTIVE_FIND_FLASHLIGHT";
    public const string ObjectiveCrouchThrough = "OBJECTIVE_CROUCH_THROUGH";
    public const string Zone3MuralHint = "ZONE3_MURAL_HINT";

    /// <summary>
    /// Keys for pickup and interaction prompts.
    /// </summary>
    public const string PickupFlashlight = "PICKUP_FLASHLIGHT";
    public const string GetCup = "GET_CUP";
    public const string GetWater = "GET_WATER";
    public const string UseWater = "USE_WATER";
    public const string GetKey = "GET_KEY";
    public const string ExamineDoor = "EXAMINE_DOOR";
    public const string OpenDoor = "OPEN_DOOR";

    /// <summary>
    /// Keys for the demo ending screen.
    /// </summary>
    public const string EndingDemoTitle = "ENDING_DEMO_TITLE";
    public const string EndingDemoFullVersion = "ENDING_DEMO_FULL_VERSION";
    public const string EndingDemoReturn = "ENDING_DEMO_RETURN";
}
