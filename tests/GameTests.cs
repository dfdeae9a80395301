using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example afresh at the start menu, with every control released.
public class GameTests
{
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
        foreach (string control in new[] { "<Keyboard>/w", "<Keyboard>/d", "<Keyboard>/escape", "<Mouse>/leftButton", "<Mouse>/position", "<Gamepad>/rightStick" })
            Run("set " + control + " 0");
        Program.Boot();
    }

    static void Run(params string[] commands) => Array.ForEach(commands, Program.Command);
    static string Scene => SceneManager.GetActiveScene().name;
    static GameController Game => Object.FindObjectOfType<GameController>();
    static Transform Player => Object.FindObjectOfType<PlayerController>().transform;
    static BrokenPiece[] Pieces => Object.FindObjectsOfType<BrokenPiece>();
    int Count(string line) => output.ToString().Split('\n').Count(l => l == line);

    void Until(string line)
    {
        for (int frames = 0; frames < 3600 && Count(line) == 0; frames++)
            Run("wait 0.02");
    }

    // Starts the game and waits until the first customer's pieces lie still and spawning is over.
    static BrokenPiece[] Settled()
    {
        Run("click PlayGame", "wait 5");
        return Pieces;
    }

    [Fact]
    public void MenuPlaysAndQuits()
    {
        bool quit = false;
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
        Assert.Equal(new Vector3(0, 0, 8).ToString(), Object.FindObjectsOfType<Transform>().Single(t => t.gameObject.name == "Customer(Clone)").position.ToString());
        Assert.Equal("Can you fix my vase?", Game._SpeachBubble.text);
        vase[1].transform.position = vase[0].transform.position + Vector3.right;
        Until("Sound: goodbye");
        Run("wait 0.5");
        Assert.StartsWith("Good as", Game._SpeachBubble.text);
        Until("Sound: grumble");
        Assert.All(vase, p => Assert.False(p));
        Assert.All(Pieces, p => Assert.Equal("click", p.ConnectNoise.name));
        Until("GAME OVER");
        Run("wait 1.5");
        Assert.Equal("Right on time!", Game._SpeachBubble.text);
        Run("wait 3.3");
        Assert.Equal("Game", Scene);
        Run("wait 0.3");
        Assert.Equal("GameFinish", Scene);
    }

    [Fact]
    public void TextIsRevealedALetterAtATimeSkippingSpaces()
    {
        Run("click PlayGame");
        var shown = Enumerable.Range(0, 120).Select(_ => { Run("wait 0.0167"); return Game._SpeachBubble.text; }).Distinct().ToList();
        Assert.Equal("Can you fix my vase?", shown.Last());
        Assert.Equal("Can you fix my vase?".Count(c => c != ' '), shown.Count(t => t?.Length > 0));
        Assert.DoesNotContain(shown, t => t?.EndsWith(" ") == true);
    }

    [Fact]
    public void CustomersWithoutSoundsGetTheDefaults()
    {
        Run("click PlayGame", "wait 0.1");
        Assert.Equal(new[] { "door bell", "goodbye", "grumble", "cheer" }, Game.Customers.SelectMany(c => new[] { c.InSound.name, c.OutSound.name }));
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
        Assert.True(Vector3.Distance(vase[0].transform.position, vase[1].transform.position) > 1);

        Run("wait 3");
        vase[1].transform.position = vase[0].transform.position + Vector3.right;
        Run("wait 0.05");
        Assert.All(vase, p => Assert.True(p._IsAttached));
        BrokenPiece child = vase.Single(p => p.transform.parent);
        Assert.Null(child.GetComponent<Rigidbody>());
        Assert.Contains("Sound: snap", output.ToString());
    }

    [Fact]
    public void AutoCompleteMarksThePieceAttachedAfterItsDelay()
    {
        Run("click PlayGame", "wait 0.1");
        var piece = new GameObject("Piece").AddComponent<BrokenPiece>();
        piece.gameObject.AddComponent<AutoComplete>().DelaySeconds = 1;
        Run("wait 0.9");
        Assert.False(piece._IsAttached);
        Run("wait 0.2");
        Assert.True(piece._IsAttached);
    }

    [Fact]
    public void EscapeTogglesPauseOncePerPressAndTheMenuButtonsWork()
    {
        Run("click PlayGame", "wait 0.1", "set <Keyboard>/escape 1", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Game.PauseMenu.activeSelf);
        Run("set <Keyboard>/escape 0", "wait 0.1", "set <Keyboard>/escape 1", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Game.PauseMenu.activeSelf);

        Run("set <Keyboard>/escape 0", "wait 0.1", "set <Keyboard>/escape 1", "wait 0.1", "click ResumePlay");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Game.PauseMenu.activeSelf);
        Run("click LoadMenu", "wait 0.1");
        Assert.Equal("StartMenu", Scene);
    }
}
