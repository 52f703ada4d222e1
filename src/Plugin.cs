/*
 * Registers a set of skin-unlock achievements at plugin load and locks the matching skins behind
 * them. Awake fills the static tables through Define and its Noir and Judgement helpers.
 * ContentProvider then hands the collected UnlockableDefs to the game. AttachToSkins, run once the
 * game has loaded, links each skin whose name token is in SkinToAchievement to its UnlockableDef.
 * Achievement titles and descriptions exist only in Tokens and reach the player through a postfix
 * on the language lookup. All Define calls must run before content loading and before onLoad,
 * because both only read the tables that Define fills.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChallengingUnlocks
{
    /// <summary>
    /// The hard dependency makes BepInEx load that plugin first, which ApplyAnointedSetting relies
    /// on to find its instance and config.
    /// </summary>
    [BepInPlugin(Guid, "Challenging Unlocks", "1.0.0")]
    [BepInDependency("com.Viliger.EnemiesReturns", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as the plugin GUID, the Harmony id and the content provider identifier.
        /// </summary>
        public const string Guid = "evrotor.challengingunlocks";
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Awake copies this value into the dependency's own config entry once.
        /// </summary>
        internal static ConfigEntry<bool> AnointedEnabled;

        /// <summary>
        /// Keyed by achievement id. Each def is added to the content pack and attached to skins in
        /// AttachToSkins, so one UnlockableDef can gate several skins.
        /// </summary>
        internal static readonly Dictionary<string, UnlockableDef> Unlockables = new Dictionary<string, UnlockableDef>();
        /// <summary>
        /// Maps a skin name token to an achievement id. If a token is listed twice, the last id
        /// wins.
        /// </summary>
        internal static readonly Dictionary<string, string> SkinToAchievement = new Dictionary<string, string>();
        /// <summary>
        /// Maps a token to literal text, which LanguagePatch uses only when the game has no
        /// translation for that token.
        /// </summary>
        internal static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        /// <summary>
        /// This table and the two below map an achievement id to the internal body name of the
        /// survivor it requires.
        /// </summary>
        internal static readonly Dictionary<string, string> JudgementBodies = new Dictionary<string, string>();
        internal static readonly Dictionary<string, string> VoidRunBodies = new Dictionary<string, string>();
        internal static readonly Dictionary<string, string> NoirBodies = new Dictionary<string, string>();

        /// <summary>
        /// Raised on the server for both ally revives (SeedPatches) and self revives
        /// (SeedSelfPatchHost). Each installed BiomassServer subscribes to it.
        /// </summary>
        internal static event Action<CharacterMaster> OnSeedRevive;
        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        internal static void RaiseSeedRevive(CharacterMaster m) { Action<CharacterMaster> e = OnSeedRevive; if (e != null) e(m); }
        internal static event Action OnVoidRunComplete;
        internal static void RaiseVoidRunComplete() { Action e = OnVoidRunComplete; if (e != null) e(); }
        /// <summary>
        /// For each connected user whose current body, or chosen survivor if they have no body, is
        /// VoidSurvivorBody, sends one message to clients carrying that user's net id and
        /// Ids.MechaFiend.
        /// </summary>
        internal static void RaiseWakePerfect() { foreach (NetworkUser u in NetworkUser.readOnlyInstancesList) if (Players.PlaysAs(u, "VoidSurvivorBody")) new GrantMessage(u.netId, Ids.MechaFiend).Send(NetworkDestination.Clients); }

        /// <summary>
        /// The id must match the first argument of the RegisterAchievement attribute, and
        /// "Skins.Evrotor." + id must match its unlockable name. Otherwise the achievement unlocks
        /// nothing.
        /// </summary>
        internal static void Define(string id, string name, string desc, params string[] skinTokens)
        {
            // The def is created in code instead of loaded from an asset. Its cachedName is the
            // name the RegisterAchievement attributes refer to.
            UnlockableDef ud = ScriptableObject.CreateInstance<UnlockableDef>();
            ud.cachedName = "Skins.Evrotor." + id;
            // With no skin tokens, the name token is empty and no SkinToAchievement entry points
            // at this id.
            ud.nameToken = skinTokens.Length > 0 ? skinTokens[0] : "";
            // A repeated id replaces the earlier def. Tokens mapped by the earlier call still
            // point at the id, and so they now reach the new def.
            Unlockables[id] = ud;
            foreach (string t in skinTokens) SkinToAchievement[t] = id;
            // For example, id "EvrotorNoirMerc" gives the tokens ACHIEVEMENT_EVROTORNOIRMERC_NAME
            // and ACHIEVEMENT_EVROTORNOIRMERC_DESCRIPTION.
            string up = id.ToUpperInvariant();
            Tokens["ACHIEVEMENT_" + up + "_NAME"] = name;
            Tokens["ACHIEVEMENT_" + up + "_DESCRIPTION"] = desc;
        }

        private void Awake()
        {
            // Assigned first because ApplyAnointedSetting and the Harmony setup below log through
            // it.
            Log = Logger;
            // Defaults to false, so on the first run the dependency's Anointed skins are switched
            // off.
            AnointedEnabled = Config.Bind("EnemiesReturns", "Enable Anointed Skins", false,
                "EnemiesReturns' generated Anointed skins. Off by default. This mod controls EnemiesReturns' own Anointed setting, so change it here.");
            ApplyAnointedSetting();

            // Plain Define calls cover achievements with custom wording. DefineNoir and
            // DefineJudgement below build the name and description from a template.
            Define("EvrotorMechaFiendDecompile", "「V??oid Fiend』: Leaked Memory",
                "As 「V??oid Fiend』, accept the offering of the Collective.",
                "KRONONCONPSIRATOR_SKIN_MECHAFIENDSKINDEF_NAME");

            Define("EvrotorZenithFalseSon", "False Son: Zenith",
                "As False Son, survive The Judgement.",
                "CRAZYHAMSTER_SKIN_ZENITH_NAME");
            // This entry shares the JudgementBodies table with the DefineJudgement entries, tying
            // this id to the False Son body.
            JudgementBodies["EvrotorZenithFalseSon"] = "FalseSonBody";

            Define("EvrotorBiomassFalseSon", "False Son: Second Bloom",
                "As False Son, return from death with a Seed of Life.",
                "ORBITAL_SKIN_FALSESON_NAME");

            Define("EvrotorShackledAcrid", "Acrid: Shackled",
                "As Acrid, clear the Void Fields, pass through the Void Locus, and escape the Planetarium in a single run.",
                "ORBITAL_SKIN_SHACKLED_NAME");
            VoidRunBodies["EvrotorShackledAcrid"] = "CrocoBody";
            Define("EvrotorLunarVoidRex", "REX: Lunar Void",
                "As REX, clear the Void Fields, pass through the Void Locus, and escape the Planetarium in a single run.",
                "HILLIURN_SKIN_LUNARVOID_REX_SKIN_NAME");
            VoidRunBodies["EvrotorLunarVoidRex"] = "TreebotBody";

            // For example, this call gives the name "Bandit: Hidden in Plain Sight" and the
            // description "As Bandit, open 3 Cloaked Chests in a single run.", and maps the id to
            // Bandit2Body.
            DefineNoir("EvrotorNoirBandit", "Bandit", "Bandit2Body", "Hidden in Plain Sight", "open 3 Cloaked Chests in a single run.", "BIGBADPIGEON_SKIN_NOIRBANDIT_NAME");
            DefineNoir("EvrotorNoirCommando", "Commando", "CommandoBody", "The Scoop", "open the Timed Security Chest.", "BIGBADPIGEON_SKIN_NOIRCOMMANDO_NAME");
            DefineNoir("EvrotorNoirEngi", "Engineer", "EngiBody", "Surveillance", "use a Radar Scanner on 3 different stages in a single run.", "BIGBADPIGEON_SKIN_NOIRENGI_NAME");
            DefineNoir("EvrotorNoirRex", "REX", "TreebotBody", "Stakeout", "ping 30 enemies in a single run.", "BIGBADPIGEON_SKIN_NOIRREX_NAME");
            DefineNoir("EvrotorNoirHuntress", "Huntress", "HuntressBody", "On the Trail", "activate 3 Newt Altars in a single run.", "BIGBADPIGEON_SKIN_NOIRHUNTRESS_NAME");
            DefineNoir("EvrotorNoirCaptain", "Captain", "CaptainBody", "The Family", "have 5 allies alive at once.", "BIGBADPIGEON_SKIN_NOIRCAPTAIN_NAME");
            DefineNoir("EvrotorNoirLoader", "Loader", "LoaderBody", "Protection Detail", "finish a teleporter event without an ally dying.", "BIGBADPIGEON_SKIN_NOIRLOADER_NAME");
            DefineNoir("EvrotorNoirMage", "Artificer", "MageBody", "Infiltration", "visit 2 hidden realms in a single run.", "BIGBADPIGEON_SKIN_NOIRMAGE_NAME");
            DefineNoir("EvrotorNoirVoidfiend", "「V??oid Fiend』", "VoidSurvivorBody", "Unmasked", "stay corrupted for 60 seconds straight.", "BIGBADPIGEON_SKIN_NOIRVOIDFIEND_NAME");
            DefineNoir("EvrotorNoirMerc", "Mercenary", "MercBody", "No Witnesses", "kill 20 enemies within 5 seconds.", "BIGBADPIGEON_SKIN_NOIRMERC_NAME");
            DefineNoir("EvrotorNoirDrifter", "Drifter", "DrifterBody", "Sticky Fingers", "scrap 10 items in a single run.", "BIGBADPIGEON_SKIN_NOIRDRIFTER_NAME");
            DefineNoir("EvrotorNoirDronetech", "Operator", "DroneTechBody", "Stolen Clearance", "buy or repair 5 drones in a single run.", "BIGBADPIGEON_SKIN_NOIRDRONETECH_NAME");
            DefineNoir("EvrotorNoirToolbot", "MUL-T", "ToolbotBody", "Paper Trail", "open 3 Rusted Lockboxes in a single run.", "BIGBADPIGEON_SKIN_NOIRTOOLBOT_NAME");
            DefineNoir("EvrotorNoirSeeker", "Seeker", "SeekerBody", "Second Sight", "use a Lunar Seer in the Bazaar Between Time.", "BIGBADPIGEON_SKIN_NOIRSEEKER_NAME");
            DefineNoir("EvrotorNoirRailgunner", "Railgunner", "RailgunnerBody", "Long Lens", "kill a boss from over 100m away.", "BIGBADPIGEON_SKIN_NOIRRAILGUNNER_NAME");
            DefineNoir("EvrotorNoirFalseson", "False Son", "FalseSonBody", "Examine the Evidence", "inspect 25 different items.", "BIGBADPIGEON_SKIN_NOIRFALSESON_NAME");
            DefineNoir("EvrotorNoirAcrid", "Acrid", "CrocoBody", "Sniffing Around", "discover 5 environment logs.", "BIGBADPIGEON_SKIN_NOIRACRID_NAME");
            DefineNoir("EvrotorNoirChef", "CHEF", "ChefBody", "Secret Recipe", "cook 3 meals in a single run.", "BIGBADPIGEON_SKIN_NOIRCHEF_NAME");

            // Each call names the achievement "<survivor>: Returned", for example "Commando:
            // Returned".
            DefineJudgement("EvrotorJudgementCommando", "Commando", "CommandoBody", "ORBITAL_SKIN_MKII_NAME");
            DefineJudgement("EvrotorJudgementHuntress", "Huntress", "HuntressBody", "ORBITAL_SKIN_URBAN_NAME");
            DefineJudgement("EvrotorJudgementAcrid", "Acrid", "CrocoBody", "ORBITAL_SKIN_CHIMAERA_NAME");
            DefineJudgement("EvrotorJudgementLoader", "Loader", "LoaderBody", "ORBITAL_SKIN_REFURBISHED_NAME");
            DefineJudgement("EvrotorJudgementEngi", "Engineer", "EngiBody", "ORBITAL_SKIN_CHRONTECH_NAME");
            // Both Mercenary skins map to this one achievement, so earning it unlocks both.
            DefineJudgement("EvrotorJudgementMerc", "Mercenary", "MercBody", "ORBITAL_SKIN_HONOR_NAME", "ORBITAL_SKIN_MALICE_NAME");
            DefineJudgement("EvrotorJudgementBandit", "Bandit", "Bandit2Body", "ORBITAL_SKIN_INFAMY_NAME");
            DefineJudgement("EvrotorJudgementArtificer", "Artificer", "MageBody", "ORBITAL_SKIN_AMBER_NAME");
            DefineJudgement("EvrotorJudgementDrifter", "Drifter", "DrifterBody", "ORBITAL_SKIN_VAGABOND_NAME");
            // These Init calls run after every Define, so the id tables are complete by then.
            ParentOrder.Init();


            VoidRunTracker.Init();
            Noir.Init();
            // Registers the message type that RaiseWakePerfect sends, so it can be sent and
            // received over the network.
            NetworkingAPI.RegisterMessageType<GrantMessage>();

            // The lambda receives the game's add callback and registers one provider instance.
            ContentManager.collectContentPackProviders += add => add(new ContentProvider());
            // onLoad fires after the body catalog and skins exist, which AttachToSkins needs.
            RoR2Application.onLoad += AttachToSkins;

            Harmony h = new Harmony(Guid);
            // PatchAll applies the attribute-based patches in this assembly, including
            // LanguagePatch and SeedSelfPatchHost.
            h.PatchAll(typeof(Plugin).Assembly);
            // HealAndReviveLock is a nested type looked up by name, so it is patched by hand. If
            // the type is absent, ally revives go uncounted, but self revives still arrive through
            // SeedSelfPatchHost.
            Type t = AccessTools.Inner(typeof(EquipmentSlot), "HealAndReviveLock");
            if (t != null)
                h.Patch(AccessTools.Method(t, "FixedUpdate"), prefix: new HarmonyMethod(typeof(SeedPatches), "LockPrefix"),
                                                              postfix: new HarmonyMethod(typeof(SeedPatches), "LockPostfix"));
            else Log.LogWarning("Couldn't find HealAndReviveLock; ally Seed of Life revives won't count.");
        }

        private static void DefineNoir(string id, string survivor, string body, string title, string desc, string skin)
        {
            // For example, ("EvrotorNoirMerc", "Mercenary", …, "No Witnesses", "kill 20 enemies
            // within 5 seconds.") gives "Mercenary: No Witnesses" and "As Mercenary, kill 20
            // enemies within 5 seconds."
            Define(id, survivor + ": " + title, "As " + survivor + ", " + desc, skin);
            NoirBodies[id] = body;
        }

        private static void ApplyAnointedSetting()
        {
            try
            {
                PluginInfo er;
                // Returns without changes when the dependency is not loaded or has no instance.
                if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.Viliger.EnemiesReturns", out er) || er.Instance == null) return;
                // Keys are matched by name only, so an "Enable Anointed Skins" key in any section
                // is changed.
                foreach (ConfigDefinition key in er.Instance.Config.Keys)
                {
                    if (key.Key != "Enable Anointed Skins") continue;
                    // An entry of a type other than bool fails the cast and is skipped.
                    ConfigEntry<bool> entry = er.Instance.Config[key] as ConfigEntry<bool>;
                    // Writing only when the values differ avoids changing the other plugin's
                    // config and logging on every start.
                    if (entry != null && entry.Value != AnointedEnabled.Value)
                    {
                        entry.Value = AnointedEnabled.Value;
                        Log.LogInfo("EnemiesReturns Anointed skins " + (AnointedEnabled.Value ? "enabled." : "disabled."));
                    }
                }
            }
            catch (Exception e) { Log.LogWarning("Couldn't change the Anointed skins setting: " + e.Message); }
        }

        private static void DefineJudgement(string id, string survivor, string body, params string[] skins)
        {
            // With several skin tokens, as for Mercenary, every listed skin is locked behind the
            // same achievement.
            Define(id, survivor + ": Returned", "As " + survivor + ", survive The Judgement.", skins);
            JudgementBodies[id] = body;
        }

        private static void AttachToSkins()
        {
            int attached = 0;
            // Walks every body index from 0 to bodyCount - 1, and each skin of each body.
            for (int i = 0; i < BodyCatalog.bodyCount; i++)
            {
                SkinDef[] skins = BodyCatalog.GetBodySkins((BodyIndex)i);
                if (skins == null) continue;
                foreach (SkinDef sd in skins)
                {
                    if (sd == null || sd.nameToken == null) continue;
                    string achId;
                    // Skins whose name token is not in the table keep their existing unlock state.
                    if (!SkinToAchievement.TryGetValue(sd.nameToken, out achId)) continue;
                    // This lookup cannot miss, because Define adds the Unlockables entry before it
                    // maps the tokens.
                    UnlockableDef ud = Unlockables[achId];
                    sd.unlockableDef = ud;
                    // The first attached skin that has an icon supplies the achievement icon.
                    // Later skins of the same achievement leave it unchanged.
                    if (ud.achievementIcon == null && sd.icon != null)
                    {
                        ud.achievementIcon = sd.icon;
                        AchievementDef def = AchievementManager.GetAchievementDef(achId);
                        if (def != null) def.SetAchievedIcon(sd.icon);
                    }
                    // attached counts skins, not achievements, so the logged number can exceed the
                    // number of definitions.
                    attached++;
                }
            }
            // Runs for every unlockable, including one that matched no skin.
            foreach (KeyValuePair<string, UnlockableDef> kv in Unlockables)
            {
                string up = kv.Key.ToUpperInvariant();
                string nameTok = "ACHIEVEMENT_" + up + "_NAME", descTok = "ACHIEVEMENT_" + up + "_DESCRIPTION";
                UnlockableDef ud = kv.Value;
                // The lambdas resolve tokens each time they are called, so the text follows the
                // current language and falls back to Tokens through LanguagePatch.
                ud.getHowToUnlockString = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", Language.GetString(nameTok), Language.GetString(descTok));
                ud.getUnlockedString = () => Language.GetStringFormatted("UNLOCKED_FORMAT", Language.GetString(nameTok), Language.GetString(descTok));
            }
            Log.LogInfo("Locked " + attached + " skins behind achievements.");
        }
    }

    /// <summary>
    /// Supplies the game's content system with the UnlockableDefs gathered by Define.
    /// </summary>
    internal class ContentProvider : IContentPackProvider
    {
        private readonly ContentPack pack = new ContentPack();
        public string identifier { get { return Plugin.Guid; } }
        public System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // The values are snapshotted here, so a def defined after this point is not in the
            // pack.
            pack.unlockableDefs.Add(new List<UnlockableDef>(Plugin.Unlockables.Values).ToArray());
            args.ReportProgress(1f);
            yield break;
        }
        public System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the prepared pack into the output the game reads.
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }
        public System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { args.ReportProgress(1f); yield break; }
    }

    [HarmonyPatch(typeof(Language), "GetLocalizedStringByToken")]
    internal static class LanguagePatch
    {
        /// <summary>
        /// __0 is the token passed to the lookup. A null result, or a result equal to the token,
        /// counts as no translation. Only then is the Tokens text used, so a real translation
        /// always takes precedence.
        /// </summary>
        private static void Postfix(string __0, ref string __result)
        {
            if (__0 == null) return;
            if (__result == null || __result == __0)
            {
                string lit;
                if (Plugin.Tokens.TryGetValue(__0, out lit)) __result = lit;
            }
        }
    }
}
