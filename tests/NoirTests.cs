/*
 * Tests each Noir achievement through the game hook it listens to, using helpers that build the
 * objects the hooks need. Master and InteractorOf reach the player's master and body, and Use
 * raises the global interaction event with a fresh named object. Enemy makes a monster-team body
 * at a chosen position, and Kill raises the server death event with the player as attacker. Most
 * tests bring progress to one step short of the goal and assert that nothing is granted. They then
 * take the last step, which checks both the exact threshold and what must not count.
 */
using EntityStates.TimedChest;
using EntityStates.VoidSurvivor.CorruptMode;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace ChallengingUnlocks.Tests
{
    /// <summary>The Noir achievements, each earned as play earns it, by a player of its body.</summary>
    public class NoirTests
    {
        private static CharacterMaster Master(LocalUser user) => user.currentNetworkUser.master;

        /// <summary>
        /// An Interactor already on the body is reused, so repeated calls for one user hand back
        /// the same component instead of adding another.
        /// </summary>
        private static Interactor InteractorOf(LocalUser user)
        {
            GameObject body = Master(user).GetBody().gameObject;
            return body.GetComponent<Interactor>() ?? body.AddComponent<Interactor>();
        }

        /// <summary>
        /// Nothing but the object's name and, when given, one added component sets these
        /// interactions apart, so the name must match the game's object.
        /// </summary>
        private static void Use(LocalUser user, string objectName, Type component = null)
        {
            var obj = new GameObject(objectName);
            if (component != null) obj.AddComponent(component);
            // The interactable argument is null; the game object alone identifies what was used.
            GlobalEventManager.OnInteractionsGlobal(InteractorOf(user), null, obj);
        }

        /// <summary>
        /// The body is put on the Monster team so that it counts as an enemy, unlike the
        /// Player-team ally in the Rex test. Its default position is the origin.
        /// </summary>
        private static CharacterBody Enemy(Vector3 position = default)
        {
            CharacterBody body = new GameObject("Lemurian").AddComponent<CharacterBody>();
            body.teamComponent.teamIndex = TeamIndex.Monster;
            body.corePosition = position;
            return body;
        }

        /// <summary>
        /// Fills in the attacker master and body from the user, plus the victim, its team and the
        /// boss flag, which are the report fields these tests vary.
        /// </summary>
        private static void Kill(LocalUser user, CharacterBody victim, bool boss = false) =>
            GlobalEventManager.onDeathProcServer(new DamageReport { attackerMaster = Master(user), attackerBody = Master(user).GetBody(), victimBody = victim, victimTeamIndex = victim.teamComponent.teamIndex, victimIsBoss = boss });

        [Fact]
        public void BanditOpensThreeCloakedChestsInOneRun()
        {
            // The two cloaked chests opened before the run start are cleared by it. After that,
            // the cloaked chests counted are one, two (the plain Chest1 does not count), and then
            // three, which grants.
            LocalUser bandit = Game.Player("Bandit2Body");
            Use(bandit, "Chest1StealthedVariant");
            Use(bandit, "Chest1StealthedVariant");
            Run.onRunStartGlobal(null);
            Use(bandit, "Chest1StealthedVariant");
            Use(bandit, "Chest1");
            Use(bandit, "Chest1StealthedVariant");
            Assert.False(Game.Has(bandit, "EvrotorNoirBandit"));
            Use(bandit, "Chest1StealthedVariant");
            Assert.True(Game.Has(bandit, "EvrotorNoirBandit"));
        }

        [Fact]
        public void CommandoOpensTheTimedChest()
        {
            LocalUser commando = Game.Player("CommandoBody");
            // Raising the timed chest's opened event with a Commando player present is enough to
            // grant.
            Opening.onOpened();
            Assert.True(Game.Has(commando, "EvrotorNoirCommando"));
        }

        [Fact]
        public void EngineerScansThreeDifferentStages()
        {
            LocalUser engi = Game.Player("EngiBody");
            // A slot with 3 charges over golemplains, golemplains, foggyswamp and frozenwall scans
            // only the first three, which are two distinct stages. The frozenwall scan finds no
            // charge and is not counted.
            EquipmentSlot slot = Master(engi).GetBody().gameObject.AddComponent<EquipmentSlot>();
            slot.characterBody = Master(engi).GetBody();
            slot.stock = 3;
            foreach (string stage in new[] { "golemplains", "golemplains", "foggyswamp", "frozenwall" })
            {
                Game.EnterStage(stage);
                slot.FireScanner(); // the last of these finds the slot out of charges
            }
            Assert.False(Game.Has(engi, "EvrotorNoirEngi"));
            // With one charge restored, the scan on frozenwall, the stage still entered, becomes
            // the third distinct stage.
            slot.stock = 1;
            slot.FireScanner();
            Assert.True(Game.Has(engi, "EvrotorNoirEngi"));
        }

        [Fact]
        public void RexPingsThirtyDifferentEnemies()
        {
            LocalUser rex = Game.Player("TreebotBody");
            PingerController pinger = Master(rex).gameObject.AddComponent<PingerController>();
            // The Mercenary body is put on the Player team so that pinging it can show allies are
            // not counted.
            CharacterBody ally = Game.Player("MercBody").currentNetworkUser.master.GetBody();
            ally.teamComponent.teamIndex = TeamIndex.Player;
            void Ping(CharacterBody target) => pinger.CmdPing(new PingerController.PingInfo { targetGameObject = target.gameObject });
            CharacterBody first = Enemy();
            // The ally does not count. The first enemy plus 28 new ones makes 29 distinct enemies,
            // and pinging the first again adds nothing. Only the 30th new enemy grants.
            Ping(ally);
            Ping(first);
            for (int i = 0; i < 28; i++) Ping(Enemy());
            Ping(first);
            Assert.False(Game.Has(rex, "EvrotorNoirRex"));
            Ping(Enemy());
            Assert.True(Game.Has(rex, "EvrotorNoirRex"));
        }

        [Fact]
        public void HuntressOperatorAndMultUseTheirObjects()
        {
            LocalUser huntress = Game.Player("HuntressBody"), oper = Game.Player("DroneTechBody"), mult = Game.Player("ToolbotBody");
            // Three statues and five repaired drones are each enough for their body. Mult's two
            // plain lockboxes and one void lockbox grant nothing, and one more plain lockbox
            // grants.
            for (int i = 0; i < 3; i++) Use(huntress, "NewtStatue", typeof(PortalStatueBehavior));
            for (int i = 0; i < 5; i++) Use(oper, "Drone1Broken", typeof(SummonMasterBehavior));
            Use(mult, "Lockbox");
            Use(mult, "Lockbox");
            Use(mult, "LockboxVoid");
            Assert.False(Game.Has(mult, "EvrotorNoirToolbot"));
            Use(mult, "Lockbox");
            Assert.True(Game.Has(huntress, "EvrotorNoirHuntress"));
            Assert.True(Game.Has(oper, "EvrotorNoirDronetech"));
            Assert.True(Game.Has(mult, "EvrotorNoirToolbot"));
        }

        [Fact]
        public void CaptainHasFiveLivingAlliesAtOnce()
        {
            LocalUser captain = Game.Player("CaptainBody");
            CharacterBody[] drones = new CharacterBody[5];
            for (int i = 0; i < 5; i++)
            {
                CharacterMaster drone = new GameObject("Drone1Master").AddComponent<CharacterMaster>();
                drone.minionOwnership.ownerMaster = Master(captain);
                // Before the fifth drone spawns, the first is marked dead, so at most four drones
                // are alive together until the first one respawns.
                if (i == 4) drones[0].healthComponent.alive = false;
                drones[i] = drone.SpawnBody("Drone1Body");
            }
            Assert.False(Game.Has(captain, "EvrotorNoirCaptain"));
            drones[0].master.SpawnBody("Drone1Body");
            Assert.True(Game.Has(captain, "EvrotorNoirCaptain"));
        }

        [Fact]
        public void LoaderChargesATeleporterWithoutAnAllyDying()
        {
            LocalUser loader = Game.Player("LoaderBody");
            // The death report carries only a Player victim team, and that alone spoils this
            // charge. The second charge has no death, so it grants.
            TeleporterInteraction.onTeleporterBeginChargingGlobal(null);
            GlobalEventManager.onDeathProcServer(new DamageReport { victimTeamIndex = TeamIndex.Player });
            TeleporterInteraction.onTeleporterChargedGlobal(null);
            Assert.False(Game.Has(loader, "EvrotorNoirLoader"));
            TeleporterInteraction.onTeleporterBeginChargingGlobal(null);
            TeleporterInteraction.onTeleporterChargedGlobal(null);
            Assert.True(Game.Has(loader, "EvrotorNoirLoader"));
        }

        [Fact]
        public void ArtificerVisitsTwoHiddenRealmsInOneRun()
        {
            LocalUser mage = Game.Player("MageBody");
            // The run start resets per-run progress. artifactworld01 and artifactworld02 together
            // grant nothing, so they count as one realm, and goldshores is the second.
            Run.onRunStartGlobal(null);
            Game.EnterStage("artifactworld01");
            Game.EnterStage("golemplains");
            Game.EnterStage("artifactworld02");
            Assert.False(Game.Has(mage, "EvrotorNoirMage"));
            Game.EnterStage("goldshores");
            Assert.True(Game.Has(mage, "EvrotorNoirMage"));
        }

        [Fact]
        public void VoidFiendStaysSixtySecondsInOneCorruptState()
        {
            LocalUser fiend = Game.Player("VoidSurvivorBody");
            CorruptMode first = new CorruptMode(), second = new CorruptMode();
            // characterBody is a property that Traverse sets directly, so the state runs without a
            // state machine owning it.
            Traverse.Create(first).Property("characterBody").SetValue(Master(fiend).GetBody());
            Traverse.Create(second).Property("characterBody").SetValue(Master(fiend).GetBody());
            float step = Time.fixedDeltaTime;
            // Each tick now adds 30 seconds. The first and second states each reach 30 seconds,
            // which makes 60 in total across states but no grant. The second state's next tick
            // brings that one state to 60.
            Time.fixedDeltaTime = 30f;
            try
            {
                first.FixedUpdate();
                second.FixedUpdate();
                Assert.False(Game.Has(fiend, "EvrotorNoirVoidfiend"));
                second.FixedUpdate();
            }
            finally { Time.fixedDeltaTime = step; }
            Assert.True(Game.Has(fiend, "EvrotorNoirVoidfiend"));
        }

        [Fact]
        public void MercenaryKillsTwentyWithinFiveSeconds()
        {
            LocalUser merc = Game.Player("MercBody");
            // Twenty kills 0.3 seconds apart run from 100 to 105.7, more than five seconds, so no
            // grant. Twenty kills all at 200 fit inside the window.
            for (int i = 0; i < 20; i++) { Time.time = 100f + i * 0.3f; Kill(merc, Enemy()); }
            Assert.False(Game.Has(merc, "EvrotorNoirMerc"));
            Time.time = 200f;
            for (int i = 0; i < 20; i++) Kill(merc, Enemy());
            Assert.True(Game.Has(merc, "EvrotorNoirMerc"));
        }

        [Fact]
        public void DrifterScrapsTenTimesAndChefCooksThreeMeals()
        {
            LocalUser drifter = Game.Player("DrifterBody"), chef = Game.Player("ChefBody");
            ScrapperController scrapper = new GameObject("Scrapper").AddComponent<ScrapperController>();
            // interactor is a private field on the scrapper, and it tells whose scrapping each
            // BeginScrapping counts for.
            Traverse.Create(scrapper).Field("interactor").SetValue(InteractorOf(drifter));
            for (int i = 0; i < 10; i++) scrapper.BeginScrapping();
            MealPrepController meal = new GameObject("MealPrep").AddComponent<MealPrepController>();
            for (int i = 0; i < 3; i++) meal.BeginCookingServer(InteractorOf(chef));
            Assert.True(Game.Has(drifter, "EvrotorNoirDrifter"));
            Assert.True(Game.Has(chef, "EvrotorNoirChef"));
        }

        [Fact]
        public void SeekerUsesALunarSeerInTheBazaar()
        {
            LocalUser seeker = Game.Player("SeekerBody");
            // A seer used outside the bazaar does not count; the same use after entering bazaar
            // grants.
            Game.EnterStage("golemplains");
            Use(seeker, "SeerStation", typeof(SeerStationController));
            Assert.False(Game.Has(seeker, "EvrotorNoirSeeker"));
            Game.EnterStage("bazaar");
            Use(seeker, "SeerStation", typeof(SeerStationController));
            Assert.True(Game.Has(seeker, "EvrotorNoirSeeker"));
        }

        [Fact]
        public void RailgunnerKillsABossFromAHundredMetres()
        {
            LocalUser railgunner = Game.Player("RailgunnerBody");
            // A boss at 99 is too close and a non-boss at 150 is not a boss, so neither grants. A
            // boss at 100 grants, so exactly 100 is enough.
            Kill(railgunner, Enemy(new Vector3(0, 0, 99)), boss: true);
            Kill(railgunner, Enemy(new Vector3(0, 0, 150)));
            Assert.False(Game.Has(railgunner, "EvrotorNoirRailgunner"));
            Kill(railgunner, Enemy(new Vector3(0, 0, 100)), boss: true);
            Assert.True(Game.Has(railgunner, "EvrotorNoirRailgunner"));
        }

        [Fact]
        public void FalseSonInspectsTwentyFiveItemsKeptAcrossARestart()
        {
            // The 25 defs are appended after the existing ones, so PickupIndex(first + i) points
            // at item i.
            int first = PickupCatalog.pickupDefs.Count;
            for (int i = 0; i < 25; i++) PickupCatalog.pickupDefs.Add(new PickupDef { itemIndex = (ItemIndex)i, internalName = "Item" + i });
            InspectPanelController panel = new GameObject("InspectPanel").AddComponent<InspectPanelController>();
            void Inspect(int i) => panel.Show(new InspectInfo { isDynamicInspectInfo = true, dynamicInspectPickupIndex = new PickupIndex(first + i) });

            LocalUser before = Game.Player("FalseSonBody");
            // Both users share the file name "inspector", so the second player continues the
            // progress that the first player saved.
            before.userProfile.fileName = "inspector";
            // Items 0 to 23 make 24 distinct inspections, and inspecting item 0 again adds
            // nothing.
            for (int i = 0; i < 24; i++) Inspect(i);
            Inspect(0);
            Assert.False(Game.Has(before, "EvrotorNoirFalseson"));
            // Respawning as Mercenary ends this False Son life, so the count has to survive
            // through the profile for the new user to finish it.
            before.currentNetworkUser.master.SpawnBody("MercBody");

            LocalUser after = Game.Player("FalseSonBody");
            after.userProfile.fileName = "inspector";
            Inspect(24);
            Assert.True(Game.Has(after, "EvrotorNoirFalseson"));
        }

        [Fact]
        public void AcridsProfileHoldsFiveStageLogs()
        {
            LocalUser acrid = Game.Player("CrocoBody");
            // Four stage logs and one monster log make only four that count; the fifth stage log
            // grants.
            for (int i = 0; i < 4; i++) acrid.userProfile.GrantUnlockable(new UnlockableDef { cachedName = "Logs.Stages.stage" + i });
            acrid.userProfile.GrantUnlockable(new UnlockableDef { cachedName = "Logs.Monsters.Lemurian" });
            Assert.False(Game.Has(acrid, "EvrotorNoirAcrid"));
            acrid.userProfile.GrantUnlockable(new UnlockableDef { cachedName = "Logs.Stages.stage4" });
            Assert.True(Game.Has(acrid, "EvrotorNoirAcrid"));
        }
    }
}
