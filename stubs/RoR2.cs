// Plain stand-in for the game (RoR2): its boot, content, catalogs, language, world objects and the
// events the plugin hears, with the members the plugin uses and the simplest behaviour that lets
// them run. The host part fills the catalogs and raises the events. Not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;

        /// <summary>
        /// The game's boot, run by the host part once the loader has started the plugins: every
        /// content pack provider's three steps, the packs' unlockables into the unlockable catalog,
        /// then the achievements, then onLoad.
        /// </summary>
        public static void Boot()
        {
            var providers = new List<IContentPackProvider>();
            ContentManager.collectContentPackProviders?.Invoke(providers.Add);
            foreach (IContentPackProvider provider in providers)
            {
                var output = new ContentPack();
                RunSteps(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                RunSteps(provider.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = output }));
                RunSteps(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                foreach (UnlockableDef u in output.unlockableDefs) UnlockableCatalog.unlockables[u.cachedName] = u;
            }
            AchievementManager.CollectAchievementDefs();
            onLoad?.Invoke();
        }

        private static void RunSteps(IEnumerator steps) { while (steps.MoveNext()) { } }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
        public Func<string> getHowToUnlockString;
        public Func<string> getUnlockedString;
    }

    public static class UnlockableCatalog
    {
        internal static readonly Dictionary<string, UnlockableDef> unlockables = new Dictionary<string, UnlockableDef>();
        public static UnlockableDef GetUnlockableDef(string name) => name != null && unlockables.TryGetValue(name, out UnlockableDef u) ? u : null;
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
    }

    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        private static readonly List<SkinDef[]> bodySkins = new List<SkinDef[]>();

        public static int bodyCount => bodyPrefabs.Count;

        /// <summary>The host part adds each body, with its skins, before the game boots.</summary>
        public static BodyIndex AddBody(string bodyName, params SkinDef[] skins)
        {
            bodyPrefabs.Add(new GameObject(bodyName));
            bodySkins.Add(skins);
            return (BodyIndex)(bodyPrefabs.Count - 1);
        }

        /// <summary>
        /// An index outside the list, such as BodyIndex.None, throws here, where the game's
        /// BodyCatalog gives an empty array.
        /// </summary>
        public static SkinDef[] GetBodySkins(BodyIndex bodyIndex) => bodySkins[(int)bodyIndex];
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(p => p.name == bodyName);
        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.Find(p => p.name == bodyName);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public UnlockableDef unlockableDef;
    }

    public static class SurvivorCatalog
    {
        /// <summary>Filled by the host part.</summary>
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => survivorDefs.Find(s => s.bodyPrefab == body);
    }

    public class SceneDef : ScriptableObject { public string cachedName; }
    public class GameEndingDef : ScriptableObject { public string cachedName; }

    public static class SceneCatalog
    {
        public static SceneDef mostRecentSceneDef;
    }

    public class Language
    {
        public static readonly Language currentLanguage = new Language();

        /// <summary>The language's own text; a token it lacks reads as the token itself.</summary>
        public readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>
        {
            ["UNLOCK_VIA_ACHIEVEMENT_FORMAT"] = "Complete the \"{0}\" challenge: {1}",
            ["UNLOCKED_FORMAT"] = "Unlocked by \"{0}\": {1}",
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token) =>
            token != null && stringsByToken.TryGetValue(token, out string text) ? text : token;

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    // ---- World ----

    public enum TeamIndex { Neutral, Player, Monster }
    public class TeamComponent { public TeamIndex teamIndex; }
    public class HealthComponent { public bool alive = true; }
    public class MinionOwnership { public CharacterMaster ownerMaster; }

    public class CharacterBody : MonoBehaviour
    {
        public static Action<CharacterBody> onBodyStartGlobal;
        public CharacterMaster master;
        public BodyIndex bodyIndex = BodyIndex.None;
        public Vector3 corePosition;
        public HealthComponent healthComponent = new HealthComponent();
        public TeamComponent teamComponent = new TeamComponent();
    }

    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();

        public MinionOwnership minionOwnership = new MinionOwnership();
        private CharacterBody body;

        /// <summary>
        /// Masters join the list on Awake and never leave it, while the game takes a master out of
        /// its list when it is disabled.
        /// </summary>
        private void Awake() => instances.Add(this);

        public CharacterBody GetBody() => body;
        public bool hasBody => body != null;

        /// <summary>The host part gives the master a body of the named kind, which then starts.</summary>
        public CharacterBody SpawnBody(string bodyName)
        {
            body = new GameObject(bodyName).AddComponent<CharacterBody>();
            body.master = this;
            body.bodyIndex = BodyCatalog.FindBodyIndex(bodyName);
            CharacterBody.onBodyStartGlobal?.Invoke(body);
            return body;
        }

        /// <summary>The player's own Seed of Life: the body comes back.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RespawnExtraLifeHealAndRevive() => SpawnBody(body.gameObject.name);
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instances.AsReadOnly();

        public CharacterMaster master;
        public BodyIndex bodyIndexPreference = BodyIndex.None;

        private void Awake() => instances.Add(this);
        public CharacterBody GetCurrentBody() => master != null ? master.GetBody() : null;
    }

    public interface IInteractable { }
    public class Interactor : MonoBehaviour { }
    public class PortalStatueBehavior : MonoBehaviour { }
    public class SummonMasterBehavior : MonoBehaviour { }
    public class SeerStationController : MonoBehaviour { }

    public class DamageReport
    {
        public TeamIndex victimTeamIndex;
        public CharacterMaster attackerMaster;
        public CharacterBody attackerBody;
        public CharacterBody victimBody;
        public bool victimIsBoss;
    }

    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }

    public struct PickupIndex
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
    }

    public class PickupDef
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string internalName;
    }

    public static class PickupCatalog
    {
        /// <summary>Filled by the host part; a PickupIndex is a place in this list.</summary>
        public static readonly List<PickupDef> pickupDefs = new List<PickupDef>();
        public static PickupDef GetPickupDef(PickupIndex pickupIndex) =>
            pickupIndex.value >= 0 && pickupIndex.value < pickupDefs.Count ? pickupDefs[pickupIndex.value] : null;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public CharacterBody characterBody;
        /// <summary>The equipment's charges left; the host part sets it.</summary>
        public int stock = 1;

        /// <summary>The Radar Scanner: it fires when a charge is left, and uses it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FireScanner()
        {
            if (stock <= 0) return false;
            stock--;
            return true;
        }

        /// <summary>Put on an ally's master by Seed of Life: brings its body back after a delay.</summary>
        private class HealAndReviveLock : MonoBehaviour
        {
            private float age;
            private float delayDuration = 1f;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void FixedUpdate()
            {
                age += Time.fixedDeltaTime;
                if (age <= delayDuration) return;
                CharacterMaster master = GetComponent<CharacterMaster>();
                master.SpawnBody(master.GetBody().gameObject.name);
                Remove();
            }
        }
    }

    public class PingerController : MonoBehaviour
    {
        public struct PingInfo { public GameObject targetGameObject; }

        /// <summary>
        /// This has an empty body here, while in the game this command carries out the player's
        /// ping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CmdPing(PingInfo incomingPing) { }
    }

    public class ScrapperController : MonoBehaviour
    {
#pragma warning disable CS0649, CS0169 // set by the game when a player uses the scrapper
        private Interactor interactor;
#pragma warning restore CS0649, CS0169

        /// <summary>
        /// This has an empty body here, while in the game it starts the scrapper's work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginScrapping() { }
    }

    public class MealPrepController : MonoBehaviour
    {
        /// <summary>
        /// This has an empty body here, while in the game it starts the cooking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginCookingServer(Interactor interactor) { }
    }

    public class WakeController : MonoBehaviour
    {
#pragma warning disable CS0649, CS0169 // counted by the game during the wake event
        private int sacrificesKilled;
#pragma warning restore CS0649, CS0169

        /// <summary>
        /// This has an empty body here, while in the game it ends the wake event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEventSuccess() { }
    }

    // ---- Game events: raised by the game, here by the host part ----

    public class Run : MonoBehaviour
    {
        /// <summary>
        /// These are plain delegate fields here, where the game declares events, so any code can
        /// assign over the other handlers or raise them.
        /// </summary>
        public static Action<Run> onRunStartGlobal;
        public static Action<Run, GameEndingDef> onServerGameOver;
    }

    public class Stage : MonoBehaviour
    {
        public static Action<Stage> onServerStageBegin;
        public SceneDef sceneDef;
    }

    public static class GlobalEventManager
    {
        public static Action<Interactor, IInteractable, GameObject> OnInteractionsGlobal;
        public static Action<DamageReport> onDeathProcServer;
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static Action<TeleporterInteraction> onTeleporterBeginChargingGlobal;
        public static Action<TeleporterInteraction> onTeleporterChargedGlobal;
    }

    public class ArenaMissionController : MonoBehaviour
    {
        public static Action onBeatArena;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static Action<Action<IContentPackProvider>> collectContentPackProviders;
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class NamedAssetCollection<T> : List<T>
    {
        public void Add(T[] assets) => AddRange(assets);
    }

    public class ContentPack
    {
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.unlockableDefs.Clear();
            dest.unlockableDefs.AddRange(src.unlockableDefs);
        }
    }

    public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
    public class GetContentPackAsyncArgs { public ContentPack output; public void ReportProgress(float progress) { } }
    public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }
}

namespace RoR2.UI
{
    public class InspectInfo
    {
        public bool isDynamicInspectInfo;
        public PickupIndex dynamicInspectPickupIndex;
    }

    public class InspectPanelController : MonoBehaviour
    {
        /// <summary>
        /// This has an empty body here, while in the game it fills and opens the inspect panel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(InspectInfo inspectInfo) { }
    }

    public class AchievementListPanelController : MonoBehaviour
    {
        public static readonly List<string> sortedAchievementIdentifiers = new List<string>();

        /// <summary>Orders the achievement list: each parent comes before its children.</summary>
        private static void BuildAchievementListOrder()
        {
            sortedAchievementIdentifiers.Clear();
            foreach (AchievementDef def in AchievementManager.achievementDefs)
                if (AchievementManager.GetAchievementDef(def.prerequisiteAchievementIdentifier) == null) AddWithChildren(def);
        }

        private static void AddWithChildren(AchievementDef def)
        {
            sortedAchievementIdentifiers.Add(def.identifier);
            foreach (string child in def.childAchievementIdentifiers) AddWithChildren(AchievementManager.GetAchievementDef(child));
        }
    }
}
