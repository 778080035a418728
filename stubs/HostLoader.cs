// Stand-ins for the networking library and the mod loader (host: neither is rebuilt). Mirror gives
// NetworkBehaviour its netId; BepInEx gives the plugin base and attribute, and Chainloader loads a
// plugin the way the loader does: on a GameObject of its own, kept across scenes.
using System;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public uint netId { get; set; }
    }
}

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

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
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static BaseUnityPlugin Load(Type pluginType)
        {
            var info = pluginType.GetCustomAttribute<BepInPlugin>() ??
                       throw new ArgumentException($"{pluginType} has no BepInPlugin attribute");
            var manager = new GameObject("BepInEx_Manager_" + info.GUID);
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(pluginType);
        }
    }
}
