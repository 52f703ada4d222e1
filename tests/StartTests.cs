/*
 * Tests what the plugin leaves in the game after loading. This covers skin unlockables and their
 * entries in UnlockableCatalog, achievement names that fall back to built-in text, and the
 * Anointed setting written into another plugin's config. Several tests read Game.Log, which
 * collects the plugin's log, for the messages written during boot. The two Anointed tests both
 * depend on the setting being true after boot, so the second test restores it in its finally.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using Xunit;

namespace ChallengingUnlocks.Tests
{
    /// <summary>What the plugin does when the loader starts it and the game boots.</summary>
    public class StartTests
    {
        private static SkinDef[] Skins(string bodyName) => BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex(bodyName));

        [Fact]
        public void SkinsAreLockedBehindTheirAchievements()
        {
            SkinDef[] merc = Skins("MercBody"), bandit = Skins("Bandit2Body");
            Assert.Contains("Locked 3 skins behind achievements.", Game.Log.ToString());
            Assert.Equal("Skins.Evrotor.EvrotorJudgementMerc", merc[0].unlockableDef.cachedName);
            // Both Mercenary skins share one unlockable, while Bandit's second skin gets none and
            // stays available.
            Assert.Same(merc[0].unlockableDef, merc[1].unlockableDef);
            Assert.Equal("Skins.Evrotor.EvrotorNoirBandit", bandit[0].unlockableDef.cachedName);
            Assert.Null(bandit[1].unlockableDef);

            // The how-to string joins the achievement's name and its description.
            string howTo = merc[0].unlockableDef.getHowToUnlockString();
            Assert.Contains("Mercenary: Returned", howTo);
            Assert.Contains("As Mercenary, survive The Judgement.", howTo);
        }

        [Fact]
        public void EveryUnlockableReachesTheGame()
        {
            Assert.NotEmpty(Plugin.Unlockables);
            // Each key is looked up under the "Skins.Evrotor." prefix, and the catalog must return
            // the same instance the plugin holds.
            foreach (var kv in Plugin.Unlockables)
                Assert.Same(kv.Value, UnlockableCatalog.GetUnlockableDef("Skins.Evrotor." + kv.Key));
        }

        [Fact]
        public void AchievementNamesFallBackToTheLiteralText()
        {
            const string token = "ACHIEVEMENT_EVROTORNOIRMERC_NAME";
            // With no translation for the token, GetString returns the plugin's English text. Once
            // the current language has an entry, that entry wins, and the finally removes it
            // again.
            Assert.Equal("Mercenary: No Witnesses", Language.GetString(token));
            Language.currentLanguage.stringsByToken[token] = "Mercenaire : Aucun témoin";
            try { Assert.Equal("Mercenaire : Aucun témoin", Language.GetString(token)); }
            finally { Language.currentLanguage.stringsByToken.Remove(token); }
        }

        /// <summary>
        /// Reads the setting through the loader's plugin registry by GUID, from the live config of
        /// the other plugin.
        /// </summary>
        private static ConfigEntry<bool> AnointedEntry() => (ConfigEntry<bool>)Chainloader.PluginInfos["com.Viliger.EnemiesReturns"].Instance.Config[new ConfigDefinition("Anointed", "Enable Anointed Skins")];

        [Fact]
        public void TheAnointedSettingIsWrittenIntoEnemiesReturns()
        {
            Assert.Contains("EnemiesReturns Anointed skins enabled.", Game.Log.ToString());
            Assert.True(AnointedEntry().Value);
            Assert.Contains("Enable Anointed Skins = True", File.ReadAllText(Game.AnointedFile));
        }

        [Fact]
        public void TheAnointedSettingIsWrittenOnlyWhenTheTwoDiffer()
        {
            var apply = AccessTools.Method(typeof(Plugin), "ApplyAnointedSetting");
            int logged = Game.Log.ToString().Length;
            DateTime written = File.GetLastWriteTimeUtc(Game.AnointedFile);
            // Both settings already agree, so Apply neither logs nor rewrites the file. The log
            // length and the file's write time stay the same.
            apply.Invoke(null, null);
            Assert.Equal(logged, Game.Log.ToString().Length);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Game.AnointedFile));

            // Turning the setting off makes the two differ, so Apply logs the change and writes
            // false. The finally sets it back to true and applies that.
            Plugin.AnointedEnabled.Value = false;
            try
            {
                apply.Invoke(null, null);
                Assert.EndsWith("EnemiesReturns Anointed skins disabled." + Environment.NewLine, Game.Log.ToString());
                Assert.False(AnointedEntry().Value);
            }
            finally { Plugin.AnointedEnabled.Value = true; apply.Invoke(null, null); }
        }
    }
}
