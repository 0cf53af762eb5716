using System.Collections.Generic;
using System.Linq;

namespace Ratatoskr
{
    internal sealed class Contents
    {
        public int Slots;
        /// <summary>Item id to (label in the active language, English name, summed stack).</summary>
        public readonly Dictionary<string, (string Name, string English, int Count)> Items = new Dictionary<string, (string, string, int)>();
    }

    /// <summary>
    /// Parsed container inventories, kept until the ZDO's data revision changes.
    /// </summary>
    internal static class InventoryCache
    {
        private static readonly Dictionary<ZDOID, (uint Revision, Contents Contents)> Cache = new Dictionary<ZDOID, (uint, Contents)>();

        public static Contents Get(ZDO zdo, Container container)
        {
            if (Cache.TryGetValue(zdo.m_uid, out var cached) && cached.Revision == zdo.DataRevision) return cached.Contents;
            var inv = World.LoadInventory(zdo, container);
            var contents = new Contents { Slots = inv.NrOfItems() };
            foreach (var item in inv.GetAllItems())
            {
                // Crafted items name their maker; the caller saves what was learned.
                PlayerNames.Learn(item.m_crafterID, item.m_crafterName);
                var id = World.ItemId(item);
                contents.Items.TryGetValue(id, out var sum);
                contents.Items[id] = (World.ItemLabel(item), World.ItemEnglish(item), sum.Count + item.m_stack);
            }
            Cache[zdo.m_uid] = (zdo.DataRevision, contents);
            return contents;
        }

        public static void Prune(List<ZDOID> storageIds, List<ZDOID> tombIds)
        {
            var live = new HashSet<ZDOID>(storageIds.Concat(tombIds));
            foreach (var id in Cache.Keys.Where(id => !live.Contains(id)).ToList()) Cache.Remove(id);
        }
    }
}
