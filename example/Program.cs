// The start: plays BepInEx and the game for CasPrepared. It loads the plug-in as BepInEx does, then
// runs the host actions of the script named on the command line, or of standard input (see README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CasPrepared;
using CUCoreLib.Data;
using CUCoreLib.Networking;
using CUCoreLib.Registries;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Main fixes the number culture, creates the game's UI assets and the plug-in and console objects,
/// then reads the script one line at a time, skipping blank lines and lines starting with #. Run
/// dispatches each line on its first word and also gets the text after the first space, for
/// arguments that may contain spaces. Actions such as item, world, move, die or mp change the
/// engine and game state at once, and the plug-in only sees the change on its next frame; wait,
/// key, click and type run frames through Frame.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Set once in Main; every Frame calls its Update and OnGUI.
    /// </summary>
    private static Plugin _plugin;

    private static void Main(string[] args)
    {
        // Makes float.Parse of script numbers, and numbers turned into text, use '.' decimals
        // whatever the machine's locale, so "wait 0.5" is never misread under a locale with
        // decimal commas.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        // The game's UI assets are loaded before the plug-ins.
        new Sprite { name = "uiBlockSmall", texture = new Texture2D(1, 1) { name = "uiBlockSmall" } };
        // Nothing keeps a reference to these; constructing one registers it in the live list that
        // Resources.FindObjectsOfTypeAll searches.
        new Sprite { name = "uiBlockNano", texture = new Texture2D(1, 1) { name = "uiBlockNano" } };
        new Font("Retro Gaming") { dynamic = true };
        // AddComponent calls Awake at once if the type declares one, so any setup in the plug-in's
        // Awake runs here, before the Console object exists.
        _plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        new GameObject("Console").AddComponent<ConsoleScript>();
        // With a path argument the script comes from that file; otherwise lines are read from
        // standard input until it ends.
        TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        for (string line; (line = script.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.Length > 0 && !line.StartsWith("#"))
            {
                // Example: "click BUY 2" gives the words click, BUY and 2 with rest "BUY 2";
                // "world" alone gives rest "".
                Run(line.Split(' '), line.Contains(' ') ? line.Substring(line.IndexOf(' ') + 1) : "");
            }
        }
    }

    private static void Run(string[] word, string rest)
    {
        Body body = PlayerCamera.main != null ? PlayerCamera.main.body : null;
        switch (word[0])
        {
            case "item":
                // Example: "item rope 12.5 tools Climbing Rope" gives rope the value 12.5,
                // category tools and fullName "Climbing Rope", and makes a sprite and texture
                // named rope.
                Item.GlobalItems[word[1]] = new ItemInfo { value = float.Parse(word[2]), category = word[3], fullName = string.Join(" ", word.Skip(4)), description = "" };
                new Sprite { name = word[1], texture = new Texture2D(1, 1) { name = word[1] } };
                break;
            case "prerun":
                WorldGeneration.world = null;
                new GameObject("PreRun").AddComponent<PreRunScript>().runSettingsScreen = new GameObject("RunSettings");
                break;
            case "world":
                // Only the exact text "tutorial" picks the tutorial override; any other text makes
                // a normal world.
                NewWorld(rest == "tutorial");
                break;
            case "wait":
                // One frame per tenth of a second, rounded half to even: "wait 1.25" gives
                // Math.Round(12.5) = 12 frames; zero or a negative time runs none.
                for (int i = (int)Math.Round(float.Parse(word[1]) * 10); i > 0; i--)
                {
                    Frame();
                }
                break;
            case "key":
                // The name must match a KeyCode member exactly, such as L or F1; the key counts as
                // down for this one frame only.
                Input.Down.Add((KeyCode)Enum.Parse(typeof(KeyCode), word[1]));
                Frame();
                break;
            case "click":
                int n = 1;
                // A trailing number picks the n-th button with that label: "click + 3" clicks the
                // third "+" drawn in the frame. "click 5" clicks a button labelled 5, since the
                // number is only taken with three or more words; a failed parse leaves n at 0,
                // which Math.Max raises to 1.
                if (word.Length > 2 && int.TryParse(word[word.Length - 1], out n))
                {
                    rest = rest.Substring(0, rest.LastIndexOf(' '));
                }
                GUI.Click = rest;
                GUI.ClickIndex = Math.Max(n, 1);
                Frame();
                break;
            case "type":
                GUI.Typed = rest;
                Frame();
                break;
            case "move":
                // Throws if PlayerCamera.main is null or has no body; z is always set to 0.
                body.transform.position = new Vector3(float.Parse(word[1]), float.Parse(word[2]), 0f);
                break;
            case "die":
                body.alive = false;
                break;
            case "mp":
                MultiplayerBridge.IsRunning = word[1] == "on";
                break;
            case "console":
                ConsoleScript.instance.RunCommand(rest);
                break;
            case "save":
                // Writes the JSON that SaveRegistry.CaptureAll builds; load makes a new normal
                // world first and only then restores from the file.
                File.WriteAllText(word[1], SaveRegistry.CaptureAll().ToString());
                break;
            case "load":
                NewWorld(false);
                SaveRegistry.RestoreAll(JObject.Parse(File.ReadAllText(word[1])));
                break;
            case "screen":
                // Frame clears Drawn just before OnGUI, so this prints the controls of the last
                // frame only.
                GUI.Drawn.ForEach(Console.WriteLine);
                break;
            case "crates":
                // Example output: "crate at 3,0: rope x2, torch x1", counting the items parented
                // to each live item whose table entry is a CustomItemInfo with a Container.
                foreach (Item crate in Resources.FindObjectsOfTypeAll<Item>().Where(i => Item.GlobalItems[i.id] is CustomItemInfo info && info.Container != null))
                {
                    var contents = crate.transform.Cast<Transform>().GroupBy(t => t.gameObject.GetComponent<Item>().id).Select(g => g.Key + " x" + g.Count());
                    Console.WriteLine("crate at " + crate.transform.position.x + "," + crate.transform.position.y + ": " + string.Join(", ", contents));
                }
                break;
            default:
                Console.WriteLine("Unknown host action: " + word[0]);
                break;
        }
    }

    /// <summary>Leaves the pre-run screen and makes a world with a living body at 0,0.</summary>
    private static void NewWorld(bool tutorial)
    {
        if (PreRunScript.instance != null)
        {
            PreRunScript.instance.startedLoading = true;
        }
        // Each call makes a new world, camera and body without destroying the old ones, which stay
        // live.
        WorldGeneration world = new GameObject("World").AddComponent<WorldGeneration>();
        world.biomeOverride = tutorial ? WorldGeneration.OverrideSceneType.TUTORIAL : WorldGeneration.OverrideSceneType.NONE;
        world.worldExists = true;
        new GameObject("Camera").AddComponent<PlayerCamera>().body = new GameObject("Body").AddComponent<Body>();
    }

    /// <summary>One frame, 0.1 s after the last: Update, then OnGUI, as Unity calls them.</summary>
    private static void Frame()
    {
        // Both clocks gain 0.1 s per frame, so ten frames are one second, matching wait.
        Time.unscaledTime += 0.1f;
        Time.realtimeSinceStartup += 0.1f;
        _plugin.Update();
        GUI.Drawn.Clear();
        _plugin.OnGUI();
        // Cleared after OnGUI, so a key, click or typed text lasts exactly one frame; a click that
        // matched no button is dropped.
        Input.Down.Clear();
        GUI.Click = null;
        GUI.Typed = null;
    }
}
