/*
 * The mod loader's entry point: applies the Harmony patches and creates the controller on a
 * GameObject of its own, kept across scenes.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace StonewardsWardlink
{
    [BepInPlugin(PluginGuid, "Stonewards Wardlink", "1.0.0")]
    public sealed class WardlinkPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "stonewards.wardlink";

        private void Awake()
        {
            new Harmony(PluginGuid).PatchAll(typeof(WardlinkHarmonyPatches).Assembly);
            var host = new GameObject("Wardlink_Controller");
            DontDestroyOnLoad(host);
            host.AddComponent<WardlinkController>();
        }
    }
}
