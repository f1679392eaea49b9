// Stand-in for BepInEx's plug-in base, metadata, loader and log (plug-in loader, small replacement).
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
    }

    public class PluginInfo { }

    public static class Paths
    {
        public static string ConfigPath = "config";
    }

    /// <summary>Sets up Info, Logger and Config (at Paths.ConfigPath/guid.cfg) from the type's BepInPlugin before Awake.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var m = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo();
            Logger = new ManualLogSource(m.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, m.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        /// <summary>Loads the plug-in as BepInEx does: its config in configDir, a GameObject, AddComponent (Awake runs).</summary>
        public static T LoadPlugin<T>(string configDir) where T : BaseUnityPlugin
        {
            Paths.ConfigPath = configDir;
            var m = (BepInPlugin)Attribute.GetCustomAttribute(typeof(T), typeof(BepInPlugin));
            T plugin = new GameObject(m.Name).AddComponent<T>();
            PluginInfos[m.GUID] = plugin.Info;
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error, Warning, Info, Debug }

    /// <summary>Writes `[Level: Source] message` lines to standard output.</summary>
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void Log(LogLevel level, object data) => System.Console.Out.WriteLine($"[{level}: {SourceName}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
