// Stand-in for CUCoreLib, the game's modding library (no registry serves it): the save, console and
// item registries, multiplayer detection and item spawning that CasPrepared calls, plus the save's
// capture and restore that the host calls.
using System.Collections.Generic;
using CUCoreLib.Data;
using CUCoreLib.Saving;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CUCoreLib.Saving
{
    public interface ICustomSaveProvider
    {
        int GetVersion();
        JToken Capture();
        void Restore(JToken payload, int version, SaveRestoreContext context);
    }

    /// <summary>What a restore belongs to; CasPrepared reads nothing from it.</summary>
    public class SaveRestoreContext
    {
    }
}

namespace CUCoreLib.Registries
{
    public static class SaveRegistry
    {
        private static readonly Dictionary<string, ICustomSaveProvider> Providers = new Dictionary<string, ICustomSaveProvider>();

        public static void RegisterGlobalProvider(string id, ICustomSaveProvider provider)
        {
            Providers[id] = provider;
        }

        /// <summary>Each provider's payload with its version; a provider with nothing to save is left out.</summary>
        public static JObject CaptureAll()
        {
            JObject save = new JObject();
            foreach (KeyValuePair<string, ICustomSaveProvider> provider in Providers)
            {
                JToken data = provider.Value.Capture();
                if (data != null)
                {
                    save[provider.Key] = new JObject { ["version"] = provider.Value.GetVersion(), ["data"] = data };
                }
            }
            return save;
        }

        public static void RestoreAll(JObject save)
        {
            foreach (KeyValuePair<string, ICustomSaveProvider> provider in Providers)
            {
                JObject entry = save[provider.Key] as JObject;
                if (entry != null)
                {
                    provider.Value.Restore(entry["data"], (int)entry["version"], new SaveRestoreContext());
                }
            }
        }
    }

    public static class ConsoleCommandRegistry
    {
        public static void Register(string name, string description, Command.Action action)
        {
            ConsoleScript.Commands[name] = new Command { name = name, description = description, action = action };
        }
    }

    public static class ItemRegistry
    {
        public static void Register(string id, CustomItemInfo info)
        {
            Item.GlobalItems[id] = info;
        }
    }
}

namespace CUCoreLib.Networking
{
    public static class MultiplayerBridge
    {
        /// <summary>Set by the host.</summary>
        public static bool IsRunning { get; set; }
    }
}

namespace CUCoreLib.Data
{
    public class CustomItemInfo : ItemInfo
    {
        public ContainerProperties Container;
    }

    /// <summary>Marks an item as a container: the items parented under it are its contents.</summary>
    public class ContainerProperties
    {
    }
}

namespace CUCoreLib.Helpers
{
    public static class CustomInstantiate
    {
        /// <summary>An instance of a registered item; null for an id the item table lacks.</summary>
        public static GameObject InstantiateReturn(string id, Vector3 position, Quaternion rotation)
        {
            ItemInfo info;
            if (!Item.GlobalItems.TryGetValue(id, out info))
            {
                return null;
            }
            GameObject made = new GameObject(info.fullName);
            made.AddComponent<Item>().id = id;
            made.transform.position = position;
            return made;
        }
    }
}
