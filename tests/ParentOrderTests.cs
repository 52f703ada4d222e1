/*
 * Tests that ParentOrder makes each skin achievement a child of the achievement that unlocks its
 * survivor. This is checked at boot and again when Apply runs after the survivor's unlockable has
 * changed. AssertPlacedUnder checks three links that must agree: the prerequisite id, one entry in
 * the parent's child list, and a later place in the sorted panel order.
 */
using HarmonyLib;
using RoR2;
using RoR2.UI;
using Xunit;

namespace ChallengingUnlocks.Tests
{
    /// <summary>Skin achievements are placed under the achievement that unlocks their body's survivor.</summary>
    public class ParentOrderTests
    {
        private static readonly string[] MercAchievements = { "EvrotorNoirMerc", "EvrotorJudgementMerc" };

        private static void AssertPlacedUnder(string parentId)
        {
            List<string> order = AchievementListPanelController.sortedAchievementIdentifiers;
            foreach (string id in MercAchievements)
            {
                Assert.Equal(parentId, AchievementManager.GetAchievementDef(id).prerequisiteAchievementIdentifier);
                // Assert.Single with the id as a filter needs the parent to list the id exactly
                // once, so running Apply again must not add a duplicate.
                Assert.Single(AchievementManager.GetAchievementDef(parentId).childAchievementIdentifiers, id);
                Assert.True(order.IndexOf(id) > order.IndexOf(parentId));
            }
        }

        [Fact]
        public void MercenarySkinAchievementsArePlacedUnderMercenarysUnlock()
        {
            Assert.Contains("Placed 2 skin achievement(s) under their character's unlock.", Game.Log.ToString());
            AssertPlacedUnder("UnlockMercenary");
        }

        [Fact]
        public void AchievementsLeaveTheirOldParentAndStayPutWhenTheSurvivorHasNoUnlock()
        {
            // Apply is private and static, so it is found by reflection and invoked with a null
            // target.
            var apply = AccessTools.Method(typeof(ParentOrder), "Apply");
            SurvivorDef merc = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab("MercBody"));
            UnlockableDef mercUnlock = merc.unlockableDef;
            try
            {
                // Pointing Mercenary's unlockable at False Son's character unlock moves both
                // achievements under UnlockFalseSon and takes them out of UnlockMercenary's
                // children.
                merc.unlockableDef = new UnlockableDef { cachedName = "Characters.FalseSon" };
                apply.Invoke(null, null);
                AssertPlacedUnder("UnlockFalseSon");
                Assert.DoesNotContain(AchievementManager.GetAchievementDef("UnlockMercenary").childAchievementIdentifiers, MercAchievements.Contains);

                // With no unlockable there is no parent to find, so the achievements stay where
                // the previous Apply placed them.
                merc.unlockableDef = null;
                apply.Invoke(null, null);
                AssertPlacedUnder("UnlockFalseSon");
            }
            finally { merc.unlockableDef = mercUnlock; apply.Invoke(null, null); }
        }
    }
}
