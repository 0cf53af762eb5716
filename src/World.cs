/*
 * World resolves each ZDO's prefab hash to a cached PrefabInfo (name, container and
 * sign/portal/tombstone flags). It also offers helpers for inventories, item labels, biome names,
 * tag-stripped text and nearest-sign lookup. WorldIndex walks every ZDO once through World.Info to
 * sort ids into tomb, storage and portal lists and to collect cleaned sign texts, then passes the
 * id lists to InventoryCache.Prune. Its public accessors call EnsureFresh first, so the index is
 * rebuilt once 30 seconds of game time have passed. They turn stored ids back into ZDOs, skipping
 * ones that no longer exist.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Ratatoskr
{
    /// <summary>
    /// ZDO traversal helpers. Prefab kind is memoized per hash.
    /// </summary>
    internal static class World
    {
        internal sealed class PrefabInfo { public string Name; public Container Container; public bool IsSign, IsPortal, IsTombstone; }
        /// <summary>
        /// Entries are never evicted. A hash looked up while ZNetScene is missing is cached with
        /// the hash as its name and no components, and it stays that way.
        /// </summary>
        private static readonly Dictionary<int, PrefabInfo> Prefabs = new Dictionary<int, PrefabInfo>();

        public static IEnumerable<ZDO> All() => ZDOMan.instance.m_objectsByID.Values;

        public static PrefabInfo Info(ZDO zdo)
        {
            int hash = zdo.GetPrefab();
            if (Prefabs.TryGetValue(hash, out var info)) return info;
            info = new PrefabInfo();
            var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(hash) : null;
            if (prefab)
            {
                info.Name = prefab.name;
                info.Container = prefab.GetComponentInChildren<Container>();
                // Component references convert to bool through Unity's implicit operator, which is
                // true when the component exists.
                info.IsSign = prefab.GetComponent<Sign>();
                info.IsPortal = prefab.GetComponent<TeleportWorld>();
                info.IsTombstone = prefab.GetComponent<TombStone>();
            }
            else info.Name = hash.ToString();
            Prefabs[hash] = info;
            return info;
        }

        // Player storage: has a creator (any container when all is set).
        public static bool IsStorage(ZDO zdo, PrefabInfo info, bool all)
        {
            if (info.Container == null || info.IsTombstone) return false; // tombs handled elsewhere
            // With all set, containers without a creator (for example ones spawned by the world)
            // are included too.
            return all || zdo.GetLong(ZDOVars.s_creator) != 0;
        }

        public static Inventory LoadInventory(ZDO zdo, Container c)
        {
            // The inventory is sized from the prefab's container grid. When the ZDO has no item
            // bytes, it is returned empty.
            var inv = new Inventory(c.m_name, null, c.m_width, c.m_height);
            var data = zdo.GetByteArray(ZDOVars.s_items);
            if (data != null) inv.Load(new ZPackage(data));
            return inv;
        }

        public static Inventory LoadTombInventory(ZDO zdo)
        {
            // Tombstones get a fixed 8×8 grid instead of a size read from a prefab.
            var inv = new Inventory("tomb", null, 8, 8);
            var data = zdo.GetByteArray(ZDOVars.s_items);
            if (data != null) inv.Load(new ZPackage(data));
            return inv;
        }

        /// <summary>
        /// Prefers the drop prefab's name and falls back to the shared localization token.
        /// </summary>
        public static string ItemId(ItemDrop.ItemData item) => item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name;

        // English via the game's own Localization; m_name is a localization
        // token ($item_wood).
        public static string ItemEnglish(ItemDrop.ItemData item)
        {
            string raw = item.m_shared.m_name;
            return Localization.instance == null ? raw : Localization.instance.Localize(raw);
        }

        // Language-aware label: the game's own string for the active language,
        // English fallback.
        public static string ItemLabel(ItemDrop.ItemData item)
            => Translations.Get(item.m_shared.m_name) ?? ItemEnglish(item);

        public static string Biome(Vector3 pos)
            => WorldGenerator.instance == null ? null : WorldGenerator.instance.GetBiome(pos).ToString();

        /// <summary>
        /// Strips anything between angle brackets, so "&lt;b&gt;Oak chest&lt;/b&gt; " becomes "Oak
        /// chest".
        /// </summary>
        private static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        public static string Clean(string s) => string.IsNullOrEmpty(s) ? s : Tags.Replace(s, "").Trim();

        internal struct SignText { public Vector3 Pos; public string Text; }

        // Nearest sign within range (default 3m).
        public static string LabelFor(Vector3 pos, List<SignText> signs, float range = 3f)
        {
            string best = null;
            // Starting at range squared means only signs strictly inside the range can win. With
            // range 3 the limit is 9, so a sign 2m away (4) beats one 2.5m away (6.25), and one
            // exactly 3m away is ignored.
            float bestSq = range * range;
            foreach (var s in signs)
            {
                float sq = (s.Pos - pos).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = s.Text; }
            }
            return best;
        }
    }

    /// <summary>
    /// World index, rebuilt at most every 30s. One traversal of the full ZDO
    /// dictionary serves the storage, tomb, portal and sign scanners.
    /// </summary>
    internal static class WorldIndex
    {
        public const float MaxAge = 30f;
        public static double LastScanMs { get; private set; }

        private static readonly List<ZDOID> StorageIds = new List<ZDOID>();
        private static readonly List<ZDOID> TombIds = new List<ZDOID>();
        private static readonly List<ZDOID> PortalIds = new List<ZDOID>();
        private static List<World.SignText> _signs = new List<World.SignText>();
        /// <summary>
        /// Negative infinity makes the first EnsureFresh call always rebuild.
        /// </summary>
        private static float _builtAt = float.NegativeInfinity;

        public static void EnsureFresh()
        {
            if (Time.time - _builtAt >= MaxAge) Rebuild();
        }

        public static void Rebuild()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            StorageIds.Clear(); TombIds.Clear(); PortalIds.Clear();
            var signs = new List<World.SignText>();
            foreach (var z in World.All())
            {
                var info = World.Info(z);
                // Tombstone is tested first, so a tombstone that also has a Container is listed
                // only as a tomb. A container that is also a portal or sign counts only as
                // storage.
                if (info.IsTombstone) TombIds.Add(z.m_uid);
                else if (info.Container != null) StorageIds.Add(z.m_uid);
                else if (info.IsPortal) PortalIds.Add(z.m_uid);
                else if (info.IsSign)
                {
                    var text = World.Clean(z.GetString(ZDOVars.s_text, ""));
                    if (!string.IsNullOrEmpty(text)) signs.Add(new World.SignText { Pos = z.GetPosition(), Text = text });
                }
            }
            // The field gets a new list rather than being cleared, so a list already returned by
            // Signs() keeps its old contents.
            _signs = signs;
            _builtAt = Time.time;
            LastScanMs = sw.Elapsed.TotalMilliseconds;
            InventoryCache.Prune(StorageIds, TombIds);
        }

        public static IEnumerable<ZDO> Containers() { EnsureFresh(); return Live(StorageIds); }
        public static IEnumerable<ZDO> Tombs() { EnsureFresh(); return Live(TombIds); }
        public static IEnumerable<ZDO> Portals() { EnsureFresh(); return Live(PortalIds); }
        public static List<World.SignText> Signs() { EnsureFresh(); return _signs; }

        private static IEnumerable<ZDO> Live(List<ZDOID> ids)
        {
            var man = ZDOMan.instance;
            // Enumeration is lazy, and ids whose ZDO has been removed since the last rebuild are
            // skipped.
            foreach (var id in ids) { var z = man.GetZDO(id); if (z != null) yield return z; }
        }
    }
}
