/*
 * Tests the title menu, zone unlocking and the gameplay start point. Each test builds components
 * in a fresh scene with Scene.Add and With, then wakes them with Host.Frame. The static
 * GameProgress links the pieces: the menu records a requested start zone and reads the unlocked
 * zone, and GameZoneStartController reads that request when it starts. xUnit makes a new instance
 * for every test, so the constructor's Host.Reset runs before each one. The tests depend on this,
 * because the zone test expects progress to start below zone 2 even though another test unlocks
 * zone 3.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class GameStartTests
{
    public GameStartTests() => Host.Reset();

    /// <summary>
    /// Builds a title menu wired to a new Continue button and runs one frame before returning, so
    /// the menu's start-up work is done before the caller reads continueButton.interactable.
    /// </summary>
    static TitleMenuController Title(string gameplayScene, out Button continueButton)
    {
        continueButton = Scene.Add<Button>("Continue").With();
        var menu = Scene.Add<TitleMenuController>("TitleMenu")
            .With(("gameplaySceneName", gameplayScene), ("continueButton", continueButton));
        Host.Frame();
        return menu;
    }

    /// <summary>
    /// Tests call Unlock directly, so no frame is needed after this helper.
    /// </summary>
    static ZoneProgressUnlock Unlocker(int zone) => Scene.Add<ZoneProgressUnlock>("Unlock").With(("zoneToUnlock", zone));

    [Fact]
    public void TitleMenuOffersContinueOnlyPastZoneOneStartsTheRequestedZoneAndNeedsAScene()
    {
        var menu = Title("BakeryTest", out Button continueButton);
        // With progress at its starting value, Continue is not interactable.
        Assert.False(continueButton.interactable);

        // A new game loads the named scene and requests zone 1, whatever else is unlocked.
        menu.StartNewGame();
        Assert.Equal("BakeryTest", SceneManager.GetActiveScene().name);
        Assert.Equal(1, GameProgress.ConsumeRequestedStartZone());

        // Once zone 3 is unlocked, a newly built menu enables Continue, and Continue requests the
        // unlocked zone, here 3.
        GameProgress.UnlockZone(3);
        menu = Title("BakeryTest", out continueButton);
        Assert.True(continueButton.interactable);
        menu.ContinueGame();
        Assert.Equal(3, GameProgress.ConsumeRequestedStartZone());

        // No gameplay scene named: an error, and nothing loads.
        var errors = Scene.Logs(LogType.Error);
        // The error list is taken before the call, so Assert.Single counts only the error from the
        // empty scene name, and the active scene is still the one loaded earlier.
        Title("", out _).StartNewGame();
        Assert.Single(errors);
        Assert.Equal("BakeryTest", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ZoneUnlockOnlyMovesForwardWithinOneToThree()
    {
        // Example: 2 raises the zone to 2, 1 is lower and leaves it at 2, and 9 is past the top
        // and ends at 3.
        Unlocker(2).Unlock();
        Assert.Equal(2, GameProgress.GetUnlockedZone());
        Unlocker(1).Unlock();
        Assert.Equal(2, GameProgress.GetUnlockedZone());
        Unlocker(9).Unlock();
        Assert.Equal(3, GameProgress.GetUnlockedZone());
    }

    /// <summary>
    /// Adds a kinematic Rigidbody beside the CharacterController, so a test can give it a velocity
    /// and check that the start controller clears it.
    /// </summary>
    static (Transform player, CharacterController controller, Rigidbody body) Player()
    {
        var controller = Scene.Add<CharacterController>("Player").With();
        var body = controller.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        return (controller.transform, controller, body);
    }

    /// <summary>
    /// Each call adds a new start controller and runs one frame, the frame in which the controller
    /// reads the requested zone and places the player.
    /// </summary>
    static void StartGameplay(Transform player, Transform zone1, Transform zone2, Transform zone3)
    {
        Scene.Add<GameZoneStartController>("ZoneStart")
            .With(("player", player), ("zone1Start", zone1), ("zone2Start", zone2), ("zone3Start", zone3));
        Host.Frame();
    }

    [Fact]
    public void GameplayStartMovesThePlayerToTheRequestedZoneOnceAndNeedsItsStartPoint()
    {
        var (player, controller, body) = Player();
        // A nonzero velocity lets the test see that starting gameplay resets it to zero.
        body.velocity = new Vector3(3f, 0f, 0f);
        Transform zone1 = Scene.Point("Zone1", new Vector3(0f, 0f, 0f));
        // Zone 2 has a 90 degree yaw, so the test can check that rotation is copied as well as
        // position.
        Transform zone2 = Scene.Point("Zone2", new Vector3(40f, 2f, 5f), Quaternion.Euler(0f, 90f, 0f));
        Transform zone3 = Scene.Point("Zone3", new Vector3(80f, -10f, 0f));

        GameProgress.RequestStartZone(2);
        // With zone 2 requested, the player takes zone2's position and yaw, the controller ends
        // enabled and the body's velocity is zeroed.
        StartGameplay(player, zone1, zone2, zone3);
        Assert.Equal(zone2.position, player.position);
        Assert.Equal(90f, player.eulerAngles.y, 3);
        Assert.True(controller.enabled);
        Assert.Equal(Vector3.zero, body.velocity);

        // The request was consumed: the next start uses zone 1.
        StartGameplay(player, zone1, zone2, zone3);
        Assert.Equal(zone1.position, player.position);

        // A missing start point: an error, and the player stays where it is.
        var errors = Scene.Logs(LogType.Error);
        // Zone 3 is requested but its start point is null, so one error is logged and this
        // position is kept.
        player.position = new Vector3(5f, 0f, 5f);
        GameProgress.RequestStartZone(3);
        StartGameplay(player, zone1, zone2, null);
        Assert.Single(errors);
        Assert.Equal(new Vector3(5f, 0f, 5f), player.position);
    }
}
