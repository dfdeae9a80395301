/*
 * Tests that drive the example game through text commands to Program.Command: "click" presses a
 * named button, "set" moves a control, "wait" advances time and "show" prints objects. They check
 * the results through FindObjectOfType and through lines captured from the console. Console output
 * is process-wide and the scene manager is static, so tests run one at a time, and each test's
 * constructor sets up a fresh game. Sounds, scene loads and the end of the game reach the tests
 * only as printed lines, so Count and Until read the captured text.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example afresh at the start menu, with the controls released.
public class GameTests
{
    /// <summary>
    /// Holds every console line since this test began, because the constructor redirects Console to
    /// it before booting.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
        // Split with no arguments splits on whitespace, so each of the five controls is reset to 0
        // before the game boots.
        foreach (string control in "<Keyboard>/d <Keyboard>/escape <Mouse>/leftButton <Mouse>/position <Gamepad>/rightStick".Split())
            Run($"set {control} 0");
        Program.Boot();
    }

    static void Run(params string[] commands) => Array.ForEach(commands, Program.Command);
    static string Scene => SceneManager.GetActiveScene().name;
    static GameController Game => Object.FindObjectOfType<GameController>();
    static Transform Player => Object.FindObjectOfType<PlayerController>().transform;
    static Joint Joint => Object.FindObjectOfType<Joint>();
    static BrokenPiece[] Pieces => Object.FindObjectsOfType<BrokenPiece>();
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, actual.ToString());
    /// <summary>
    /// Counts only lines that equal the given text exactly, so a partial match does not count.
    /// </summary>
    int Count(string line) => output.ToString().Split('\n').Count(l => l == line);

    void Until(string line)
    {
        // Polls for at most 3600 steps of 0.02 s, or 72 simulated seconds. It returns quietly on
        // timeout, and the assertion that follows then fails.
        for (int frames = 0; frames < 3600 && Count(line) == 0; frames++)
            Run("wait 0.02");
    }

    static BrokenPiece[] Settled()
    {
        // Five seconds is past the end of spawning: pieces still will not fuse at 2 s but will at
        // 5 s, as TouchingPiecesFuseOnlyOnceSpawningHasEnded shows.
        Run("click PlayGame", "wait 5");
        return Pieces;
    }

    [Fact]
    public void MenuPlaysAndQuits()
    {
        bool quit = false;
        // The QuitGame button shows up only as the quitting event. The scene stays put, so
        // PlayGame can still be clicked afterwards.
        Application.quitting += () => quit = true;
        Run("click QuitGame");
        Assert.True(quit);
        Run("click PlayGame", "wait 0.1");
        Assert.Equal("Game", Scene);
    }

    [Fact]
    public void CustomersComeInTurnAndTheLastEndsTheGame()
    {
        BrokenPiece[] vase = Settled();
        Run("show");
        Assert.Contains("Customer(Clone) at (0.00, 0.00, 8.00)", output.ToString());
        Assert.Equal("Can you fix my vase?", Game._SpeachBubble.text);
        // Putting piece 1 one unit to the right of piece 0 makes them touch, which fuses the
        // two-piece vase and completes the first customer.
        vase[1].transform.position = vase[0].transform.position + Vector3.right;
        Until("Sound: goodbye");
        Run("wait 0.5");
        Assert.StartsWith("Good as", Game._SpeachBubble.text);
        Until("Sound: grumble");
        // Relies on Unity's bool conversion of Object, which is false once an object is destroyed,
        // so every piece of the first vase is gone.
        Assert.All(vase, p => Assert.False(p));
        Assert.All(Pieces, p => Assert.Equal("click", p.ConnectNoise.name));
        Until("GAME OVER");
        Assert.Empty(Pieces);
        Run("wait 4.8");
        Assert.Equal("Right on time!", Game._SpeachBubble.text);
        Run("wait 0.3");
        Assert.Equal("GameFinish", Scene);
    }

    [Fact]
    public void TextIsRevealedALetterAtATimeSkippingSpaces()
    {
        Run("click PlayGame");
        // 120 samples of 0.02 s each cover 2.4 s, and Distinct drops repeated frames. "Can you fix
        // my vase?" has 16 non-space characters, and together with the starting empty text that
        // gives the 17 distinct values checked below.
        var shown = Enumerable.Range(0, 120).Select(_ => { Run("wait 0.02"); return Game._SpeachBubble.text ?? ""; }).Distinct().ToList();
        Assert.Equal("Can you fix my vase?", shown.Last());
        Assert.Equal(17, shown.Count);
        Assert.DoesNotContain(shown, t => t.EndsWith(" "));
    }

    [Fact]
    public void CustomersWithoutSoundsGetTheDefaults()
    {
        Run("click PlayGame", "wait 0.1");
        // The pairs are the in and out sounds of each customer in order, so the first gets
        // doorbell and goodbye and the second grumble and cheer.
        Assert.Equal("doorbell goodbye grumble cheer".Split(), Game.Customers.SelectMany(c => new[] { c.InSound.name, c.OutSound.name }));
        Assert.All(Pieces, p => Assert.Equal("snap", p.ConnectNoise.name));
    }

    [Fact]
    public void TouchingPiecesFuseOnlyOnceSpawningHasEnded()
    {
        Run("click PlayGame", "wait 2");
        BrokenPiece[] vase = Pieces;
        vase[1].transform.position = vase[0].transform.position + Vector3.right;
        Run("wait 0.05");
        Assert.DoesNotContain(vase, p => p._IsAttached);
        // A distance over 1 shows that the pieces were kept apart instead of fused while spawning
        // went on.
        Assert.True(Vector3.Distance(vase[0].transform.position, vase[1].transform.position) > 1);

        Run("wait 3");
        vase[1].transform.position = vase[0].transform.position + Vector3.right;
        Run("wait 0.05");
        Assert.All(vase, p => Assert.True(p._IsAttached));
        // Single requires exactly one piece to be parented after fusing, and that piece has lost
        // its Rigidbody.
        Assert.Null(vase.Single(p => p.transform.parent).GetComponent<Rigidbody>());
        Assert.Contains("Sound: snap", output.ToString());
    }

    [Fact]
    public void AutoCompleteMarksThePieceAttachedAfterItsDelay()
    {
        Run("click PlayGame", "wait 0.1");
        var piece = new GameObject("Piece").AddComponent<BrokenPiece>();
        // With a delay of 1 s, the piece is still loose at 0.9 s and attached by 1.1 s.
        piece.gameObject.AddComponent<AutoComplete>().DelaySeconds = 1;
        Run("wait 0.9");
        Assert.False(piece._IsAttached);
        Run("wait 0.2");
        Assert.True(piece._IsAttached);
    }

    [Fact]
    public void EscapeTogglesPauseOncePerPressAndTheMenuButtonsWork()
    {
        // Releasing escape before pressing it makes each press a new edge, whereas the key held
        // for 0.5 s above toggled pause only once.
        string[] press = { "set <Keyboard>/escape 0", "wait 0.1", "set <Keyboard>/escape 1", "wait 0.1" };
        Run("click PlayGame", "wait 0.1", "set <Keyboard>/escape 1", "wait 0.5");
        Assert.True(Game.PauseMenu.activeSelf && Time.timeScale == 0);
        Run(press);
        Assert.False(Game.PauseMenu.activeSelf || Time.timeScale == 0);
        // This press pauses again, so ResumePlay is what unpauses.
        Run(press);
        Run("click ResumePlay");
        Assert.False(Game.PauseMenu.activeSelf || Time.timeScale == 0);
        Run("click LoadMenu", "wait 0.1");
        Assert.Equal("StartMenu", Scene);
    }

    [Fact]
    public void MovingWalksAtSpeedAndPushesLoosePieces()
    {
        BrokenPiece piece = Settled()[0];
        piece.transform.position = Player.position + new Vector3(1.5f, -0.5f, 0);
        Run("set <Keyboard>/d 1", "wait 0.1", "set <Keyboard>/d 0", "wait 0.5");
        Near(new Vector3(2, 1, -4), Player.position);
        Assert.True(piece.transform.position.x > 4.5f);
    }

    [Fact]
    public void AimTurnsTowardTheMouseFromThePlayerOrAlongTheRightStick()
    {
        // The mouse at pixel (580, 216) turns the player's right axis to -x. The stick's (0, -1)
        // then maps its vertical axis onto world -z.
        Run("click PlayGame", "set <Mouse>/position 580 216", "wait 0.1");
        Near(new Vector3(-1, 0, 0), Player.right);
        Run("set <Gamepad>/rightStick 0 -1", "wait 0.1");
        Near(new Vector3(0, 0, -1), Player.right);
    }

    [Fact]
    public void FireGrabsThePieceAheadOnceUntilReleased()
    {
        BrokenPiece piece = Settled()[0];
        piece.transform.position = Player.position + new Vector3(2, -0.5f, 0);
        // Moving with w while fire is still held must not grab again, which is why pickup is
        // counted once.
        Run("set <Mouse>/leftButton 1", "wait 0.05", "set <Keyboard>/w 1", "wait 0.1", "set <Keyboard>/w 0", "wait 0.5");
        Assert.Same(piece.rb, Joint.connectedBody);
        Near(new Vector3(1.5f, -0.5f, 0), Joint.anchor);
        Near(Player.position + new Vector3(2, -0.5f, 0), piece.transform.position);
        Assert.Equal(1, Count("Sound: pickup"));
        Run("set <Mouse>/leftButton 0", "wait 0.1");
        Assert.Null(Joint.connectedBody);
        Assert.Equal(1, Count("Sound: drop"));
    }

    [Fact]
    public void GrabTriesTheForwardRayThenTheDownwardOneOnTheGrabbableLayerOnly()
    {
        BrokenPiece[] vase = Settled();
        vase[0].transform.position = Player.position + new Vector3(2.5f, -0.5f, 0);
        vase[1].transform.position = Player.position + new Vector3(1.5f, -1.5f, 0);
        vase[1].rb.isKinematic = true;
        // The forward ray finds vase[0] 2.5 units ahead first. Once its layer is 0, the downward
        // ray finds the kinematic vase[1] below. Once both are on layer 0, nothing is grabbed.
        foreach (BrokenPiece expected in vase.Append(null))
        {
            Run("set <Mouse>/leftButton 1", "wait 0.05");
            Assert.Equal(expected?.rb, Joint.connectedBody);
            Run("set <Mouse>/leftButton 0", "wait 0.05");
            (expected ?? vase[1]).gameObject.layer = 0;
        }
    }

    [Fact]
    public void WalkingIntoTheClosingScenesTriggerGoesBackToTheMenu()
    {
        // The load waits until the next step, so the first wait brings in GameFinish before d
        // walks the player into its trigger.
        SceneManager.LoadScene("GameFinish");
        Run("wait 0.1", "set <Keyboard>/d 1", "wait 0.2");
        Assert.Equal("StartMenu", Scene);
    }
}
