/*
 * Runs before WakeController.OnEventSuccess on the server only, raising the plugin's wake-perfect
 * event when the event succeeds with no sacrifices killed.
 */
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

using HarmonyLib;

namespace ChallengingUnlocks
{
    [HarmonyPatch(typeof(WakeController), "OnEventSuccess")]
    static class WakePatch
    {
        static void Prefix(WakeController __instance)
        {
            try
            {
                if (!NetworkServer.active) return;

                // The field is private and read by reflection; if it is missing, the exception is
                // logged and the original method still runs.
                var sacrificesKilled = Traverse.Create(__instance).Field("sacrificesKilled").GetValue<int>();
                if (sacrificesKilled == 0)
                {
                    Plugin.RaiseWakePerfect();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(e);
            }
        }
    }
}
