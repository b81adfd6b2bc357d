// Stand-in for BepInEx: the plug-in base class and the attributes the loader reads.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Marks the plug-in class; the loader reads its GUID, name and version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>
    /// Names a plug-in that must not be loaded together with this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInIncompatibility : Attribute
    {
        public BepInIncompatibility(string Incompatibility)
        {
            IncompatibilityGUID = Incompatibility;
        }

        public string IncompatibilityGUID { get; }
    }

    /// <summary>
    /// Base of every plug-in: a behaviour with a logger named after the plug-in and a config file
    /// named after its GUID. Both are made on first use, so they exist by the time Awake asks.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ManualLogSource _logger;
        private ConfigFile _config;

        public ManualLogSource Logger
        {
            get { return _logger ??= new ManualLogSource(PluginAttribute.Name); }
        }

        public ConfigFile Config
        {
            get
            {
                return _config ??= new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(),
                    "BepInEx", "config", PluginAttribute.GUID + ".cfg"));
            }
        }

        private BepInPlugin PluginAttribute
        {
            get
            {
                return GetType().GetCustomAttribute<BepInPlugin>()
                       ?? throw new InvalidOperationException(GetType().Name + " has no [BepInPlugin] attribute.");
            }
        }
    }
}
