/*
 * Holds one catalogue row's fields and fetches its sprite lazily through LoadoutCatalog.SpriteOf,
 * keeping the first answer for later reads.
 */
using UnityEngine;

namespace CasPrepared
{
    /// <summary>One row of the pickable catalogue.</summary>
    internal sealed class CatalogEntry
    {
        public string Id;
        public string Name;
        public string Category;
        public string Group;
        public string Description;
        public float BaseValue;
        public float VanillaValue;
        public bool Extra;

        private bool _iconResolved;
        private Sprite _icon;

        /// <summary>The item's sprite, looked up once on first use.</summary>
        public Sprite Icon
        {
            get
            {
                if (_iconResolved)
                {
                    return _icon;
                }
                // The flag is set before the lookup, so a null sprite is cached too and the lookup
                // runs only once per entry.
                _iconResolved = true;
                _icon = LoadoutCatalog.SpriteOf(Id);
                return _icon;
            }
        }
    }
}
