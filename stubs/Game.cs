// Stand-in for the game's own classes that CasPrepared reads: the world, the pre-run screen, the
// camera and body, the console and the item table. The example host sets their fields.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldGeneration : MonoBehaviour
{
    public static WorldGeneration world;
    public bool worldExists;
    public bool generatingWorld;
    public GameObject loadingObject;
    public OverrideSceneType biomeOverride;

    public enum OverrideSceneType
    {
        NONE,
        TUTORIAL
    }

    private void Awake()
    {
        world = this;
    }
}

public class PreRunScript : MonoBehaviour
{
    public static PreRunScript instance;
    public GameObject runSettingsScreen;
    public bool startedLoading;

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera main;
    public Body body;

    private void Awake()
    {
        main = this;
    }

    public void DoAlert(string text, bool important)
    {
        Console.WriteLine("ALERT: " + text);
    }

    /// <summary>There is no sound here.</summary>
    public static void PlayUISound(string sound, float volume)
    {
    }
}

public class Body : MonoBehaviour
{
    public bool alive = true;
}

public class Command
{
    public delegate void Action(string[] args);

    public string name;
    public string description;
    public Action action;
}

public class ConsoleScript : MonoBehaviour
{
    public static ConsoleScript instance;
    public static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>();

    private void Awake()
    {
        instance = this;
    }

    public void LogToConsole(string text)
    {
        Console.WriteLine("CONSOLE: " + text);
    }

    /// <summary>Runs a typed line: the first word names the command, the rest are its arguments.</summary>
    public void RunCommand(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Command command;
        if (words.Length == 0 || !Commands.TryGetValue(words[0], out command))
        {
            LogToConsole("Unknown command: " + line);
            return;
        }
        command.action(words.Skip(1).ToArray());
    }
}

public class Item : MonoBehaviour
{
    public static readonly Dictionary<string, ItemInfo> GlobalItems = new Dictionary<string, ItemInfo>();
    public string id;
}

public class ItemInfo
{
    public string fullName;
    public string description;
    public string category;
    public float value;
}
