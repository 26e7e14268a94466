/*
 * Binds five settings in the General and Loadout sections of the plug-in's config; each value
 * comes from the file when present and readable, else from the default given here, such as a
 * budget of 500 or the L key. Init must run before any entry is read, since they stay null until
 * then.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>The plug-in's settings, bound to its BepInEx .cfg file.</summary>
    internal static class ModConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<int> Budget;
        public static ConfigEntry<float> PriceMultiplier;
        public static ConfigEntry<float> MaxDistance;
        public static ConfigEntry<KeyCode> MenuKey;

        public static void Init(ConfigFile config)
        {
            Enabled = config.Bind("General", "Enabled", true, "Offer the loadout menu after spawning. The run settings screen switches it too.");
            MenuKey = config.Bind("General", "MenuKey", KeyCode.L, "Opens and closes the loadout window.");
            Budget = config.Bind("Loadout", "Budget", 500, "The most a loadout may cost.");
            PriceMultiplier = config.Bind("Loadout", "PriceMultiplier", 1f, "Every price is multiplied by this.");
            MaxDistance = config.Bind("Loadout", "MaxDistance", 20f, "The offer expires once you move more than this many tiles from spawn.");
        }
    }
}
