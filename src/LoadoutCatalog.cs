using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>
    /// The pickable items: every item of the game's table with a value that may spawn, plus the
    /// added ids, less the banned ones, priced by the item rules.
    /// </summary>
    internal static class LoadoutCatalog
    {
        private static List<CatalogEntry> _entries;
        private static int _revision;
        private static int _itemCount;
        private static Dictionary<string, Sprite> _sprites;

        /// <summary>
        /// Built on first use, since the game fills its item table after plug-ins load, and rebuilt
        /// when the rules or the table change.
        /// </summary>
        public static List<CatalogEntry> Entries
        {
            get
            {
                ItemRules rules = ItemRulesStore.Local;
                if (_entries == null || _revision != rules.Revision || _itemCount != Item.GlobalItems.Count)
                {
                    _revision = rules.Revision;
                    _itemCount = Item.GlobalItems.Count;
                    _entries = Build(rules);
                }
                return _entries;
            }
        }

        public static CatalogEntry Find(string id)
        {
            return Entries.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>The price of one unit.</summary>
        public static int PriceOf(CatalogEntry entry)
        {
            return Mathf.RoundToInt(entry.BaseValue * ModConfig.PriceMultiplier.Value);
        }

        private static List<CatalogEntry> Build(ItemRules rules)
        {
            List<CatalogEntry> entries = new List<CatalogEntry>();
            foreach (KeyValuePair<string, ItemInfo> item in Item.GlobalItems)
            {
                ItemInfo info = item.Value;
                bool added = rules.IsAdded(item.Key);
                if ((!added && (info.value <= 0f || info.category == "nospawn")) || rules.IsBanned(item.Key))
                {
                    continue;
                }
                float price;
                entries.Add(new CatalogEntry
                {
                    Id = item.Key,
                    Name = info.fullName ?? item.Key,
                    Category = info.category,
                    Group = added ? "added" : info.category,
                    Description = info.description,
                    BaseValue = rules.TryGetPrice(item.Key, out price) ? price : info.value,
                    VanillaValue = info.value,
                    Extra = added
                });
            }
            return entries.OrderBy(e => e.Group, StringComparer.Ordinal).ThenBy(e => e.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>The loaded sprite named after the item id, or null. The sprites are scanned once.</summary>
        public static Sprite SpriteOf(string id)
        {
            if (_sprites == null)
            {
                _sprites = new Dictionary<string, Sprite>(StringComparer.Ordinal);
                foreach (Sprite sprite in Resources.FindObjectsOfTypeAll<Sprite>())
                {
                    if (sprite != null && !_sprites.ContainsKey(sprite.name))
                    {
                        _sprites[sprite.name] = sprite;
                    }
                }
            }
            Sprite found;
            return _sprites.TryGetValue(id, out found) ? found : null;
        }
    }
}
