/*
 * Entry point for the BepInEx plugin. Awake sets up config, item rules, the crate, the save
 * provider, commands and Harmony patches. Unity then drives the loadout logic from Update and the
 * IMGUI menus from OnGUI. Both per-frame methods catch every exception, so one failure does not
 * stop later frames.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using UnityEngine;

namespace CasPrepared
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("net.cucorelib", BepInDependency.DependencyFlags.HardDependency)]
    // The standalone build and the multiplayer mod must not run together.
    [BepInIncompatibility(MultiplayerGUID)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.casprepared.standalone";

        /// <summary>
        /// Declared incompatible above, so BepInEx will not load both plugins together.
        /// </summary>
        public const string MultiplayerGUID = "com.casprepared.loadout";

        public const string ModName = "CasPrepared Standalone";

        public const string ModVersion = "1.1.0";

        private readonly Harmony _harmony = new Harmony(ModGUID);
        internal static new ManualLogSource Logger;
        private float _nextErrorLogTime;
        private float _nextGuiErrorLogTime;

        public void Awake()
        {
            // Logger is assigned first because the calls below, such as ItemRulesStore.Load, write
            // to it.
            Logger = base.Logger;
            ModConfig.Init(Config);
            ItemRulesStore.Load();
            SupplyCrate.Register();
            LoadoutClient.Init();
            LoadoutCommands.Register();
            _harmony.PatchAll();
            Logger.LogInfo(ModName + " v" + ModVersion + " loaded.");
        }

        public void Update()
        {
            try
            {
                LoadoutClient.Tick();
                LoadoutUI.RangeTick();
            }
            catch (Exception e)
            {
                // An error that repeats every frame is logged at most once per five seconds, and
                // the repeats in between are dropped.
                if (Time.unscaledTime >= _nextErrorLogTime)
                {
                    _nextErrorLogTime = Time.unscaledTime + 5f;
                    Logger.LogError("Tick failed: " + e);
                }
            }
        }

        public void OnGUI()
        {
            try
            {
                SoloMenu.Draw();
                LoadoutUI.Draw();
            }
            catch (Exception e)
            {
                if (Time.unscaledTime >= _nextGuiErrorLogTime)
                {
                    _nextGuiErrorLogTime = Time.unscaledTime + 5f;
                    Logger.LogError("GUI failed: " + e);
                }
            }
        }
    }
}
