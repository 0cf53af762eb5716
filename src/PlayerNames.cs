/*
 * Holds player names by id in memory and writes them as one id-tab-name line each when Save finds
 * a pending change; Load discards the map and refills it from that file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;

namespace Ratatoskr
{
    /// <summary>
    /// Player id to name, learned from tombstones and crafted items and kept in a file in BepInEx's
    /// config folder, so a restart still knows them.
    /// </summary>
    internal static class PlayerNames
    {
        private static readonly Dictionary<long, string> Names = new Dictionary<long, string>();
        private static bool _changed;

        private static string FilePath => Path.Combine(Paths.ConfigPath, "Ratatoskr.names.txt");

        public static string Get(long id) => Names.TryGetValue(id, out var name) ? name : null;

        public static void Learn(long id, string name)
        {
            // Id 0, blank names and a name already stored are skipped, so only a real change marks
            // the map for Save.
            if (id == 0 || string.IsNullOrWhiteSpace(name) || Get(id) == name) return;
            Names[id] = name;
            _changed = true;
        }

        public static void Save()
        {
            if (!_changed) return;
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllLines(FilePath, Names.Select(kv => kv.Key + "\t" + kv.Value));
            _changed = false;
        }

        public static void Load()
        {
            Names.Clear();
            _changed = false;
            if (!File.Exists(FilePath)) return;
            // Splitting at the first tab only keeps tabs inside names; lines without a tab or a
            // numeric id are skipped, and a repeated id keeps its last name.
            foreach (var parts in File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)))
                if (parts.Length == 2 && long.TryParse(parts[0], out long id)) Names[id] = parts[1];
        }
    }
}
