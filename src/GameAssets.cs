using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>
    /// The game's own UI frames and its pixel font, reused by the loadout UI.
    /// They are taken from memory: Resources.FindObjectsOfTypeAll returns
    /// every loaded Sprite, Font and TMP_FontAsset by name.
    /// </summary>
    internal static class GameAssets
    {
        // Do not cache a "not found" answer forever: the assets can load a
        // little after the main menu. But stop once we have everything or given up.
        private const int MaxAttempts = 10;
        /// <summary>
        /// Ten attempts two seconds apart cover about 18 seconds from the first property read.
        /// After that, whatever is still missing stays null.
        /// </summary>
        private const float RetryInterval = 2f;

        private static Sprite _small;
        private static Sprite _nano;
        private static Font _font;
        private static int _attempts;
        private static float _nextAttempt;

        /// <summary>The game's uiBlockSmall frame (falls back to uiBlock).</summary>
        public static Sprite UiBlockSmall
        {
            get { Search(); return _small; }
        }

        /// <summary>The game's uiBlockNano frame.</summary>
        public static Sprite UiBlockNano
        {
            get { Search(); return _nano; }
        }

        /// <summary>
        /// The game's pixel font. Null until it has been found.
        /// </summary>
        public static Font PixelFont
        {
            get { Search(); return _font; }
        }

        public static float UiScale => 0f;

        /// <summary>
        /// Every property read calls this, so the early returns keep it cheap. It does nothing once
        /// all three assets are found, once MaxAttempts is used up, or before the retry time.
        /// </summary>
        private static void Search()
        {
            if (_small != null && _nano != null && _font != null)
            {
                return;
            }
            if (_attempts >= MaxAttempts)
            {
                return;
            }
            if (Time.unscaledTime < _nextAttempt)
            {
                return;
            }
            // The retry time and the attempt count are set before searching, so a search that
            // throws still uses up an attempt and waits its interval.
            _nextAttempt = Time.unscaledTime + RetryInterval;
            _attempts++;

            try
            {
                if (_small == null || _nano == null)
                {
                    // One scan serves both frames, and it only runs while one of them is missing.
                    Sprite[] all = Resources.FindObjectsOfTypeAll<Sprite>();
                    if (_small == null)
                    {
                        // The fallback uses an exact match because a substring match on "uiBlock"
                        // could also pick uiBlockNano or another variant.
                        _small = FindSprite(all, "uiBlockSmall") ?? Exact(all, "uiBlock");
                    }
                    if (_nano == null)
                    {
                        _nano = FindSprite(all, "uiBlockNano");
                    }
                }
                if (_font == null)
                {
                    _font = FindFont();
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning("UI asset search failed: " + e.Message);
            }

            if (_small != null && _nano != null && _font != null)
            {
                // This logs only once, because the next call returns at the first check.
                Plugin.Logger.LogInfo("UI assets found: " + _small.name + ", " + _nano.name + ", font '" + _font.name + "'.");
            }
            else if (_attempts >= MaxAttempts)
            {
                // Only the attempt that reaches MaxAttempts gets here, since later calls return
                // early. This warning is therefore logged once.
                Plugin.Logger.LogWarning("Some UI assets were not found (frames: " + (_small != null && _nano != null ? "ok" : "generated") + ", font: " + (_font != null ? _font.name : "default") + ").");
            }
        }

        private static Sprite Exact(Sprite[] sprites, string name)
        {
            return sprites.FirstOrDefault(s => s != null && s.name == name);
        }

        // Exact name first, else any sprite whose name contains it.
        private static Sprite FindSprite(Sprite[] sprites, string name)
        {
            return Exact(sprites, name) ?? sprites.FirstOrDefault(s => s != null && s.name.Contains(name));
        }

        private static Font FindFont()
        {
            // Matching is forgiving on purpose: spaces ignored, case ignored.
            List<Font> fonts = Resources.FindObjectsOfTypeAll<Font>()
                .Where(f => f != null && NameMatches(f.name))
                .ToList();

            // Prefer a dynamic font, and avoid the "FIXED" one.
            Font ttf = fonts.FirstOrDefault(f => f.dynamic && !f.name.Contains("FIXED"))
                       ?? fonts.FirstOrDefault(f => f.dynamic)
                       ?? fonts.FirstOrDefault();
            // A font from the Font list always wins over a TextMeshPro source font.
            if (ttf != null)
            {
                return ttf;
            }

            // On a TextMeshPro font asset the TTF sits underneath.
            foreach (TMP_FontAsset asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (asset != null && NameMatches(asset.name) && asset.sourceFontFile != null)
                {
                    return asset.sourceFontFile;
                }
            }
            return null;
        }

        internal static bool NameMatches(string n)
        {
            if (n == null)
            {
                return false;
            }
            // For example, "Retro Gaming" and "retrogaming-Regular" both match.
            return n.Replace(" ", "").IndexOf("retrogaming", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
