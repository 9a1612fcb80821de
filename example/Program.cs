// The start: does what the Unity player does with the title scene and the gameplay scene. Scenes
// are not files here, so each is built as its scene file would hold it when it loads.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;

static class Program
{
    static Button newGameButton, continueButton;
    static Transform player;

    static void Main()
    {
        // The code after each LoadScene and each click reads continueButton and player straight
        // away, so it relies on this handler having already built the named scene and run 0.1 s of
        // frames.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine($"-- scene \"{scene.name}\" loaded");
            // The names must match the LoadScene calls and the gameplaySceneName given to the
            // menu; a scene with any other name gets nothing built.
            if (scene.name == "TitleScene") BuildTitleScene();
            if (scene.name == "BakeryTest") BuildGameplayScene();
            Host.Run(0.1f);
        };

        SceneManager.LoadScene("TitleScene");
        Console.WriteLine($"Continue interactable: {continueButton.interactable}");
        Console.WriteLine("-- click New Game");
        // Calls the listener added in BuildTitleScene, as a click would; the position printed next
        // needs that call to have led to the BakeryTest scene being built.
        newGameButton.onClick.Invoke();
        Console.WriteLine($"Player at {player.position}");
        Console.WriteLine("-- hold W for a second");
        // W is held for one second of frames, then one more frame runs with it released before the
        // position is read.
        Host.Press(KeyCode.W);
        Host.Run(1f);
        Host.Release(KeyCode.W);
        Host.Frame();
        Console.WriteLine($"Player at {player.position}");

        // The object is created inactive so zoneToUnlock is set before the component's Awake and
        // OnEnable run, which in Unity happen only when the object is activated.
        var unlock = Inactive("Zone2Unlock").AddComponent<ZoneProgressUnlock>();
        Host.Set(unlock, "zoneToUnlock", 2);
        unlock.gameObject.SetActive(true);
        unlock.Unlock();

        // Loading the title scene again builds a new menu and new buttons and overwrites the
        // static fields, so the Continue state printed next comes from the fresh menu.
        SceneManager.LoadScene("TitleScene");
        Console.WriteLine($"Continue interactable: {continueButton.interactable}");
        Console.WriteLine("-- click Continue");
        continueButton.onClick.Invoke();
        Console.WriteLine($"Player at {player.position}");
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static void BuildTitleScene()
    {
        var menuObject = Inactive("TitleMenu");
        var menu = menuObject.AddComponent<TitleMenuController>();
        newGameButton = Inactive("NewGameButton").AddComponent<Button>();
        continueButton = Inactive("ContinueButton").AddComponent<Button>();
        // Host.Set writes the named serialized field, so the menu holds BakeryTest as its gameplay
        // scene name and a reference to the Continue button.
        Host.Set(menu, "gameplaySceneName", "BakeryTest");
        Host.Set(menu, "continueButton", continueButton);
        // The buttons' persistent listeners.
        newGameButton.onClick.AddListener(menu.StartNewGame);
        continueButton.onClick.AddListener(menu.ContinueGame);
        newGameButton.gameObject.SetActive(true);
        continueButton.gameObject.SetActive(true);
        // The menu is activated last, after its fields and both buttons' listeners are in place.
        menuObject.SetActive(true);
    }

    static void BuildGameplayScene()
    {
        // The player rig: the body with its components, the camera under a pivot, the flashlight.
        var playerObject = Inactive("Player");
        playerObject.AddComponent<CharacterController>();
        playerObject.AddComponent<PlayerStateController>();
        var movement = playerObject.AddComponent<PlayerMovement>();
        var look = playerObject.AddComponent<MouseLook>();
        playerObject.AddComponent<PlayerCarryState>();
        playerObject.AddComponent<PlayerHealth>();
        // playerCamera is left unset, so once the player is activated, PlayerInteractor's Awake
        // finds the camera added below through GetComponentInChildren.
        Host.Set(playerObject.AddComponent<PlayerInteractor>(), "promptText", new GameObject("InteractPrompt").AddComponent<TextMeshProUGUI>());
        player = playerObject.transform;
        var pivot = new GameObject("CameraPivot").transform;
        pivot.SetParent(player, false);
        // PlayerMovement records this 0.6 as the standing pivot height and lowers it by the crouch
        // drop.
        pivot.localPosition = new Vector3(0f, 0.6f, 0f);
        var cameraObject = new GameObject("PlayerCamera") { tag = "MainCamera" };
        cameraObject.transform.SetParent(pivot, false);
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<HeadBob>();
        var flashlight = new GameObject("Flashlight");
        flashlight.transform.SetParent(cameraObject.transform, false);
        flashlight.transform.localPosition = new Vector3(0.3f, -0.2f, 0.4f);
        Host.Set(flashlight.AddComponent<FlashlightToggle>(), "flashlightLight", flashlight.AddComponent<Light>());
        flashlight.AddComponent<FlashlightSway>();
        // These references must be set before the player is activated, because MouseLook's Awake
        // reads the pivot's rotation and PlayerMovement's Awake stores the pivot's standing
        // position.
        Host.Set(movement, "cameraPivot", pivot);
        Host.Set(look, "playerBody", player);
        Host.Set(look, "cameraPivot", pivot);

        var zoneStart = Inactive("GameZoneStart").AddComponent<GameZoneStartController>();
        Host.Set(zoneStart, "player", player);
        Host.Set(zoneStart, "zone1Start", StartPoint("Zone1Start", new Vector3(0f, 1f, 0f)));
        Host.Set(zoneStart, "zone2Start", StartPoint("Zone2Start", new Vector3(42f, -6f, 18f)));
        Host.Set(zoneStart, "zone3Start", StartPoint("Zone3Start", new Vector3(95f, -20f, 60f)));
        playerObject.SetActive(true);
        zoneStart.gameObject.SetActive(true);
    }

    /// <summary>
    /// Example: Zone2Start at y −6 gets a floor 1 unit thick centred at −7.5, so its top is at −7
    /// and the point sits 1 unit above the floor.
    /// </summary>
    static Transform StartPoint(string name, Vector3 position)
    {
        var t = new GameObject(name).transform;
        t.position = position;
        // The floor the player stands on there.
        var floor = new GameObject(name + "Floor").AddComponent<BoxCollider>();
        floor.size = new Vector3(20f, 1f, 20f);
        floor.transform.position = position - new Vector3(0f, 1.5f, 0f);
        return t;
    }
}
