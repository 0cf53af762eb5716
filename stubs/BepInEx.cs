// Stand-in for BepInEx: the plugin attributes, the config file and the chainloader's start of an assembly's plugins.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID;

        public BepInPlugin(string guid, string name, string version) { GUID = guid; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Each plugin has its own <GUID>.cfg in the config folder.
        protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public sealed class ConfigFile
    {
        private readonly string _path;

        public ConfigFile(string path) { _path = path; }

        // Reads "key = value" under [section]; a missing setting is written with its default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (var line in File.Exists(_path) ? File.ReadAllLines(_path) : new string[0])
            {
                var t = line.Trim();
                int eq = t.IndexOf('=');
                if (t.StartsWith("[")) current = t.Trim('[', ']');
                else if (current == section && eq > 0 && t.Substring(0, eq).Trim() == key)
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(t.Substring(eq + 1).Trim(), typeof(T), CultureInfo.InvariantCulture) };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.AppendAllText(_path, $"[{section}]\n## {description}\n{key} = {defaultValue}\n\n");
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Creates each [BepInPlugin] class of the assembly and calls its Awake, as BepInEx does.
        public static void Start(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(Activator.CreateInstance(type), null);
        }
    }
}
