/*
 * Draws the loadout window and keeps its state in static fields across frames: the chosen count
 * per item id, the search, a message and the scroll. Each Draw filters the catalogue by the
 * search, builds the cart from the selection through LoadoutOrder.Build for the cost line and BUY,
 * and lays everything out in units of PixelSkin.Unit. The row buttons change the selection, and
 * BUY hands it to LoadoutClient.Buy. Open, Close and RangeTick only change whether the window
 * shows, so the selection lasts until ClearSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>
    /// The loadout window: the catalogue under its headings, a search, counts, the cost against
    /// the budget, the range left, BUY and CLOSE.
    /// </summary>
    internal static class LoadoutUI
    {
        private const string SearchControl = "CasPreparedSearch";

        /// <summary>
        /// Item id to chosen count, matched with exact case; counts never go below 0, but an item
        /// brought back to 0 keeps its entry.
        /// </summary>
        private static readonly Dictionary<string, int> Selection = new Dictionary<string, int>(StringComparer.Ordinal);
        private static string _search = "";
        private static string _message;
        private static Vector2 _scroll;
        /// <summary>
        /// Written only while Draw runs, so it keeps its last value once the window closes;
        /// IsSearchFocused hides that with IsOpen.
        /// </summary>
        private static bool _searchFocused;

        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Taken while the window is drawn, since Tick asks from Update, outside OnGUI.
        /// </summary>
        public static bool IsSearchFocused
        {
            get { return IsOpen && _searchFocused; }
        }

        public static void Open()
        {
            IsOpen = true;
            _message = null;
        }

        public static void Close()
        {
            IsOpen = false;
        }

        public static void SetMessage(string text)
        {
            _message = text;
        }

        public static void ClearSelection()
        {
            Selection.Clear();
            _search = "";
        }

        /// <summary>Closes the window once the offer is gone, whatever ended it.</summary>
        public static void RangeTick()
        {
            if (IsOpen && !LoadoutClient.IsAvailable)
            {
                Close();
            }
        }

        /// <summary>Entries whose name or id holds the search text, ignoring case.</summary>
        private static List<CatalogEntry> Filter(List<CatalogEntry> entries, string search)
        {
            // An empty or all-space search matches every entry, since IndexOf of an empty string
            // is 0; "rop" matches a name Rope or an id rope_long. The catalogue order is kept.
            string s = search.Trim();
            return entries.Where(e => e.Name.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0
                                      || e.Id.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        public static void Draw()
        {
            if (!IsOpen)
            {
                return;
            }
            PixelSkin.Ensure();
            float u = PixelSkin.Unit;
            List<CatalogEntry> shown = Filter(LoadoutCatalog.Entries, _search);
            List<LoadoutOrder.Line> cart;
            long cost;
            int count;
            // The cart as BUY would build it gives the cost line and whether anything is chosen.
            LoadoutOrder.Build(Selection, out cart, out cost, out count);

            // 32 units wide, centred, 2 units from top and bottom: a Unit of 30 on a 1920 by 1080
            // screen gives 960 by 960 at 480,60.
            Rect r = new Rect(Screen.width / 2f - u * 16f, u * 2f, u * 32f, Screen.height - u * 4f);
            float x = r.x + u;
            float w = r.width - u * 2f;
            float rowHeight = u * 2.8f;
            GUISkin previous = GUI.skin;
            GUI.skin = PixelSkin.Skin;
            try
            {
                GUI.Box(r, GUIContent.none, PixelSkin.Panel);
                GUI.Label(new Rect(x, r.y + u, w, u * 1.4f), "Cost: " + cost + " / " + LoadoutClient.Budget, PixelSkin.Accent);
                GUI.Label(new Rect(x, r.y + u * 2.5f, w, u * 1.4f), "Range: " + LoadoutClient.Distance.ToString("0.0") + " / " + LoadoutClient.MaxDistance.ToString("0") + " tiles", PixelSkin.Muted);
                GUI.SetNextControlName(SearchControl);
                _search = GUI.TextField(new Rect(x, r.y + u * 4.2f, w, u * 1.6f), _search);
                _searchFocused = GUI.GetNameOfFocusedControl() == SearchControl;

                // Each heading takes half a row.
                float listY = r.y + u * 6.4f;
                // Example: 5 entries in 2 groups with a row height of 84 give 2 x 42 + 5 x 84 =
                // 504, which is what the loop lays out while each group's entries are adjacent.
                float listHeight = shown.Select(e => e.Group).Distinct().Count() * rowHeight / 2f + shown.Count * rowHeight;
                Rect view = new Rect(0f, 0f, w - u, listHeight);
                _scroll = GUI.BeginScrollView(new Rect(x, listY, w, r.yMax - listY - u * 5f), _scroll, view);
                float y = 0f;
                string group = null;
                foreach (CatalogEntry entry in shown)
                {
                    if (entry.Group != group)
                    {
                        group = entry.Group;
                        GUI.Label(new Rect(0f, y, view.width, rowHeight / 2f), group.ToUpperInvariant(), PixelSkin.Accent);
                        y += rowHeight / 2f;
                    }
                    DrawRow(entry, new Rect(0f, y, view.width, rowHeight - u * 0.2f), u);
                    y += rowHeight;
                }
                GUI.EndScrollView();

                if (_message != null)
                {
                    GUI.Label(new Rect(x, r.yMax - u * 4.6f, w, u * 1.4f), _message, PixelSkin.Accent);
                }
                // Greyed while LoadoutClient.BuyInFlight is true or the cart built above holds
                // nothing.
                GUI.enabled = !LoadoutClient.BuyInFlight && count > 0;
                if (GUI.Button(new Rect(x, r.yMax - u * 3f, w / 2f - u * 0.25f, u * 2.2f), "BUY", PixelSkin.BigButton))
                {
                    // Buy gets the selection itself, not the cart built for display, and the
                    // counts are not cleared here.
                    LoadoutClient.Buy(Selection);
                }
                GUI.enabled = true;
                if (GUI.Button(new Rect(x + w / 2f + u * 0.25f, r.yMax - u * 3f, w / 2f - u * 0.25f, u * 2.2f), "CLOSE", PixelSkin.BigButton))
                {
                    Close();
                }
            }
            finally
            {
                // Restored in finally, as SoloMenu does, so later OnGUI drawing is not affected.
                GUI.enabled = true;
                GUI.skin = previous;
            }
        }

        /// <summary>
        /// An id not chosen yet reads as count 0; the minus, count and plus controls take the last
        /// 6.5 units of the row.
        /// </summary>
        private static void DrawRow(CatalogEntry entry, Rect r, float u)
        {
            if (entry.Icon != null)
            {
                GUI.DrawTexture(new Rect(r.x, r.y, r.height, r.height), entry.Icon.texture);
            }
            float x = r.x + r.height + u * 0.5f;
            // The text ends 7 units before xMax, half a unit left of the minus button, and starts
            // after the icon square even when there is no icon.
            float w = r.width - r.height - u * 7.5f;
            int count;
            Selection.TryGetValue(entry.Id, out count);
            GUI.Label(new Rect(x, r.y, w, r.height / 2f), entry.Name + " (" + LoadoutCatalog.PriceOf(entry) + ")", PixelSkin.Skin.label);
            GUI.Label(new Rect(x, r.y + r.height / 2f, w, r.height / 2f), entry.Description, PixelSkin.Muted);
            float bx = r.xMax - u * 6.5f;
            // The button is drawn and its click taken before the count check, so a click at 0 is
            // used up and changes nothing.
            if (GUI.Button(new Rect(bx, r.y, u * 1.8f, u * 1.8f), "-", PixelSkin.Skin.button) && count > 0)
            {
                Selection[entry.Id] = count - 1;
            }
            // Shows the count read before this frame's clicks, so a change appears from the next
            // frame.
            GUI.Label(new Rect(bx + u * 2f, r.y, u * 2.4f, u * 1.8f), count.ToString(), PixelSkin.Skin.label);
            if (GUI.Button(new Rect(bx + u * 4.6f, r.y, u * 1.8f, u * 1.8f), "+", PixelSkin.Skin.button))
            {
                Selection[entry.Id] = count + 1;
            }
        }
    }
}
