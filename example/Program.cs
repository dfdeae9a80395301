// The example host does the engine's part: it builds the game's three scenes in code, loads the
// first, and runs frames, device input and button clicks from commands on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Set only by the Application.quitting handler; it stops the input loop in Main and any
    /// running wait, so after Application.Quit no further command or waited frame starts.
    /// </summary>
    static bool quit;

    public static void Main()
    {
        Application.quitting += () =>
        {
            Console.WriteLine("Application quit");
            quit = true;
        };
        Boot();
        // Runs until standard input ends or the game quits, and a command that throws only has its
        // message printed.
        for (string line; !quit && (line = Console.ReadLine()) != null;)
            try
            {
                Command(line);
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the TargetInvocationException that the reflected call
                // in Click adds, so the script's own error text is what prints.
                Console.WriteLine(e.GetBaseException().Message);
            }
    }

    public static void Boot()
    {
        // The builders are added only while the build list is empty, so a later Boot just reloads
        // index 0, the start menu, without duplicating scenes.
        if (SceneManager.sceneCountInBuildSettings == 0)
        {
            SceneManager.AddToBuild("StartMenu", StartMenu);
            SceneManager.AddToBuild("Game", Game);
            SceneManager.AddToBuild("GameFinish", GameFinish);
        }
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    public static void Command(string line)
    {
        // The appended empty word keeps words[0] and words[1] in range for blank or one-word
        // lines, and Number(i) treats it as the end: for "set PATH 3" words has 4 entries, so
        // Number(2) parses 3 and Number(3) gives 0, setting (3, 0).
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").ToArray();
        float Number(int i) => words.Length > i + 1 ? float.Parse(words[i], CultureInfo.InvariantCulture) : 0;
        // wait S runs S times 60 frames, rounded, so "wait 0.5" runs 30 and "wait 0" none, ending
        // early on quit; a blank line leaves only the empty word and prints nothing, while any
        // other unknown word prints the help.
        if (words[0] == "wait")
            for (int i = (int)MathF.Round(Number(1) * 60); i > 0 && !quit; i--)
                Engine.Frame();
        else if (words[0] == "click")
            Click(words[1]);
        else if (words[0] == "set")
            InputSystem.FindControl(words[1]).Set(new Vector2(Number(2), Number(3)));
        else if (words[0] == "show")
            Show();
        else if (words[0] != "")
            Console.WriteLine("Commands: wait S | click NAME | set PATH X [Y] | show");
    }

    // A UI button: calls the public method of that name on the scene's scripts.
    static void Click(string method)
    {
        // Takes the first active script, in object creation order, whose type has a public method
        // of that name; Invoke passes no arguments, so a method that takes parameters throws and
        // Main prints the error.
        MonoBehaviour script = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(s => s.GetType().GetMethod(method) != null);
        if (script)
            script.GetType().GetMethod(method).Invoke(script, null);
        else
            Console.WriteLine("No button calls " + method);
    }

    static void Show()
    {
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        // Roots come only from active objects outside prefabs, since FindObjectsOfType skips both,
        // and the recursion below drops inactive children.
        foreach (Transform root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            Show(root, "  ");
        foreach (TMP_Text bubble in Object.FindObjectsOfType<TMP_Text>())
            Console.WriteLine($"{bubble.gameObject.name}: {bubble.text}");
    }

    static void Show(Transform t, string indent)
    {
        Console.WriteLine($"{indent}{t.gameObject.name} at {t.position} facing {t.right}");
        foreach (Transform child in t)
            if (child.gameObject.activeSelf)
                Show(child, indent + "  ");
    }

    static GameObject Place(string name, float x, float y, float z)
    {
        var place = new GameObject(name);
        place.transform.position = new Vector3(x, y, z);
        return place;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    // A top-down camera: screen right is +x and screen up is +z.
    static Camera MainCamera()
    {
        GameObject camera = Place("Main Camera", 0, 20, 0);
        // Camera.main looks for this tag; the start menu's camera has none, so Camera.main is null
        // in that scene.
        camera.tag = "MainCamera";
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        return camera.AddComponent<Camera>();
    }

    static void Player(float x, float z)
    {
        GameObject player = Place("Player", x, 1, z);
        player.AddComponent<CharacterController>();
        player.AddComponent<AudioSource>();
        var controller = player.AddComponent<PlayerController>();
        controller._MainCamera = MainCamera();
        controller._GrabJoint = player.AddComponent<Joint>();
        controller._PickUpSound = Clip("pickup");
        controller._DropSound = Clip("drop");
        // As a child the grabber follows the player, and its trigger resolves to the player's
        // CharacterController as its body, so the physics step never pairs it with the player's
        // own collider.
        GameObject grabber = Place("Grabber", x + 1, 1, z);
        grabber.transform.SetParent(player.transform);
        controller._GrabCollider = grabber.AddComponent<SphereCollider>();
        controller._GrabCollider.isTrigger = true;
        grabber.AddComponent<Grabber>();
    }

    static void StartMenu()
    {
        Place("Main Camera", 0, 1, -10).AddComponent<Camera>();
        Place("Menu", 0, 0, 0).AddComponent<MenuManager>().GameSceneName = "Game";
    }

    static void Game()
    {
        GameObject controller = Place("GameController", 0, 1, 0);
        controller.AddComponent<AudioSource>();
        var game = controller.AddComponent<GameController>();
        game.DefaultInNoise = Clip("doorbell");
        game.DefaultOutNoise = Clip("goodbye");
        game.DefaultConnectNoise = Clip("click");
        game.CharacterSpawn = Place("CharacterSpawn", 0, 0, 8).transform;
        game.CharacterDespawn = Place("CharacterDespawn", -25, 0, 8).transform;
        game._SpeachBubble = Place("SpeechBubble", 0, 3, 8).AddComponent<TMP_Text>();
        game.PauseMenu = Place("PauseMenu", 0, 0, 0);
        game.PauseMenu.SetActive(false);

        // Prefabs: a blank placeholder stands for the customer's art.
        GameObject image = Place("Customer", 0, 0, 0);
        // As a prefab it is left out of FindObjectsOfType, and so of physics and Show, until
        // Instantiate makes a clone.
        Engine.MakeAsset(image);
        CustomerScriptableAsset first = Customer("Ada", image, "Can you fix my vase?", "Good as new, thanks!", Piece("Vase base", false), Piece("Vase top", false));
        first.ConnectSoundOverride = Clip("snap");
        CustomerScriptableAsset second = Customer("Ben", null, "My clock fell apart.", "Right on time!", Piece("Clock face", true), Piece("Clock hands", true), Piece("Clock case", true));
        second.InSound = Clip("grumble");
        second.OutSound = Clip("cheer");
        game.Customers = new List<CustomerScriptableAsset> { first, second };

        Player(0, -4);
    }

    static void GameFinish()
    {
        Player(0, 0);
        // This trigger pairs with any collider whose centre comes under 1 apart, each having
        // radius 0.5: starting 4 from the player and 3 from the grabber, placed 1 further along
        // +x, it meets the grabber first, once the player passes x = 2.
        GameObject exit = Place("BackToMenu", 4, 1, 0);
        exit.AddComponent<SphereCollider>().isTrigger = true;
        exit.AddComponent<BackToMenu>();
    }

    static GameObject Piece(string name, bool autoComplete)
    {
        GameObject piece = Place(name, 0, 0, 0);
        piece.AddComponent<Rigidbody>();
        piece.AddComponent<SphereCollider>();
        piece.AddComponent<BrokenPiece>();
        if (autoComplete)
            piece.AddComponent<AutoComplete>();
        Engine.MakeAsset(piece);
        return piece;
    }

    static CustomerScriptableAsset Customer(string name, GameObject image, string inText, string outText, params GameObject[] pieces)
    {
        var customer = ScriptableObject.CreateInstance<CustomerScriptableAsset>();
        customer.CharacterName = name;
        customer.PlayerImage = image;
        customer.InText = inText;
        customer.OutText = outText;
        customer.GetBrokenPieces.AddRange(pieces);
        return customer;
    }
}
