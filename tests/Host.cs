using System;
using System.IO;
using System.Text.Json;
using BepInEx;
using BepInEx.Bootstrap;
using Ratatoskr;
using ValheimRcon.Commands;
using Xunit;

// The plug-in keeps static state (index, caches, snapshots, names).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ratatoskr.Tests
{
    /// <summary>The host's part: a fresh world, the plug-in started on it as BepInEx does, command lines sent to it.</summary>
    internal static class Host
    {
        public static void Start(string language = null, string config = null)
        {
            GameData.Load();
            Paths.ConfigPath = config ?? Path.Combine(Path.GetTempPath(), "rt-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(Paths.ConfigPath);
            if (language != null) File.WriteAllText(Path.Combine(Paths.ConfigPath, "ratatoskr.cfg"), "[General]\nLanguage = " + language + "\n");
            Chainloader.Start(typeof(Plugin).Assembly);
        }

        public static ZDO Put(string prefab, float x, float z, long creator = 0)
        {
            var zdo = GameData.Spawn(prefab, x, 0, z);
            if (creator != 0) zdo.Set(ZDOVars.s_creator, creator);
            return zdo;
        }

        public static string Raw(string line)
        {
            WorldIndex.Rebuild(); // the test's world has just been built
            return RconCommandsUtil.Execute(line);
        }

        public static JsonElement Send(string line) => JsonDocument.Parse(Raw(line)).RootElement;
    }
}
