/*
 * Runs a once-per-run loadout window for a single-player game. Each frame, Tick waits until the
 * world has loaded and the player's body has held still for a few seconds, then opens the window
 * at the body's position. It closes the window for good if the body dies or moves beyond the
 * configured distance. Buy re-checks those conditions, builds an order through LoadoutOrder,
 * spawns it and marks the run as used. The outcome lives in _record and _pending, and the save
 * provider registered in Init stores it with the run. ResetLocal clears everything for a new
 * world.
 */
using System;
using System.Collections.Generic;
using CUCoreLib.Networking;
using CUCoreLib.Registries;
using CUCoreLib.Saving;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CasPrepared
{
    internal static class LoadoutClient
    {
        private const float SettleSeconds = 3f;
        /// <summary>
        /// A jump of more than this many units between two ticks counts as a teleport and restarts
        /// the settle countdown.
        /// </summary>
        private const float TeleportJump = 5f;
        private const string StateUsed = "used";
        private const string StateExpired = "expired";

        /// <summary>
        /// Stays None until the window is taken or closes. Used and Expired last for the rest of
        /// the run, until ResetLocal or a restored save changes them.
        /// </summary>
        private static RunState _record;
        /// <summary>
        /// True only while the window is open and can still be bought from.
        /// </summary>
        private static bool _pending;
        /// <summary>
        /// Where the body stood when the window opened; Distance is measured from here.
        /// </summary>
        private static Vector2 _origin;
        private static Vector2? _lastBodyPos;
        private static bool _mpNoticeShown;

        public static bool IsAvailable => _pending;

        public static bool BuyInFlight => false;

        // These mirror the config. ModConfig.Enabled is the switch.
        public static int Budget => ModConfig.Budget.Value;
        public static float Multiplier => ModConfig.PriceMultiplier.Value;
        public static float MaxDistance => ModConfig.MaxDistance.Value;

        public static float Distance { get; private set; }

        public static void Init()
        {
            // Registers the save provider under the key casprepared.solo so that Capture and
            // Restore can store and reload the run state.
            SaveRegistry.RegisterGlobalProvider("casprepared.solo", new RunSaveProvider());
        }

        private static bool WorldReady()
        {
            WorldGeneration world = WorldGeneration.world;
            return world != null && world.worldExists;
        }

        private static bool IsTutorial =>
            WorldGeneration.world != null
            && WorldGeneration.world.biomeOverride == WorldGeneration.OverrideSceneType.TUTORIAL;

        // ---- state machine ---------------------------------------------------

        public static void Tick()
        {
            if (!WorldReady() || IsTutorial)
            {
                return;
            }
            // In multiplayer the window is closed and the rest of the tick is skipped. The notice
            // is logged only once until ResetLocal.
            if (MultiplayerBridge.IsRunning)
            {
                if (_pending)
                {
                    LoadoutUI.Close();
                }
                if (!_mpNoticeShown)
                {
                    _mpNoticeShown = true;
                    Plugin.Logger.LogInfo("Multiplayer session detected: the standalone build stays idle. Use the multiplayer build of CasPrepared.");
                }
                return;
            }
            // The switch in the pre-game screen turns the window off this run;
            // the menu key is then silently ignored.
            if (!ModConfig.Enabled.Value)
            {
                return;
            }
            Body body = PlayerCamera.main != null ? PlayerCamera.main.body : null;
            if (body == null)
            {
                // Without a body there is no settle countdown; it restarts from zero when the body
                // is back.
                _settledSince = -1f;
                return;
            }

            // realtimeSinceStartup is not affected by Time.timeScale, so the countdown is in
            // wall-clock seconds.
            float now = Time.realtimeSinceStartup;
            UpdateSettled(body, now);

            if (_pending)
            {
                string closed = Evaluate(body);
                if (closed != null)
                {
                    Expire(closed);
                }
            }
            else if (_record == RunState.None && IsSettled(now))
            {
                OpenWindow(body);
            }

            // The key is ignored while the search box has focus, so typing that letter there does
            // not toggle the menu.
            if (Input.GetKeyDown(ModConfig.MenuKey.Value) && !LoadoutUI.IsSearchFocused)
            {
                ToggleMenu();
            }
        }

        private static void OpenWindow(Body body)
        {
            // Returns without changing state if the body is dead or the world is still generating,
            // and a later settled tick tries again.
            if (!body.alive || WorldGeneration.world.generatingWorld)
            {
                return;
            }
            _pending = true;
            _origin = body.transform.position;
            Distance = 0f;
            Plugin.Logger.LogInfo("Loadout window opened at " + _origin + ".");
            LoadoutUI.Open();
            Alert("Loadout menu available (" + ModConfig.MenuKey.Value + "). It closes if you move " + ModConfig.MaxDistance.Value.ToString("0") + " tiles away.");
        }

        private static string Evaluate(Body body)
        {
            if (!body.alive)
            {
                return "died";
            }
            // Straight-line distance from the opening point. Example: with MaxDistance 30, a body
            // at (31, 0) from an origin at (0, 0) is 31 away and closes the window.
            Distance = Vector2.Distance(body.transform.position, _origin);
            if (Distance > ModConfig.MaxDistance.Value)
            {
                return "moved too far from spawn";
            }
            return null;
        }

        /// <summary>
        /// Expired lasts for the rest of the run, and Capture saves it, so the window stays closed
        /// after a reload.
        /// </summary>
        private static void Expire(string reason)
        {
            _pending = false;
            _record = RunState.Expired;
            LoadoutUI.Close();
            Plugin.Logger.LogInfo("Loadout window closed: " + reason + ".");
            Alert("Loadout window closed: " + reason + ".");
        }

        public static void ToggleMenu()
        {
            // Closing the UI keeps _pending, so the same key can bring the window back.
            if (LoadoutUI.IsOpen)
            {
                LoadoutUI.Close();
                return;
            }
            if (_pending)
            {
                LoadoutUI.Open();
                return;
            }
            // Checks run in order: switch off, multiplayer, already used, expired, and otherwise
            // still waiting for the body to settle.
            Alert(!ModConfig.Enabled.Value
                ? "The loadout menu is turned off."
                : MultiplayerBridge.IsRunning ? "The standalone build does not work in multiplayer." : _record == RunState.Used ? "Loadout already taken this run."
                : _record == RunState.Expired ? "Loadout window has closed."
                : "Loadout is not available yet.");
        }

        // ---- the buy ---------------------------------------------------------

        public static void Buy(Dictionary<string, int> selection)
        {
            Body body = PlayerCamera.main != null ? PlayerCamera.main.body : null;
            if (!_pending)
            {
                LoadoutUI.SetMessage("Loadout is not available.");
                return;
            }
            if (body == null || !body.alive)
            {
                LoadoutUI.SetMessage("Your character is not in the world.");
                return;
            }
            // Check again: the player may have left the range since the last tick.
            string expired = Evaluate(body);
            if (expired != null)
            {
                Expire(expired);
                return;
            }
            List<LoadoutOrder.Line> cart;
            long cost;
            int count;
            // Build returns null on success, with the cart, total cost and item count filled in,
            // or returns a refusal message for the player.
            string refusal = LoadoutOrder.Build(selection, out cart, out cost, out count);
            if (refusal != null)
            {
                LoadoutUI.SetMessage(refusal);
                return;
            }
            try
            {
                LoadoutOrder.Spawn(body, cart);
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Loadout spawn failed: " + e);
                LoadoutUI.SetMessage("Error while spawning the loadout.");
                return;
            }
            // Reached only after a successful spawn. If Spawn throws, _pending stays true and the
            // player can try again.
            _pending = false;
            _record = RunState.Used;
            Plugin.Logger.LogInfo("Loadout received (" + count + " items, cost " + cost + "/" + ModConfig.Budget.Value + ").");
            LoadoutUI.Close();
            LoadoutUI.ClearSelection();
            Alert("Supply crate delivered at your feet.");
        }

        // ---- info ------------------------------------------------------------

        public static string DescribeState()
        {
            if (!WorldReady())
            {
                return "not in a run";
            }
            if (IsTutorial)
            {
                return "tutorial (mod inactive)";
            }
            if (!ModConfig.Enabled.Value)
            {
                return "loadout menu is off";
            }
            if (_pending)
            {
                // Example: 12.345 tiles with a 30 limit shows "available (12.3/30 tiles from
                // spawn)".
                return "available (" + Distance.ToString("0.0") + "/" + ModConfig.MaxDistance.Value.ToString("0") + " tiles from spawn)";
            }
            switch (_record)
            {
                case RunState.Used: return "loadout taken";
                case RunState.Expired: return "window closed";
                default: return "waiting for spawn";
            }
        }

        // ---- spawn-settle detection -------------------------------------------

        private static bool LocalLoadingDone()
        {
            WorldGeneration world = WorldGeneration.world;
            if (world == null || !world.worldExists || world.generatingWorld)
            {
                return false;
            }
            // Wait until the loading overlay is hidden too.
            if (world.loadingObject != null && world.loadingObject.activeSelf)
            {
                return false;
            }
            return true;
        }

        private static float _settledSince = -1f;

        private static void UpdateSettled(Body body, float now)
        {
            Vector2 pos = body.transform.position;
            // The first sample after a reset has nothing to compare against, so it never counts as
            // a teleport.
            bool teleported = _lastBodyPos != null && Vector2.Distance(pos, _lastBodyPos.Value) > TeleportJump;
            _lastBodyPos = pos;
            // Any big body move restarts the settle countdown, so the window
            // only opens once the body has stopped moving.
            if (!LocalLoadingDone() || !body.alive || teleported)
            {
                _settledSince = -1f;
                return;
            }
            if (_settledSince < 0f)
            {
                // Records only the first calm tick; later calm ticks leave it alone so the elapsed
                // time keeps growing.
                _settledSince = now;
            }
        }

        private static bool IsSettled(float now)
        {
            // Example: calm since 10.0, so the window may open from 13.0 on. A value of -1 means
            // not calm.
            return _settledSince >= 0f && now - _settledSince >= SettleSeconds;
        }

        private static void Alert(string text)
        {
            // Shows the message both as an in-game alert and in the console, each only when that
            // object exists.
            if (PlayerCamera.main != null)
            {
                PlayerCamera.main.DoAlert(text, false);
            }
            if (ConsoleScript.instance != null)
            {
                ConsoleScript.instance.LogToConsole("[CasPrepared] " + text);
            }
        }

        // ---- save / new run ----------------------------------------------------

        public static void ResetLocal()
        {
            // Returns every run field to its starting value and closes the UI and selection, so a
            // new world starts out waiting for spawn again.
            _record = RunState.None;
            _pending = false;
            Distance = 0f;
            _settledSince = -1f;
            _lastBodyPos = null;
            _mpNoticeShown = false;
            LoadoutUI.Close();
            LoadoutUI.ClearSelection();
        }

        private sealed class RunSaveProvider : ICustomSaveProvider
        {
            public int GetVersion()
            {
                return 1;
            }

            public JToken Capture()
            {
                // An open but unused window is saved as expired, so reloading mid-window does not
                // offer the loadout a second time. A run with nothing to record saves null.
                string state = _record == RunState.Used ? StateUsed
                               : (_record == RunState.Expired || _pending) ? StateExpired
                               : null;
                if (state == null)
                {
                    return null;
                }
                return new JObject { ["state"] = state };
            }

            public void Restore(JToken payload, int version, SaveRestoreContext context)
            {
                string state = payload != null ? payload.Value<string>("state") : null;
                // "used" always wins, and "expired" never downgrades a Used record. Any other
                // payload, null included, leaves the current state alone.
                if (state == StateUsed)
                {
                    _record = RunState.Used;
                }
                else if (state == StateExpired && _record != RunState.Used)
                {
                    _record = RunState.Expired;
                }
                else
                {
                    return;
                }
                // Restoring a final state also shuts any window that had opened before the save
                // was applied.
                _pending = false;
                LoadoutUI.Close();
                Plugin.Logger.LogInfo("Restored loadout state for this run: " + state + ".");
            }
        }

        private enum RunState
        {
            None = 0,
            Used = 1,
            Expired = 2,
        }
    }
}
