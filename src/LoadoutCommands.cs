/*
 * Registers the loadout console command and turns its words into a report, a menu toggle, or an
 * edit of the local item rules. Run picks the case from the subcommand and the argument count
 * together, so a known subcommand with the wrong number of words prints the usage text. Edits of
 * one item go through Edit, which says what changed; every edit that succeeds is printed and then
 * saved through ItemRulesStore.
 */
using System;
using System.Globalization;
using System.Linq;
using CUCoreLib.Registries;

namespace CasPrepared
{
    /// <summary>The `loadout` console command: the run's state, the menu, and editing the item rules.</summary>
    internal static class LoadoutCommands
    {
        private const string Usage = "Usage: loadout [menu | rules | price ID N | price ID reset | resetprices | ban ID | unban ID | unbanall | add ID | remove ID]";

        public static void Register()
        {
            ConsoleCommandRegistry.Register("loadout", "Shows the loadout state and edits the item rules.", Run);
        }

        private static void Run(string[] args)
        {
            ItemRules rules = ItemRulesStore.Local;
            string sub = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            string done;
            // The key is the lowercased subcommand, a space and the argument count including it:
            // "price rope 20" gives "price 3", no arguments give " 0", and "ban" alone gives "ban
            // 1", which falls to the usage text.
            switch (sub + " " + args.Length)
            {
                case " 0":
                    Print("Loadout: " + LoadoutClient.DescribeState() + ". Budget " + LoadoutClient.Budget + ", price multiplier " + LoadoutClient.Multiplier.ToString(CultureInfo.InvariantCulture) + ".");
                    return;
                case "menu 1":
                    LoadoutClient.ToggleMenu();
                    return;
                case "rules 1":
                    Print("Prices: " + string.Join(", ", rules.Prices.Select(p => p.Key + " " + p.Value.ToString(CultureInfo.InvariantCulture)).ToArray()));
                    Print("Banned: " + string.Join(", ", rules.Banned.ToArray()));
                    Print("Added: " + string.Join(", ", rules.Added.ToArray()));
                    return;
                case "resetprices 1":
                    done = rules.ResetAllPrices() + " custom prices reset.";
                    break;
                case "unbanall 1":
                    done = rules.UnbanAll() + " items unbanned.";
                    break;
                case "price 3":
                case "ban 2":
                case "unban 2":
                case "add 2":
                case "remove 2":
                    // Only ids of the game's item table can be edited.
                    if (!Item.GlobalItems.ContainsKey(args[1]))
                    {
                        Print("Unknown item id: " + args[1] + ".");
                        return;
                    }
                    // The item id keeps the case it was typed in; only price reaches Edit with a
                    // value, and Edit returns null only for a price it refuses.
                    done = Edit(rules, sub, args[1], args.Length > 2 ? args[2] : null);
                    if (done == null)
                    {
                        Print("A price is a number from 0 to " + ItemRules.MaxPrice.ToString(CultureInfo.InvariantCulture) + ", or reset.");
                        return;
                    }
                    break;
                default:
                    Print(Usage);
                    return;
            }
            Print(done);
            // Reached after every change, including one that changed nothing, such as banning an
            // item already banned, so the rules are saved each time.
            try
            {
                ItemRulesStore.Save();
            }
            catch (Exception e)
            {
                // The change stays in the rules in memory; only the message of the failure is
                // printed.
                Print(e.Message);
            }
        }

        private static void Print(string text)
        {
            ConsoleScript.instance.LogToConsole(text);
        }

        /// <summary>Returns what changed, or null for a price that is refused.</summary>
        private static string Edit(ItemRules rules, string sub, string id, string value)
        {
            // sub was lowercased by Run and is one of price, ban, unban, add or remove here, so
            // default handles remove.
            switch (sub)
            {
                case "price":
                    float price;
                    // reset is matched in any case, such as RESET; value is never null here, since
                    // price is only accepted with three arguments.
                    if (value.ToLowerInvariant() == "reset")
                    {
                        return rules.ResetPrice(id) ? "Price of " + id + " reset." : id + " had no custom price.";
                    }
                    // Invariant parsing without thousands separators: "2.5" is accepted in any
                    // locale, "1e2" gives 100, and "2,5" is refused.
                    if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out price) || !ItemRules.IsValidPrice(price))
                    {
                        return null;
                    }
                    rules.SetPrice(id, price);
                    return "Price of " + id + " set to " + price.ToString(CultureInfo.InvariantCulture) + ".";
                case "ban":
                    return rules.Ban(id) ? id + " banned." : id + " was already banned.";
                case "unban":
                    return rules.Unban(id) ? id + " unbanned." : id + " was not banned.";
                case "add":
                    return rules.Add(id) ? id + " added." : id + " was already added.";
                default:
                    return rules.Remove(id) ? id + " removed." : id + " was not an added item.";
            }
        }
    }
}
