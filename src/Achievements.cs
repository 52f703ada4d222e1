/*
 * Turns server-side gameplay events into skin-unlock achievement grants for players on the
 * matching survivor. The static Noir class subscribes to game events in Init and keeps per-run
 * counters keyed by CharacterMaster. Harmony postfixes feed scanner, ping, scrap, cook and
 * corrupt-mode events into it, and it raises OnGrant with an achievement identifier and optionally
 * a master. Each NoirServer tracker filters those grants by identifier, master and the body listed
 * in Plugin.NoirBodies. Acrid and False Son track the local profile instead, and the void-run and
 * Judgement trackers grant when a run-ending event fires.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using BepInEx;
using RoR2;
using RoR2.UI;
using RoR2.Stats;
using UnityEngine;
using UnityEngine.Networking;

namespace ChallengingUnlocks
{
    // ---- Noir (Evrotor) aggregator ----
    // Shared server-side tracking for the Noir achievements; several of them accumulate small per-player counters.
    internal static class Noir
    {
        /// <summary>
        /// Carries the achievement identifier and the earning master. A null master means every
        /// tracker with that identifier may grant, because NoirServer.Handle skips its owner check
        /// in that case.
        /// </summary>
        internal static event Action<string, CharacterMaster> OnGrant;
        internal static void Grant(string id, CharacterMaster m) { OnGrant?.Invoke(id, m); }

        /// <summary>
        /// The outer key is the achievement identifier and the inner key the player's master. Each
        /// value is how many qualifying events that master has produced this run.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<CharacterMaster, int>> counts = new Dictionary<string, Dictionary<CharacterMaster, int>>();
        /// <summary>
        /// For each attacker, the Time.time stamps of recent non-player kills, trimmed to the last
        /// five seconds for the Merc check.
        /// </summary>
        private static readonly Dictionary<CharacterMaster, Queue<float>> recentKills = new Dictionary<CharacterMaster, Queue<float>>();
        /// <summary>
        /// Shared by the whole run rather than kept per player, so two players who each visit a
        /// different realm together reach two.
        /// </summary>
        private static readonly HashSet<string> realmsVisited = new HashSet<string>();
        /// <summary>
        /// Scene names that count as hidden realms. Artifact world variants are folded into one
        /// name before this lookup.
        /// </summary>
        private static readonly HashSet<string> hiddenRealms = new HashSet<string> { "bazaar", "goldshores", "mysteryspace", "limbo", "arena" };
        /// <summary>
        /// Set when a teleporter starts charging and cleared when it finishes charging. While it is
        /// set, a player-team death sets allyDiedDuringTeleporter.
        /// </summary>
        private static bool teleporterCharging;
        private static bool allyDiedDuringTeleporter;

        /// <summary>
        /// Increments the counter for this identifier and master, and grants once the count reaches
        /// needed. The grant fires on that call and on every later one: with needed 3, the third,
        /// fourth and later calls each raise OnGrant. Ignored off the server or when there is no
        /// master.
        /// </summary>
        internal static void Count(string id, CharacterMaster m, int needed)
        {
            if (m == null || !NetworkServer.active) return;
            if (!counts.TryGetValue(id, out var d)) counts[id] = d = new Dictionary<CharacterMaster, int>();
            d.TryGetValue(m, out int c);
            d[m] = ++c;
            if (c >= needed) Grant(id, m);
        }
        /// <summary>
        /// Resolves an interactor to its player's master through the CharacterBody on the same
        /// object. Returns null when the interactor has no body.
        /// </summary>
        internal static CharacterMaster MasterOf(Interactor i)
        {
            if (i == null) return null;
            CharacterBody body = i.GetComponent<CharacterBody>();
            return body != null ? body.master : null;
        }

        internal static void Init()
        {
            // The counter dictionaries, kill queues and visited-realm set are emptied here, so
            // that progress starts from zero in each run.
            Run.onRunStartGlobal += run => { counts.Clear(); scannerStages.Clear(); pingedEnemies.Clear(); recentKills.Clear(); realmsVisited.Clear(); teleporterCharging = false; };

            // One interaction handler tests the object against several achievements, and more than
            // one test can match the same object.
            GlobalEventManager.OnInteractionsGlobal += (Interactor interactor, IInteractable interactable, GameObject obj) =>
            {
                if (!NetworkServer.active || obj == null) return;
                var m = MasterOf(interactor);
                if (m == null) return;
                // A null name becomes empty, so the string tests below don't throw.
                string n = obj.name ?? "";
                if (n.Contains("Stealthed")) Count("EvrotorNoirBandit", m, 3);                           // opened Stealthed Chest
                if (obj.GetComponent<PortalStatueBehavior>() != null) Count("EvrotorNoirHuntress", m, 3);   // Hidden Realm statue
                if (obj.GetComponent<SummonMasterBehavior>() != null) Count("EvrotorNoirDronetech", m, 5);   // bought a drone
                // Void lockboxes share the Lockbox prefix and are excluded.
                if (n.StartsWith("Lockbox") && !n.Contains("Void")) Count("EvrotorNoirToolbot", m, 3);  // opened a lockbox
                // Using a seer station in the bazaar grants at once, with no counter.
                if (obj.GetComponent<SeerStationController>() != null && CurrentScene() == "bazaar") Grant("EvrotorNoirSeeker", m);
            };

            // Commando: open the timed chest
            EntityStates.TimedChest.Opening.onOpened += () =>
            {
                // The opening event names no opener, so a null master is passed and every Commando
                // tracker whose user plays the body is eligible.
                if (NetworkServer.active) Grant("EvrotorNoirCommando", null);
            };

            // Mage: visit two hidden realms in one run
            Stage.onServerStageBegin += stage =>
            {
                if (stage == null || stage.sceneDef == null) return;
                string n = stage.sceneDef.cachedName ?? "";
                // Numbered artifact world scenes collapse into one entry, so visiting two of them
                // counts as a single realm.
                if (n.StartsWith("artifactworld")) n = "artifactworld";
                if (!hiddenRealms.Contains(n) && n != "artifactworld") return;
                realmsVisited.Add(n);
                // Granted with a null master, so every player on the required body is eligible,
                // not only the ones who entered.
                if (realmsVisited.Count >= 2) Grant("EvrotorNoirMage", null);
            };

            // Loader: charge the teleporter without an ally dying during the charge
            TeleporterInteraction.onTeleporterBeginChargingGlobal += tp => { teleporterCharging = true; allyDiedDuringTeleporter = false; };
            // Grants only if charging began through the handler above and no player-team death has
            // been seen since. The flag is cleared whether or not the grant fires.
            TeleporterInteraction.onTeleporterChargedGlobal += tp => { if (NetworkServer.active && teleporterCharging && !allyDiedDuringTeleporter) Grant("EvrotorNoirLoader", null); teleporterCharging = false; };

            // Merc: kill 20 enemies within 5 seconds.
            GlobalEventManager.onDeathProcServer += report =>
            {
                if (!NetworkServer.active || report == null) return;
                // This runs before the attacker check, so an ally killed by something with no
                // master still spoils the Loader charge.
                if (teleporterCharging && report.victimTeamIndex == TeamIndex.Player) allyDiedDuringTeleporter = true;
                var m = report.attackerMaster;
                // Kills of player-team victims count toward neither Merc nor Railgunner.
                if (m == null || report.victimTeamIndex == TeamIndex.Player) return;
                if (!recentKills.TryGetValue(m, out var q)) recentKills[m] = q = new Queue<float>();
                float now = Time.time;
                q.Enqueue(now);
                while (q.Count > 0 && now - q.Peek() > 5f) q.Dequeue();
                if (q.Count >= 20) Grant("EvrotorNoirMerc", m);

                // Railgunner: kill a boss from at least 100m
                if (report.victimIsBoss && report.attackerBody != null && report.victimBody != null)
                    if (Vector3.Distance(report.attackerBody.corePosition, report.victimBody.corePosition) >= 100f)
                        Grant("EvrotorNoirRailgunner", m);
            };

            // Captain: have 5 living minions at once
            CharacterBody.onBodyStartGlobal += body =>
            {
                // Runs for every body start. Only bodies whose master has an owner go on to the
                // count.
                if (!NetworkServer.active || body == null || body.master == null) return;
                var own = body.master.minionOwnership;
                var owner = own != null ? own.ownerMaster : null;
                if (owner == null) return;
                int allies = 0;
                // Counts every master with the same owner whose body is alive, so the newly
                // started minion is counted along with the earlier ones.
                foreach (var mm in CharacterMaster.readOnlyInstancesList)
                {
                    if (mm == null || mm.minionOwnership == null || mm.minionOwnership.ownerMaster != owner) continue;
                    var b = mm.GetBody();
                    if (b != null && b.healthComponent != null && b.healthComponent.alive) allies++;
                }
                // The grant goes to the owner, because the minion's master is not a player.
                if (allies >= 5) Grant("EvrotorNoirCaptain", owner);
            };
        }

        // Engineer: use the scanner on 3 different stages (fired from the scanner patch)
        private static readonly Dictionary<CharacterMaster, HashSet<string>> scannerStages = new Dictionary<CharacterMaster, HashSet<string>>();
        /// <summary>
        /// Records the current scene name for this master. Repeated uses on one stage add nothing,
        /// so the grant fires when the third distinct scene name arrives. A stage with the same
        /// name seen again later counts only once.
        /// </summary>
        internal static void ScannerUsed(CharacterMaster m)
        {
            if (m == null) return;
            if (!scannerStages.TryGetValue(m, out var set)) scannerStages[m] = set = new HashSet<string>();
            set.Add(CurrentScene());
            if (set.Count >= 3) Grant("EvrotorNoirEngi", m);
        }

        // Rex: ping 30 unique enemies (fired from the ping patch)
        private static readonly Dictionary<CharacterMaster, HashSet<int>> pingedEnemies = new Dictionary<CharacterMaster, HashSet<int>>();
        /// <summary>
        /// An enemy is identified by its body GameObject's instance id, so pinging the same enemy
        /// twice counts once.
        /// </summary>
        internal static void EnemyPinged(CharacterMaster m, CharacterBody target)
        {
            if (m == null || target == null) return;
            if (!pingedEnemies.TryGetValue(m, out var set)) pingedEnemies[m] = set = new HashSet<int>();
            set.Add(target.gameObject.GetInstanceID());
            if (set.Count >= 30) Grant("EvrotorNoirRex", m);
        }

        /// <summary>
        /// Falls back to an empty string when no scene has been recorded, which matches none of the
        /// bazaar or realm tests.
        /// </summary>
        private static string CurrentScene() => SceneCatalog.mostRecentSceneDef != null ? SceneCatalog.mostRecentSceneDef.cachedName : "";
    }

    /// <summary>
    /// Each registered Noir achievement gets its own instance of this tracker. Every instance hears
    /// every OnGrant and keeps only its own identifier.
    /// </summary>
    public class NoirServer : RoR2.Achievements.BaseServerAchievement
    {
        public override void OnInstall() { base.OnInstall(); Noir.OnGrant += Handle; }
        public override void OnUninstall() { Noir.OnGrant -= Handle; base.OnUninstall(); }
        private void Handle(string id, CharacterMaster master)
        {
            if (achievementDef == null || id != achievementDef.identifier || networkUser == null) return;
            // A non-null master must be this user's own. A null master leaves only the body check
            // below.
            if (master != null && networkUser.master != master) return;
            // The body name comes from Plugin.NoirBodies by identifier, so an identifier with no
            // entry there is never granted here.
            if (Plugin.NoirBodies.TryGetValue(id, out string body) && Players.PlaysAs(networkUser, body)) Grant();
        }
    }

    /// <summary>
    /// Each registration gives the identifier, the rewarded unlockable, no prerequisite and
    /// NoirServer as the server tracker that decides the grant.
    /// </summary>
    [RegisterAchievement("EvrotorNoirBandit", "Skins.Evrotor.EvrotorNoirBandit", null, 5, typeof(NoirServer))]
    public class NoirBandit : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirCommando", "Skins.Evrotor.EvrotorNoirCommando", null, 5, typeof(NoirServer))]
    public class NoirCommando : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirEngi", "Skins.Evrotor.EvrotorNoirEngi", null, 5, typeof(NoirServer))]
    public class NoirEngi : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirRex", "Skins.Evrotor.EvrotorNoirRex", null, 5, typeof(NoirServer))]
    public class NoirRex : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirHuntress", "Skins.Evrotor.EvrotorNoirHuntress", null, 5, typeof(NoirServer))]
    public class NoirHuntress : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirCaptain", "Skins.Evrotor.EvrotorNoirCaptain", null, 5, typeof(NoirServer))]
    public class NoirCaptain : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirLoader", "Skins.Evrotor.EvrotorNoirLoader", null, 5, typeof(NoirServer))]
    public class NoirLoader : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirMage", "Skins.Evrotor.EvrotorNoirMage", null, 5, typeof(NoirServer))]
    public class NoirMage : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirVoidfiend", "Skins.Evrotor.EvrotorNoirVoidfiend", null, 5, typeof(NoirServer))]
    public class NoirVoidfiend : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirMerc", "Skins.Evrotor.EvrotorNoirMerc", null, 5, typeof(NoirServer))]
    public class NoirMerc : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirDrifter", "Skins.Evrotor.EvrotorNoirDrifter", null, 5, typeof(NoirServer))]
    public class NoirDrifter : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirDronetech", "Skins.Evrotor.EvrotorNoirDronetech", null, 5, typeof(NoirServer))]
    public class NoirDronetech : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirToolbot", "Skins.Evrotor.EvrotorNoirToolbot", null, 5, typeof(NoirServer))]
    public class NoirToolbot : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirSeeker", "Skins.Evrotor.EvrotorNoirSeeker", null, 5, typeof(NoirServer))]
    public class NoirSeeker : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirRailgunner", "Skins.Evrotor.EvrotorNoirRailgunner", null, 5, typeof(NoirServer))]
    public class NoirRailgunner : ServerTrackedAchievement { }
    [RegisterAchievement("EvrotorNoirChef", "Skins.Evrotor.EvrotorNoirChef", null, 5, typeof(NoirServer))]
    public class NoirChef : ServerTrackedAchievement { }

    // Engineer scanner detection: only successful scanner activations count.
    [HarmonyPatch(typeof(EquipmentSlot), "FireScanner")]
    internal static class ScannerPatch
    {
        /// <summary>
        /// Harmony passes the original return value as __result, so failed scanner activations are
        /// skipped. Exceptions are logged rather than passed back to the game.
        /// </summary>
        private static void Postfix(EquipmentSlot __instance, bool __result)
        {
            try { if (__result && NetworkServer.active && __instance.characterBody != null) Noir.ScannerUsed(__instance.characterBody.master); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Rex ping detection: enemy pings run CmdPing on the pinger component.
    [HarmonyPatch(typeof(PingerController), "CmdPing")]
    internal static class PingPatch
    {
        /// <summary>
        /// __0 is CmdPing's first argument, the ping info. Only targets with a body on a non-player
        /// team count, and the master is read from the pinger's own object.
        /// </summary>
        private static void Postfix(PingerController __instance, PingerController.PingInfo __0)
        {
            try
            {
                if (!NetworkServer.active) return;
                var go = __0.targetGameObject;
                if (go == null) return;
                CharacterBody body = go.GetComponent<CharacterBody>();
                if (body == null || body.teamComponent == null || body.teamComponent.teamIndex == TeamIndex.Player) return;
                Noir.EnemyPinged(__instance.GetComponent<CharacterMaster>(), body);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Drifter: scrap items 10 times.
    [HarmonyPatch(typeof(ScrapperController), "BeginScrapping")]
    internal static class ScrapPatch
    {
        private static void Postfix(ScrapperController __instance)
        {
            try
            {
                if (!NetworkServer.active) return;
                // The scrapper keeps its user in a non-public interactor field, read here through
                // Traverse. A null result makes MasterOf return null, so Count does nothing.
                var interactor = Traverse.Create(__instance).Field("interactor").GetValue<Interactor>();
                Noir.Count("EvrotorNoirDrifter", Noir.MasterOf(interactor), 10);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Chef: start cooking 3 times.
    [HarmonyPatch(typeof(MealPrepController), "BeginCookingServer")]
    internal static class CookPatch
    {
        /// <summary>
        /// __0 is BeginCookingServer's first argument, used as the interacting user.
        /// </summary>
        private static void Postfix(Interactor __0)
        {
            try { if (NetworkServer.active) Noir.Count("EvrotorNoirChef", Noir.MasterOf(__0), 3); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Voidfiend: stay in Corrupt Mode for 60 seconds. Polls the corrupt state's fixedAge and rewards each state instance once.
    [HarmonyPatch(typeof(EntityStates.VoidSurvivor.CorruptMode.CorruptMode), nameof(EntityStates.VoidSurvivor.CorruptMode.CorruptMode.FixedUpdate))]
    internal static class CorruptTimePatch
    {
        /// <summary>
        /// Corrupt-mode state instances already rewarded, so the grant fires once per instance
        /// rather than on every frame after 60 seconds.
        /// </summary>
        private static readonly HashSet<EntityStates.EntityState> done = new HashSet<EntityStates.EntityState>();
        private static void Postfix(EntityStates.VoidSurvivor.CorruptMode.CorruptMode __instance)
        {
            try
            {
                if (!NetworkServer.active || done.Contains(__instance)) return; // already rewarded
                // fixedAge is read through reflection and holds the seconds spent in this state
                // instance.
                float age = Traverse.Create(__instance).Property("fixedAge").GetValue<float>();
                if (age < 60f) return;
                done.Add(__instance);
                CharacterBody body = Traverse.Create(__instance).Property("characterBody").GetValue<CharacterBody>();
                if (body != null) Noir.Grant("EvrotorNoirVoidfiend", body.master);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Acrid: granted once the profile holds 5 stage logbook entries, checked whenever a new one is unlocked.
    [RegisterAchievement("EvrotorNoirAcrid", "Skins.Evrotor.EvrotorNoirAcrid", null, 5, null)]
    public class NoirAcrid : RoR2.Achievements.BaseAchievement
    {
        /// <summary>
        /// The unlock listener is added when the local user meets this body requirement and removed
        /// when it breaks, so only runs on CrocoBody make progress.
        /// </summary>
        protected override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("CrocoBody");

        protected override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            UserProfile.onUnlockableGranted += OnUnlock;
        }

        protected override void OnBodyRequirementBroken()
        {
            UserProfile.onUnlockableGranted -= OnUnlock;
            base.OnBodyRequirementBroken();
        }

        private void OnUnlock(UserProfile profile, UnlockableDef def)
        {
            // Only stage logbook unlocks on this achievement's own profile trigger a recount.
            if (profile != userProfile || def == null || def.cachedName == null || !def.cachedName.StartsWith("Logs.Stages.")) return;
            StatSheet sheet = userProfile.statSheet;
            int stageLogs = 0;
            // Recounts from the stat sheet each time, so no counter is stored. For example,
            // unlocking a fifth stage log makes stageLogs 5 and grants.
            for (int i = 0; i < sheet.GetUnlockableCount(); i++)
            {
                UnlockableDef u = sheet.GetUnlockable(i);
                if (u != null && u.cachedName != null && u.cachedName.StartsWith("Logs.Stages.")) stageLogs++;
            }
            if (stageLogs >= 5) Grant();
        }
    }

    [RegisterAchievement("EvrotorNoirFalseson", "Skins.Evrotor.EvrotorNoirFalseson", "UnlockFalseSon", 5, null)]
    public class NoirFalseSon : RoR2.Achievements.BaseAchievement
    {
        /// <summary>
        /// Static because the inspect patch has no achievement instance to call. Each instance
        /// subscribes only while its body requirement holds.
        /// </summary>
        internal static event Action<PickupIndex> OnInspect;
        internal static void RaiseInspect(PickupIndex p) { OnInspect?.Invoke(p); }

        protected override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("FalseSonBody");

        protected override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            OnInspect += Handle;
        }

        protected override void OnBodyRequirementBroken()
        {
            OnInspect -= Handle;
            base.OnBodyRequirementBroken();
        }

        // Per-profile list of the distinct items and equipment inspected so far, one internal name per line
        private string SavePath()
        {
            // Profiles without a file name all share the default file.
            string profile = userProfile != null && userProfile.fileName != null ? userProfile.fileName : "default";
            // Characters that are invalid in file names become underscores, so any profile name
            // forms a usable path.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) profile = profile.Replace(c, '_');
            return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, Plugin.Guid + ".inspected." + profile + ".txt");
        }

        private void Handle(PickupIndex p)
        {
            try
            {
                PickupDef def = PickupCatalog.GetPickupDef(p);
                // Only items and equipment count
                if (def == null || (def.itemIndex == ItemIndex.None && def.equipmentIndex == EquipmentIndex.None)) return;
                string path = SavePath();
                // Reads the whole saved list on each inspect. Duplicate lines in the file collapse
                // into one entry in the set.
                HashSet<string> distinct = new HashSet<string>(System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path) : new string[0]);
                // The file is rewritten only when a name not seen before is added.
                if (distinct.Add(def.internalName))
                {
                    System.IO.File.WriteAllLines(path, distinct);
                }
                // Checked on every inspect, so inspecting an already recorded item still grants
                // once 25 names are stored.
                if (distinct.Count >= 25) Grant();
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Hooks every Show overload whose first argument is an InspectInfo; dynamic inspect infos carry the inspected pickup
    [HarmonyPatch]
    internal static class InspectPatch
    {
        /// <summary>
        /// Harmony patches every method yielded here with the same Postfix. Requiring InspectInfo
        /// as the first parameter lets __0 bind to it in each overload.
        /// </summary>
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            foreach (var m in AccessTools.GetDeclaredMethods(typeof(InspectPanelController)))
            {
                var ps = m.GetParameters();
                if (m.Name == "Show" && ps.Length > 0 && ps[0].ParameterType == typeof(InspectInfo)) yield return m;
            }
        }

        private static void Postfix(InspectInfo __0)
        {
            // Non-dynamic inspect infos carry no pickup index and are ignored.
            try { if (__0 != null && __0.isDynamicInspectInfo) NoirFalseSon.RaiseInspect(__0.dynamicInspectPickupIndex); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Tracks a run that beat the Arena and reached the Void Locus, then ended with the void ending.
    internal static class VoidRunTracker
    {
        /// <summary>
        /// Run-wide flags: both must be set before a void ending counts.
        /// </summary>
        private static bool clearedArena;
        private static bool visitedLocus;

        internal static void Init()
        {
            // Both flags start false in each run.
            Run.onRunStartGlobal += run => { clearedArena = false; visitedLocus = false; };
            ArenaMissionController.onBeatArena += () => { if (NetworkServer.active) clearedArena = true; };
            // Reaching the voidstage scene sets the flag, whether or not the arena has been beaten
            // yet.
            Stage.onServerStageBegin += stage => { if (stage != null && stage.sceneDef != null && stage.sceneDef.cachedName == "voidstage") visitedLocus = true; };
            Run.onServerGameOver += (run, ending) =>
            {
                // All three conditions must hold when the game ends. Plugin.RaiseVoidRunComplete
                // is the only signal this tracker sends.
                if (ending != null && ending.cachedName == "VoidEnding" && clearedArena && visitedLocus) Plugin.RaiseVoidRunComplete();
            };
        }
    }

    /// <summary>
    /// BeatArena is given as the prerequisite achievement, and VoidRunServer decides the grant.
    /// </summary>
    [RegisterAchievement("EvrotorShackledAcrid", "Skins.Evrotor.EvrotorShackledAcrid", "BeatArena", 5, typeof(VoidRunServer))]
    public class ShackledAchievement : ServerTrackedAchievement { }

    public class VoidRunServer : RoR2.Achievements.BaseServerAchievement
    {
        public override void OnInstall() { base.OnInstall(); Plugin.OnVoidRunComplete += Handle; }
        public override void OnUninstall() { Plugin.OnVoidRunComplete -= Handle; base.OnUninstall(); }
        private void Handle()
        {
            // No master is checked: every tracker whose identifier has an entry in
            // Plugin.VoidRunBodies grants if its user plays that body.
            if (achievementDef != null && Plugin.VoidRunBodies.TryGetValue(achievementDef.identifier, out string body) && Players.PlaysAs(networkUser, body)) Grant();
        }
    }

    [RegisterAchievement("EvrotorLunarVoidRex", "Skins.Evrotor.EvrotorLunarVoidRex", null, 5, typeof(VoidRunServer))]
    public class LunarVoidRexAchievement : ServerTrackedAchievement { }

    /// <summary>
    /// Shared base for the Judgement achievements. It adds only a protected constructor.
    /// </summary>
    public abstract class JudgementAchievement : ServerTrackedAchievement
    {
        protected JudgementAchievement() { }
    }

    public class JudgementServer : RoR2.Achievements.BaseServerAchievement
    {
        /// <summary>
        /// Subscribes to a static event raised when the Arraign fight is won, so every installed
        /// Judgement tracker hears each win.
        /// </summary>
        public override void OnInstall() { base.OnInstall(); EnemiesReturns.ModdedEntityStates.Judgement.Mission.Ending.onArraignDefeated += Handle; }
        public override void OnUninstall() { EnemiesReturns.ModdedEntityStates.Judgement.Mission.Ending.onArraignDefeated -= Handle; base.OnUninstall(); }

        private void Handle()
        {
            // As with the void run, there is no owner check, only the body listed for this
            // identifier in Plugin.JudgementBodies.
            if (achievementDef != null && Plugin.JudgementBodies.TryGetValue(achievementDef.identifier, out string body) && Players.PlaysAs(networkUser, body)) Grant();
        }
    }

    [RegisterAchievement("EvrotorJudgementCommando", "Skins.Evrotor.EvrotorJudgementCommando", null, 5, typeof(JudgementServer))]
    public class JudgementCommando : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementHuntress", "Skins.Evrotor.EvrotorJudgementHuntress", null, 5, typeof(JudgementServer))]
    public class JudgementHuntress : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementAcrid", "Skins.Evrotor.EvrotorJudgementAcrid", null, 5, typeof(JudgementServer))]
    public class JudgementAcrid : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementLoader", "Skins.Evrotor.EvrotorJudgementLoader", null, 5, typeof(JudgementServer))]
    public class JudgementLoader : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementEngi", "Skins.Evrotor.EvrotorJudgementEngi", null, 5, typeof(JudgementServer))]
    public class JudgementEngi : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementMerc", "Skins.Evrotor.EvrotorJudgementMerc", null, 5, typeof(JudgementServer))]
    public class JudgementMerc : JudgementAchievement { }
    [RegisterAchievement("EvrotorJudgementBandit", "Skins.Evrotor.EvrotorJudgementBandit", null, 5, typeof(JudgementServer))]
    public class JudgementBandit : JudgementAchievement { }
}
