using System;
using System.Collections.Generic;
using CUCoreLib.Data;
using CUCoreLib.Helpers;
using CUCoreLib.Registries;
using UnityEngine;

namespace CasPrepared
{
    /// <summary>The container that delivers a bought loadout. Its children are its contents.</summary>
    internal static class SupplyCrate
    {
        private const string Id = "casprepared_supplycrate";

        public static void Register()
        {
            // "nospawn" keeps the crate out of the game's loot and out of the catalogue.
            ItemRegistry.Register(Id, new CustomItemInfo
            {
                fullName = "Supply Crate",
                description = "Holds the loadout bought at the start of the run.",
                category = "nospawn",
                Container = new ContainerProperties()
            });
        }

        public static void Spawn(Vector3 position, List<LoadoutOrder.Line> cart)
        {
            GameObject crate = Make(Id, position);
            try
            {
                foreach (LoadoutOrder.Line line in cart)
                {
                    for (int i = 0; i < line.Count; i++)
                    {
                        Make(line.Entry.Id, position).transform.SetParent(crate.transform);
                    }
                }
            }
            catch
            {
                // A half-filled crate is taken away, so buying again does not give the items twice.
                UnityEngine.Object.Destroy(crate);
                throw;
            }
        }

        private static GameObject Make(string id, Vector3 position)
        {
            GameObject made = CustomInstantiate.InstantiateReturn(id, position, Quaternion.identity);
            if (made == null)
            {
                throw new InvalidOperationException("Could not make item " + id + ".");
            }
            return made;
        }
    }
}
