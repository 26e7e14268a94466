/*
 * Each test starts the example host as a separate dotnet process, with its own empty temporary
 * folder as the working directory, and feeds it the shared item list followed by a script on
 * standard input. Tests that need settings write the config or rules file into that folder before
 * the run. After the run, the test checks the host's full standard output and the files the host
 * left behind. Every assertion matches exact text the host prints, so changes to wording or line
 * order in the host break these tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test plays a script through the example host, as a player would, in a folder of its own.
public class Jobs
{
    /// <summary>
    /// Sent ahead of every script. The tests depend on junk never appearing in the window, and on
    /// relic appearing only after it is added through the rules file or the console.
    /// </summary>
    private const string Items = "item bandage 10 medical Bandage\nitem rope 25 tools Climbing Rope\nitem junk 0 misc Junk\nitem relic 40 nospawn Relic\n";
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets a fresh folder with
    /// no config left over from another test.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// The argument is appended to a fixed base name, so ".cfg" names the settings file and
    /// ".items.json.bad" names the kept copy of a broken rules file.
    /// </summary>
    private string Config(string file) => Path.Combine(_folder, "BepInEx", "config", "com.casprepared.standalone" + file);

    private void Write(string file, string text)
    {
        // The temporary folder starts empty, so the nested config folders must exist before the
        // write.
        Directory.CreateDirectory(Path.GetDirectoryName(Config(file)));
        File.WriteAllText(Config(file), text);
    }

    private string Run(string script)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            WorkingDirectory = _folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using Process host = Process.Start(start);
        // Closing input afterwards tells the host there is no more script to read.
        host.StandardInput.Write(Items + script);
        host.StandardInput.Close();
        // Output is read to the end before waiting, so the host cannot block on a full output pipe
        // while the test waits for it to exit.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return output;
    }

    /// <summary>
    /// Counts non-overlapping occurrences: splitting "aXbX" on "X" gives three pieces, so the count
    /// is 2.
    /// </summary>
    private static int Count(string output, string text) => output.Split(text).Length - 1;

    [Fact]
    public void Load_BindsTheConfigAndAppliesTheRulesFile()
    {
        Write(".cfg", "[Loadout]\nPriceMultiplier = 1.5\n");
        Write(".items.json", "{\"prices\": {\"bandage\": 4}, \"banned\": [\"rope\"], \"added\": [\"relic\"]}");
        string output = Run("world\nwait 3.5\nscreen\nconsole loadout");
        Assert.Contains("CasPrepared Standalone v1.1.0 loaded.", output);
        Assert.Contains("Item rules loaded: 1 custom prices, 1 hidden, 1 added.", output);
        // The custom price of 4 times the multiplier of 1.5 gives 6. Relic keeps its base price of
        // 40, which becomes 60.
        Assert.Contains("Label: Bandage (6)", output);
        Assert.Contains("Label: ADDED\nImage: relic\nLabel: Relic (60)", output);
        Assert.DoesNotContain("Rope", output);
        Assert.DoesNotContain("Junk", output);
        Assert.Contains("Budget 500, price multiplier 1.5.", output);
        // The test never wrote MaxDistance, so its presence shows that the host fills in missing
        // settings when it saves the file.
        Assert.Contains("MaxDistance = 20", File.ReadAllText(Config(".cfg")));
    }

    [Fact]
    public void BrokenRulesFile_IsKeptAsBadAndLeavesTheRulesEmpty()
    {
        Write(".items.json", "{\"prices\": ");
        string output = Run("world\nwait 3.5\nscreen");
        Assert.Contains("Item rules are empty; the broken file is kept as .bad.", output);
        Assert.Equal("{\"prices\": ", File.ReadAllText(Config(".items.json.bad")));
        // With the rules left empty, rope is no longer banned and shows at its base price.
        Assert.Contains("Label: Climbing Rope (25)", output);
    }

    [Fact]
    public void PreRunSwitch_TurnsTheOfferOffForTheRun()
    {
        string output = Run("prerun\nwait 0.1\nclick LOADOUT MENU: ON\nwait 0.1\nscreen\nworld\nwait 4\nkey L\nconsole loadout");
        Assert.Contains("Button: LOADOUT MENU: OFF\nLabel: No loadout menu this run.", output);
        // The switch is saved to the config file, not only applied to the current run.
        Assert.Contains("Enabled = False", File.ReadAllText(Config(".cfg")));
        Assert.DoesNotContain("Loadout window opened", output);
        Assert.DoesNotContain("ALERT", output);
        Assert.Contains("Loadout: loadout menu is off.", output);
    }

    [Fact]
    public void Offer_OpensAfterSettlingAndExpiresPastMaxDistance()
    {
        // At 2.8 seconds the offer has not settled yet. A distance of exactly 20 is still allowed,
        // but (20,1) is about 20.02 tiles away and closes the window. The second world opens a
        // fresh offer, so "opened" appears twice.
        string output = Run("world\nwait 2.8\nconsole loadout\nwait 0.5\nmove 20 0\nwait 0.1\nconsole loadout\nmove 20 1\nwait 0.1\nscreen\nworld\nwait 3.5");
        Assert.Contains("Loadout: waiting for spawn.", output);
        Assert.Contains("Loadout: available (20.0/20 tiles from spawn).", output);
        Assert.Contains("ALERT: Loadout window closed: moved too far from spawn.", output);
        Assert.DoesNotContain("Button", output);
        Assert.Equal(2, Count(output, "Loadout window opened"));
    }

    [Fact]
    public void Offer_EndsOnDeathAndIsNeverMadeInTheTutorialOrMultiplayer()
    {
        // Only the first world opens a window. The tutorial world and the multiplayer world must
        // not.
        string output = Run("world\nwait 3.5\ndie\nwait 0.1\nworld tutorial\nwait 4\nconsole loadout\nmp on\nworld\nwait 4\nconsole loadout menu");
        Assert.Contains("ALERT: Loadout window closed: died.", output);
        Assert.Contains("Loadout: tutorial (mod inactive).", output);
        Assert.Contains("Multiplayer session detected", output);
        Assert.Contains("ALERT: The standalone build does not work in multiplayer.", output);
        Assert.Equal(1, Count(output, "Loadout window opened"));
    }

    [Fact]
    public void MenuKey_AlertsUntilTheOfferThenTogglesTheWindowButNotWhileSearching()
    {
        // Of the two screens, only one shows the window. The window must stay open after the last
        // key L, because that key is pressed while the search field holds the typed "l".
        string output = Run("world\nkey L\nwait 3.5\nkey L\nwait 0.1\nscreen\nkey L\ntype l\nkey L\nwait 0.1\nscreen");
        Assert.Contains("ALERT: Loadout is not available yet.", output);
        Assert.Equal(1, Count(output, "Button: CLOSE"));
        Assert.Contains("TextField: l\n", output);
    }

    [Fact]
    public void Window_ListsSearchesCountsAndCloses()
    {
        // The clicks leave one bandage and one rope in the basket, so the cost is 10 + 25 = 35.
        string output = Run("world\nwait 3.5\nclick + 1\nclick + 1\nclick - 1\nclick + 2\nwait 0.1\nscreen\ntype ROPE\nwait 0.1\nscreen\nclick CLOSE\nwait 0.1\nscreen");
        // Splitting on "Box: " yields the text before the first window plus one piece per screen
        // that shows a window. Three pieces means the screen after CLOSE has no window.
        string[] screens = output.Split("Box: ");
        Assert.Equal(3, screens.Length);
        Assert.Contains("Label: Cost: 35 / 500", screens[1]);
        Assert.Contains("Label: MEDICAL\nImage: bandage\nLabel: Bandage (10)\nLabel: \nButton: -\nLabel: 1\n", screens[1]);
        Assert.Contains("Label: TOOLS", screens[1]);
        Assert.DoesNotContain("Relic", screens[1]);
        Assert.DoesNotContain("Bandage", screens[2]);
        Assert.Contains("Label: Climbing Rope (25)", screens[2]);
    }

    [Fact]
    public void Buy_DeliversACrateAtTheFeetAndUsesTheRun()
    {
        // The crate lands where the player stands after the move: one bandage and two ropes,
        // costing 60.
        string output = Run("world\nwait 3.5\nmove 3 4\nclick + 1\nclick + 2\nclick + 2\nclick BUY\ncrates\nkey L");
        Assert.Contains("ALERT: Supply crate delivered at your feet.", output);
        Assert.Contains("crate at 3,4: bandage x1, rope x2\n", output);
        Assert.Contains("ALERT: Loadout already taken this run.", output);
    }

    [Fact]
    public void Buy_RefusalsShowInTheWindowAndKeepTheOffer()
    {
        Write(".cfg", "[Loadout]\nBudget = 30\n");
        // The same basket of 60 is refused under a budget of 30. Rope is then banned while the
        // window is open, so the next BUY is refused for a different reason.
        string output = Run("world\nwait 3.5\nscreen\nclick + 1\nclick + 2\nclick + 2\nclick BUY\nwait 0.1\nscreen\nconsole loadout ban rope\nclick BUY\nwait 0.1\nscreen\nconsole loadout");
        Assert.Contains("Button: BUY (off)", output);
        Assert.Contains("Label: Over budget: 60/30.", output);
        Assert.Contains("Label: Not in the catalogue: rope.", output);
        Assert.Contains("Loadout: available", output);
        Assert.DoesNotContain("crate", output);
    }

    [Fact]
    public void SaveAndLoad_KeepTheRunRecord()
    {
        // A save taken while the offer was open comes back as expired, and a save taken after
        // buying comes back as used. Neither load opens a new window.
        string output = Run("world\nwait 3.5\nsave open.json\nclick + 1\nclick BUY\nsave used.json\nload open.json\nwait 4\nkey L\nload used.json\nwait 4\nkey L");
        Assert.Contains("Restored loadout state for this run: expired.", output);
        Assert.Contains("ALERT: Loadout window has closed.", output);
        Assert.Contains("Restored loadout state for this run: used.", output);
        Assert.Contains("ALERT: Loadout already taken this run.", output);
        Assert.Equal(1, Count(output, "Loadout window opened"));
    }

    [Fact]
    public void ConsoleCommand_EditsTheRulesFileAndTheCatalogue()
    {
        // Rules changed before the offer settles already shape the catalogue. The menu command
        // issued afterwards leaves the second screen without a window.
        string output = Run("world\nconsole loadout price bandage 7\nconsole loadout ban rope\nconsole loadout add relic\nconsole loadout rules\nwait 3.5\nscreen\nconsole loadout menu\nwait 0.1\nscreen");
        Assert.Contains("CONSOLE: Price of bandage set to 7.\nCONSOLE: rope banned.\nCONSOLE: relic added.\nCONSOLE: Prices: bandage 7\nCONSOLE: Banned: rope\nCONSOLE: Added: relic\n", output);
        Assert.Contains("Label: Bandage (7)", output);
        Assert.Contains("Label: Relic (40)", output);
        Assert.DoesNotContain("Rope", output);
        Assert.Equal(1, Count(output, "Box: "));
        // Spaces and newlines are stripped so the comparison ignores how the host formats the
        // file. The price is written back as 7.0.
        Assert.Equal("{\"prices\":{\"bandage\":7.0},\"banned\":[\"rope\"],\"added\":[\"relic\"]}", File.ReadAllText(Config(".items.json")).Replace(" ", "").Replace("\n", ""));
    }

    [Fact]
    public void ConsoleCommand_UndoesRules()
    {
        Write(".items.json", "{\"prices\": {\"bandage\": 4, \"rope\": 5}, \"banned\": [\"rope\", \"junk\"], \"added\": [\"relic\"]}");
        string output = Run("console loadout price bandage reset\nconsole loadout resetprices\nconsole loadout unban rope\nconsole loadout unbanall\nconsole loadout remove relic\nconsole loadout remove relic");
        // After the single reset, only rope's price remains, so resetprices reports 1. After rope
        // is unbanned, only junk remains, so unbanall reports 1.
        Assert.Contains("CONSOLE: Price of bandage reset.\nCONSOLE: 1 custom prices reset.\nCONSOLE: rope unbanned.\nCONSOLE: 1 items unbanned.\nCONSOLE: relic removed.\nCONSOLE: relic was not an added item.\n", output);
        Assert.Equal("{\"prices\":{},\"banned\":[],\"added\":[]}", File.ReadAllText(Config(".items.json")).Replace(" ", "").Replace("\n", ""));
    }

    [Fact]
    public void ConsoleCommand_RefusesBadPricesUnknownIdsAndSubCommands()
    {
        // 1000001 is one above the largest price allowed, and "ten" is not a number, so both give
        // the price message. "fly" and a price command with no value both give the usage message.
        string output = Run("console loadout\nconsole loadout price bandage 1000001\nconsole loadout price bandage ten\nconsole loadout ban sword\nconsole loadout fly\nconsole loadout price bandage");
        Assert.Contains("Loadout: not in a run.", output);
        Assert.Equal(2, Count(output, "CONSOLE: A price is a number from 0 to 1000000, or reset."));
        Assert.Contains("CONSOLE: Unknown item id: sword.", output);
        Assert.Equal(2, Count(output, "CONSOLE: Usage: loadout"));
        // Refused commands must not create the rules file.
        Assert.False(File.Exists(Config(".items.json")));
    }
}
