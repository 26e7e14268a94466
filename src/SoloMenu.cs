/*
 * Draws an IMGUI toggle in the corner of the pre-run settings screen that flips ModConfig.Enabled,
 * the setting LoadoutClient reads before opening its window. The toggle appears only while no
 * world exists, the run settings screen is active and loading has not started. A Harmony postfix
 * on WorldGeneration.Awake calls LoadoutClient.ResetLocal each time a world is created.
 */
using HarmonyLib;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>
    /// A switch in the pre-game run settings screen that decides whether the
    /// loadout window opens this run.
    /// </summary>
    internal static class SoloMenu
    {
        private const string SwitchOn = "LOADOUT MENU: ON";
        private const string SwitchOff = "LOADOUT MENU: OFF";
        private const string NoteOn = "Loadout menu opens after you spawn.";
        private const string NoteOff = "No loadout menu this run.";

        public static void Draw()
        {
            // A live world means a run is underway, so the switch is hidden.
            if (WorldGeneration.world != null)
            {
                return;
            }
            PreRunScript pre = PreRunScript.instance;
            if (pre == null)
            {
                return;
            }
            if (IsRunSettingsOpen(pre))
            {
                DrawSwitch();
            }
        }

        private static bool IsRunSettingsOpen(PreRunScript pre)
        {
            return pre.runSettingsScreen != null && pre.runSettingsScreen.activeInHierarchy && !pre.startedLoading;
        }

        private static void DrawSwitch()
        {
            PixelSkin.Ensure();
            float u = PixelSkin.Unit;
            bool on = ModConfig.Enabled.Value;
            string note = on ? NoteOn : NoteOff;
            GUIStyle noteStyle = on ? PixelSkin.Accent : PixelSkin.Muted;

            // The width is measured from the OFF label in either state, so it does not depend on
            // the switch text, and it grows if the note is longer. Each measurement gets one unit
            // of padding on each side.
            float w = Mathf.Max(PixelSkin.BigButton.CalcSize(new GUIContent(SwitchOff)).x + u * 2f,
                                noteStyle.CalcSize(new GUIContent(note)).x + u * 2f);
            // Fits 0.5u of top padding, the 2.2u switch, a 0.2u gap and the 1.4u note (4.3u in
            // all), with 0.3u to spare.
            float h = u * 4.6f;
            Rect r = new Rect(u * 0.6f, u * 0.6f, w, h);

            // The previous skin is restored in finally, so IMGUI code drawing later in the frame
            // is unaffected even if this drawing throws.
            GUISkin previous = GUI.skin;
            GUI.skin = PixelSkin.Skin;
            try
            {
                GUI.Box(r, GUIContent.none, PixelSkin.Panel);
                Rect switchRect = new Rect(r.x + u * 0.5f, r.y + u * 0.5f, r.width - u, u * 2.2f);
                GUIContent label = new GUIContent(on ? SwitchOn : SwitchOff);
                if (GUI.Button(switchRect, label, PixelSkin.BigButton))
                {
                    ModConfig.Enabled.Value = !on;
                    try
                    {
                        // A failed click sound is ignored, so it does not stop the note from being
                        // drawn.
                        PlayerCamera.PlayUISound("click", 1f);
                    }
                    catch
                    {
                    }
                }
                Rect noteRect = new Rect(r.x, switchRect.yMax + u * 0.2f, r.width, u * 1.4f);
                GUIStyle centered = new GUIStyle(noteStyle) { alignment = TextAnchor.MiddleCenter };
                GUI.Label(noteRect, note, centered);
            }
            finally
            {
                GUI.skin = previous;
            }
        }
    }

    /// <summary>
    /// Forgets this run's loadout record when a new world is created, so the
    /// menu can show up again without restarting the game.
    /// </summary>
    [HarmonyPatch(typeof(WorldGeneration), "Awake")]
    internal static class WorldGeneration_Awake_ResetPatch
    {
        private static void Postfix()
        {
            LoadoutClient.ResetLocal();
        }
    }
}
