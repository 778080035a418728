/*
 * Harmony prefixes check the controller singleton's blocking flag on every call. While it is set
 * they skip the game's primary and secondary action handlers and the camera-look getter, and the
 * getter reports a zero vector instead. A postfix on the end-game RPC asks the controller to close
 * and release everything. Any exception it throws is swallowed there, so it never propagates into
 * the end-game call.
 */
using HarmonyLib;
using UnityEngine;

namespace StonewardsWardlink
{
    /// <summary>
    /// Patches gated on <see cref="WardlinkController.IsBlockingToolsAndLook"/> that skip primary/secondary actions and camera look while it is set.
    /// The controller releases everything when the game ends.
    /// </summary>
    [HarmonyPatch]
    internal static class WardlinkHarmonyPatches
    {
        [HarmonyPatch(typeof(PlayerInteraction), nameof(PlayerInteraction.OnPrimaryAction))]
        [HarmonyPrefix]
        private static bool PrefixPrimaryAction()
        {
            // Returning false makes Harmony skip the original handler. With no controller instance
            // the action runs normally.
            if (WardlinkController.Instance != null && WardlinkController.Instance.IsBlockingToolsAndLook)
                return false;
            return true;
        }

        [HarmonyPatch(typeof(PlayerInteraction), nameof(PlayerInteraction.OnSecondaryAction))]
        [HarmonyPrefix]
        private static bool PrefixSecondaryAction()
        {
            if (WardlinkController.Instance != null && WardlinkController.Instance.IsBlockingToolsAndLook)
                return false;
            return true;
        }

        [HarmonyPatch(typeof(InputManager), "get_CameraLook")]
        [HarmonyPrefix]
        private static bool PrefixGetCameraLook(ref Vector2 __result)
        {
            if (WardlinkController.Instance != null && WardlinkController.Instance.IsBlockingToolsAndLook)
            {
                __result = Vector2.zero;
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(NetworkHelper), nameof(NetworkHelper.RPCEndGame))]
        [HarmonyPostfix]
        private static void PostfixRpcEndGame()
        {
            try
            {
                WardlinkController.Instance?.ForceCloseAndReleaseAll();
            }
            catch { /* ignore */ }
        }
    }
}
