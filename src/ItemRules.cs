/*
 * Keeps per-item overrides (custom prices, hidden ids and added ids) in three ordinal-keyed
 * collections, and reads and writes them as one JSON object. Every mutator that really changes
 * something calls Changed, which bumps Revision and recomputes Hash, so callers can detect edits
 * by comparing either value. ReplaceWith swaps in a whole parsed object and skips bad entries.
 * ItemRulesStore owns the shared Local instance: it fills it from a file in the BepInEx config
 * folder on Load and writes it back on Save.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CasPrepared
{
    /// <summary>
    /// Item overrides: custom prices, hidden (banned) items and added items.
    ///
    /// Stored as `{"prices": {id: number}, "banned": [id], "added": [id]}`.
    /// </summary>
    internal sealed class ItemRules
    {
        private const string KeyPrices = "prices";
        private const string KeyBanned = "banned";
        private const string KeyAdded = "added";

        /// <summary>The highest price a rules file may set.</summary>
        public const float MaxPrice = 1000000f;

        /// <summary>
        /// Ordinal comparison makes ids case-sensitive, so "Rope" and "rope" are separate keys.
        /// </summary>
        private readonly Dictionary<string, float> _prices = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly HashSet<string> _banned = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _added = new HashSet<string>(StringComparer.Ordinal);

        public ItemRules()
        {
            // Computed at construction so that an empty rule set has a hash before any change.
            Hash = ComputeHash();
        }

        public IReadOnlyDictionary<string, float> Prices { get { return _prices; } }
        public IEnumerable<string> Banned { get { return _banned; } }
        public IEnumerable<string> Added { get { return _added; } }
        public int BannedCount { get { return _banned.Count; } }
        public int AddedCount { get { return _added.Count; } }
        /// <summary>
        /// Goes up by one on each effective change and on each ReplaceWith. Calls that leave the
        /// contents the same, such as banning an id that is already banned, do not touch it.
        /// </summary>
        public int Revision { get; private set; }
        public string Hash { get; private set; }

        public bool TryGetPrice(string id, out float price)
        {
            return _prices.TryGetValue(id, out price);
        }

        public bool IsBanned(string id)
        {
            return _banned.Contains(id);
        }

        public bool IsAdded(string id)
        {
            return _added.Contains(id);
        }

        public void SetPrice(string id, float price)
        {
            // Overwrites any earlier price for the id. Only ReplaceWith filters prices through
            // IsValidPrice.
            _prices[id] = price;
            Changed();
        }

        public bool ResetPrice(string id)
        {
            bool had = _prices.Remove(id);
            if (had)
            {
                Changed();
            }
            return had;
        }

        public int ResetAllPrices()
        {
            // The count is taken before clearing so the caller learns how many prices were
            // dropped. An already empty table leaves Revision and Hash unchanged.
            int count = _prices.Count;
            _prices.Clear();
            if (count > 0)
            {
                Changed();
            }
            return count;
        }

        public bool Ban(string id)
        {
            bool added = _banned.Add(id);
            if (added)
            {
                Changed();
            }
            return added;
        }

        public bool Unban(string id)
        {
            bool removed = _banned.Remove(id);
            if (removed)
            {
                Changed();
            }
            return removed;
        }

        public int UnbanAll()
        {
            int count = _banned.Count;
            _banned.Clear();
            if (count > 0)
            {
                Changed();
            }
            return count;
        }

        /// <summary>Adds the id to the catalogue. Returns false when it was
        /// already there.</summary>
        public bool Add(string id)
        {
            bool added = _added.Add(id);
            if (added)
            {
                Changed();
            }
            return added;
        }

        /// <summary>Removes an added item and forgets its price and ban.
        /// Returns false when the id was not an added one.</summary>
        public bool Remove(string id)
        {
            // Only ids in the added set qualify, so a price or ban on a built-in item survives
            // this call.
            if (!_added.Remove(id))
            {
                return false;
            }
            _prices.Remove(id);
            _banned.Remove(id);
            Changed();
            return true;
        }

        private void Changed()
        {
            // Hash is recomputed on every change, which serializes the whole rule set each time.
            Revision++;
            Hash = ComputeHash();
        }

        public JObject ToJson()
        {
            JObject prices = new JObject();
            // Keys and set entries are sorted ordinally so that equal contents always give the
            // same JSON text, whatever order they were inserted in. ComputeHash depends on this.
            foreach (KeyValuePair<string, float> price in _prices.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                prices[price.Key] = new JValue(price.Value);
            }
            return new JObject
            {
                [KeyPrices] = prices,
                [KeyBanned] = new JArray(_banned.OrderBy(x => x, StringComparer.Ordinal)),
                [KeyAdded] = new JArray(_added.OrderBy(x => x, StringComparer.Ordinal))
            };
        }

        /// <summary>Replaces the contents from a JSON object. Unreadable
        /// fragments are skipped rather than failing the whole list; the hash
        /// is the one carried over (null recomputes it).</summary>
        public void ReplaceWith(JToken json, string hash = null)
        {
            // Clearing first means the result holds only what the new JSON supplies. A non-object
            // token leaves all three collections empty.
            _prices.Clear();
            _banned.Clear();
            _added.Clear();
            JObject root = json as JObject;
            if (root != null)
            {
                JObject prices = root[KeyPrices] as JObject;
                if (prices != null)
                {
                    foreach (JProperty property in prices.Properties())
                    {
                        if (!string.IsNullOrWhiteSpace(property.Name))
                        {
                            // Only numeric tokens count. A string such as "12" becomes NaN and
                            // IsValidPrice then drops it, as it does -5 or 2000000.
                            float value = property.Value.Type == JTokenType.Float || property.Value.Type == JTokenType.Integer
                                ? property.Value.Value<float>()
                                : float.NaN;
                            if (IsValidPrice(value))
                            {
                                _prices[property.Name] = value;
                            }
                        }
                    }
                }
                ReadSet(root[KeyBanned], _banned);
                ReadSet(root[KeyAdded], _added);
            }
            // Revision is bumped even when the new contents equal the old ones.
            Revision++;
            // A supplied hash is stored as given, without checking it against the contents. Null
            // or empty falls back to ComputeHash.
            Hash = string.IsNullOrEmpty(hash) ? ComputeHash() : hash;
        }

        /// <summary>True for a finite price within 0..MaxPrice.</summary>
        public static bool IsValidPrice(float price)
        {
            // Example: 0 and 1000000 pass, while -0.01, 1000001, NaN and infinity fail.
            return !float.IsNaN(price) && !float.IsInfinity(price) && price >= 0f && price <= MaxPrice;
        }

        private static void ReadSet(JToken token, HashSet<string> into)
        {
            JArray array = token as JArray;
            if (array == null)
            {
                return;
            }
            foreach (JToken item in array)
            {
                // Non-string elements and blank strings are skipped, and duplicates collapse
                // because the target is a set.
                string id = item.Type == JTokenType.String ? item.Value<string>() : null;
                if (!string.IsNullOrWhiteSpace(id))
                {
                    into.Add(id);
                }
            }
        }

        private string ComputeHash()
        {
            string json = ToJson().ToString(Formatting.None);
            // 64-bit FNV-1a over the UTF-8 bytes of the compact JSON. Each byte is XORed in and
            // the hash is then multiplied by the FNV prime, with the product wrapping modulo 2^64.
            ulong hash = 14695981039346656037ul;
            foreach (byte b in Encoding.UTF8.GetBytes(json))
            {
                hash ^= b;
                hash *= 1099511628211ul;
            }
            // Formatted as 16 lowercase hex digits, zero-padded.
            return hash.ToString("x16", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>On-disk persistence for the local rules.</summary>
    internal static class ItemRulesStore
    {
        public static readonly ItemRules Local = new ItemRules();

        public static string FilePath
        {
            // The file sits in the BepInEx config folder as com.casprepared.standalone.items.json,
            // with the name taken from Plugin.ModGUID.
            get { return Path.Combine(BepInEx.Paths.ConfigPath, Plugin.ModGUID + ".items.json"); }
        }

        public static void Load()
        {
            try
            {
                // A missing file is not an error, and Local keeps whatever it already held.
                if (!File.Exists(FilePath))
                {
                    return;
                }
                // JToken.Parse throws before ReplaceWith runs, so malformed text leaves Local
                // unchanged rather than half-filled.
                Local.ReplaceWith(JToken.Parse(File.ReadAllText(FilePath)));
                Plugin.Logger.LogInfo("Item rules loaded: " + Local.Prices.Count + " custom prices, " + Local.BannedCount + " hidden, " + Local.AddedCount + " added.");
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Could not read " + FilePath + ": " + e.Message + ". Item rules are empty; the broken file is kept as .bad.");
                try
                {
                    // Overwrites any earlier .bad copy. A failure to copy is swallowed so that
                    // only the load error is reported.
                    File.Copy(FilePath, FilePath + ".bad", true);
                }
                catch
                {
                }
            }
        }

        /// <summary>Writes the current local rules; throws when the file
        /// cannot be written.</summary>
        public static void Save()
        {
            try
            {
                File.WriteAllText(FilePath, Local.ToJson().ToString(Formatting.Indented));
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError("Could not write " + FilePath + ": " + e.Message);
                // The detail goes to the log, and callers get a short message they can show the
                // player.
                throw new Exception("Could not save the item rules file. See the BepInEx log.");
            }
        }
    }
}
