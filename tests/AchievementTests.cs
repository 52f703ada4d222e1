/*
 * Tests the run achievements by creating local users who play given bodies through Game.Player.
 * Each test raises the game's own static events, or calls the hooked game methods directly, and
 * then asks Game.Has which profiles gained which achievement. A grant is checked as present for
 * the right player, and the other profiles must have empty achievement lists. That check only
 * works if every profile starts each test with no achievements.
 */
using EnemiesReturns.ModdedEntityStates.Judgement.Mission;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ChallengingUnlocks.Tests
{
    /// <summary>The Judgement, Second Bloom and Void run achievements, as the game installs them.</summary>
    public class AchievementTests
    {
        [Fact]
        public void DefeatingArraignGrantsTheJudgementOfTheBodyPlayed()
        {
            // Three players on three bodies: the first two each have a Judgement achievement for
            // their body, and the third shows that nothing reaches a body without one.
            LocalUser merc = Game.Player("MercBody"), falseSon = Game.Player("FalseSonBody"), other = Game.Player("VoidSurvivorBody");
            // The defeat event is raised directly, so every current player is judged by the body
            // they play at that moment.
            Ending.onArraignDefeated();
            Assert.True(Game.Has(merc, Ids.JMerc));
            Assert.True(Game.Has(falseSon, Ids.Zenith));
            Assert.Empty(other.userProfile.achievementsList);
        }

        [Fact]
        public void SecondBloomCountsTheOwnSeedOfLifeOnTheServer()
        {
            LocalUser falseSon = Game.Player("FalseSonBody"), merc = Game.Player("MercBody");
            // With NetworkServer.active false the revive runs as it would on a client, and no
            // grant may come from it. The finally puts server mode back, even if the revive
            // throws, so the later steps and tests run as host.
            NetworkServer.active = false;
            try { falseSon.currentNetworkUser.master.RespawnExtraLifeHealAndRevive(); }
            finally { NetworkServer.active = true; }
            Assert.False(Game.Has(falseSon, Ids.Biomass));

            // Both revives now run on the server. Only the False Son player gains Biomass, because
            // a Mercenary's own revive does not count.
            falseSon.currentNetworkUser.master.RespawnExtraLifeHealAndRevive();
            merc.currentNetworkUser.master.RespawnExtraLifeHealAndRevive();
            Assert.True(Game.Has(falseSon, Ids.Biomass));
            Assert.Empty(merc.userProfile.achievementsList);
        }

        [Fact]
        public void SecondBloomCountsAnAllyReviveForThatAllyOnTheTickItComesBack()
        {
            // Two players on the same body show that the grant goes only to the user whose master
            // comes back, not to every False Son player.
            LocalUser revived = Game.Player("FalseSonBody"), other = Game.Player("FalseSonBody");
            GameObject master = revived.currentNetworkUser.master.gameObject;
            // HealAndReviveLock is a private nested type of EquipmentSlot, so AccessTools.Inner
            // finds it by name. Adding it to this master makes that master the one with a revive
            // pending.
            master.AddComponent(AccessTools.Inner(typeof(EquipmentSlot), "HealAndReviveLock"));
            // The global physics step is saved so that the finally can restore it; otherwise every
            // later test would run with 0.6 second ticks.
            float step = Time.fixedDeltaTime;
            Time.fixedDeltaTime = 0.6f; // the lock's delay passes on the second tick
            try
            {
                // After the first tick only 0.6 seconds have passed, so the revive has not
                // happened and nothing is granted yet.
                master.SendMessage("FixedUpdate");
                Assert.False(Game.Has(revived, Ids.Biomass));
                master.SendMessage("FixedUpdate");
            }
            finally { Time.fixedDeltaTime = step; }
            Assert.True(Game.Has(revived, Ids.Biomass));
            Assert.Empty(other.userProfile.achievementsList);
        }

        /// <summary>
        /// Plays one run in this order: the run starts, which clears per-run progress, then the
        /// arena is won if asked, then the stage is entered, then the game ends with an ending
        /// whose cachedName is given.
        /// </summary>
        private static void PlayRun(bool beatArena, string stage, string ending)
        {
            Run.onRunStartGlobal(null);
            if (beatArena) ArenaMissionController.onBeatArena();
            Game.EnterStage(stage);
            Run.onServerGameOver(null, new GameEndingDef { cachedName = ending });
        }

        [Fact]
        public void AVoidRunGrantsAcridAndRex()
        {
            LocalUser acrid = Game.Player("CrocoBody"), rex = Game.Player("TreebotBody");
            // The arena, voidstage and VoidEnding all happen in one run, which grants both the
            // Acrid and the Rex achievement.
            PlayRun(true, "voidstage", "VoidEnding");
            Assert.True(Game.Has(acrid, Ids.Shackled));
            Assert.True(Game.Has(rex, Ids.LunarVoidRex));
        }

        [Fact]
        public void AVoidRunNeedsTheArenaTheLocusAndTheVoidEndingInOneRun()
        {
            LocalUser acrid = Game.Player("CrocoBody");
            // Each of these three runs lacks exactly one condition: the arena, the voidstage
            // visit, or the VoidEnding.
            PlayRun(false, "voidstage", "VoidEnding");
            PlayRun(true, "moon2", "VoidEnding");
            PlayRun(true, "voidstage", "MainEnding");

            // The arena and voidstage are done after the last run ended. The run start inside
            // PlayRun then clears them, so the VoidEnding that follows still finds them missing.
            ArenaMissionController.onBeatArena();
            Game.EnterStage("voidstage");
            PlayRun(false, "moon2", "VoidEnding");
            Assert.Empty(acrid.userProfile.achievementsList);
        }
    }
}
