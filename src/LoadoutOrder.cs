using System.Collections.Generic;

namespace CasPrepared
{
    /// <summary>Turns the window's selection into a priced cart, and the cart into a supply crate.</summary>
    internal static class LoadoutOrder
    {
        public sealed class Line
        {
            public CatalogEntry Entry;
            public int Count;
            public int UnitPrice;
        }

        /// <summary>
        /// Returns why the selection cannot be bought, or null. Counts of zero or less are skipped.
        /// </summary>
        public static string Build(Dictionary<string, int> selection, out List<Line> cart, out long cost, out int count)
        {
            cart = new List<Line>();
            cost = 0;
            count = 0;
            foreach (KeyValuePair<string, int> pick in selection)
            {
                if (pick.Value <= 0)
                {
                    continue;
                }
                CatalogEntry entry = LoadoutCatalog.Find(pick.Key);
                if (entry == null)
                {
                    return "Not in the catalogue: " + pick.Key + ".";
                }
                Line line = new Line { Entry = entry, Count = pick.Value, UnitPrice = LoadoutCatalog.PriceOf(entry) };
                cart.Add(line);
                cost += (long)line.UnitPrice * line.Count;
                count += line.Count;
            }
            if (count == 0)
            {
                return "Nothing chosen.";
            }
            if (cost > ModConfig.Budget.Value)
            {
                return "Over budget: " + cost + "/" + ModConfig.Budget.Value + ".";
            }
            return null;
        }

        /// <summary>Throws when the crate or an item cannot be made.</summary>
        public static void Spawn(Body body, List<Line> cart)
        {
            SupplyCrate.Spawn(body.transform.position, cart);
        }
    }
}
