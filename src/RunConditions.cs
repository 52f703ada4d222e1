/*
 * Declares the False Son and Void Fiend achievements and counts Seed of Life revives for one of
 * them. Two Harmony hooks raise Plugin.OnSeedRevive on the server: one when an ally is revived
 * through the equipment's revive lock, one for a self revive. BiomassServer grants its achievement
 * only when the revived master belongs to its user and that user plays False Son.
 */
using System;
using HarmonyLib;
using RoR2;
using RoR2.Achievements;
using UnityEngine;
using UnityEngine.Networking;

namespace ChallengingUnlocks
{
    [RegisterAchievement("EvrotorMechaFiendDecompile", "Skins.Evrotor.EvrotorMechaFiendDecompile", "CompleteVoidEnding", 5u, null)]
    public class MechaFiendAchievement : BasePerSurvivorDecompileAchievement
    {
        protected override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("VoidSurvivorBody");
        }
    }

    /// <summary>
    /// The last attribute argument names the server-side tracker class, which
    /// ServerTrackedAchievement enables on install.
    /// </summary>
    [RegisterAchievement("EvrotorZenithFalseSon", "Skins.Evrotor.EvrotorZenithFalseSon", "UnlockFalseSon", 5u, typeof(JudgementServer))]
    public class ZenithAchievement : ServerTrackedAchievement { }

    public abstract class ServerTrackedAchievement : BaseAchievement
    {
        /// <summary>
        /// Server tracking is switched on after base setup and switched off before base teardown.
        /// </summary>
        public override void OnInstall() { base.OnInstall(); SetServerTracked(true); }
        public override void OnUninstall() { SetServerTracked(false); base.OnUninstall(); }
    }

    [RegisterAchievement("EvrotorBiomassFalseSon", "Skins.Evrotor.EvrotorBiomassFalseSon", "UnlockFalseSon", 5u, typeof(BiomassServer))]
    public class BiomassAchievement : ServerTrackedAchievement { }

    public class BiomassServer : BaseServerAchievement
    {
        /// <summary>
        /// Unsubscribing on uninstall stops a removed tracker from still granting.
        /// </summary>
        public override void OnInstall() { base.OnInstall(); Plugin.OnSeedRevive += Handle; }
        public override void OnUninstall() { Plugin.OnSeedRevive -= Handle; base.OnUninstall(); }
        private void Handle(CharacterMaster master)
        {
            // Revives of other players' masters are ignored.
            if (master == null || base.networkUser == null || base.networkUser.master != master) return;
            if (Players.PlaysAs(base.networkUser, "FalseSonBody")) Grant();
        }
    }

    internal static class Players
    {
        internal static bool PlaysAs(NetworkUser user, string bodyName)
        {
            if (user == null) return false;
            BodyIndex idx = BodyCatalog.FindBodyIndex(bodyName);
            if (idx == BodyIndex.None) return false;
            CharacterBody b = user.GetCurrentBody();
            // A live body decides the result. With no body, for example while dead, the chosen
            // survivor is used instead.
            if (b != null) return b.bodyIndex == idx;
            return user.bodyIndexPreference == idx;
        }
    }

    internal static class SeedPatches
    {
        internal static void LockPrefix(MonoBehaviour __instance, out bool __state)
        {
            __state = false;
            try
            {
                Traverse tr = Traverse.Create(__instance);
                float age = tr.Field("age").GetValue<float>();
                float delayDuration = tr.Field("delayDuration").GetValue<float>();
                // Marks the step in which age crosses delayDuration. For example, age 0.99 + 0.02
                // > 1.0 gives true. If either field cannot be read, the flag stays false and the
                // revive is not counted.
                __state = age + Time.fixedDeltaTime > delayDuration;
            }
            catch { }
        }

        internal static void LockPostfix(MonoBehaviour __instance, bool __state)
        {
            // Counting happens only on the server, and only for the step the prefix marked.
            if (!__state || !NetworkServer.active) return;
            try
            {
                CharacterMaster c = __instance.GetComponent<CharacterMaster>();
                // hasBody makes the count depend on a body existing after the step.
                if (c != null && c.hasBody) Plugin.RaiseSeedRevive(c);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    [HarmonyPatch]
    internal static class SeedSelfPatchHost
    {
        [HarmonyPatch(typeof(CharacterMaster), "RespawnExtraLifeHealAndRevive")]
        [HarmonyPostfix]
        private static void Postfix(CharacterMaster __instance)
        {
            // Runs after every self revive, but only on the server.
            try { if (NetworkServer.active) Plugin.RaiseSeedRevive(__instance); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

}
