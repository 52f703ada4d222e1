using ChallengingUnlocks.Example;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChallengingUnlocks.Tests
{
    /// <summary>
    /// Boots the plugin once for the whole run, through the example's host part, with its settings
    /// in a fresh temporary folder. What the plugin logs is kept in Log.
    /// </summary>
    internal static class Game
    {
        internal static readonly StringWriter Log = new StringWriter();
        internal static readonly string ConfigPath = Directory.CreateTempSubdirectory("challengingunlocks").FullName;
        internal static readonly string AnointedFile = Path.Combine(ConfigPath, "com.Viliger.EnemiesReturns.cfg");

        static Game()
        {
            // A user turned Anointed skins on in this plugin's settings, and off in EnemiesReturns'.
            File.WriteAllText(Path.Combine(ConfigPath, Plugin.Guid + ".cfg"), "[EnemiesReturns]\nEnable Anointed Skins = true\n");
            File.WriteAllText(AnointedFile, "[Anointed]\nEnable Anointed Skins = false\n");
            Console.SetOut(Log);
            Host.Start(ConfigPath);
        }

        /// <summary>Signs a new local user in, playing the named body.</summary>
        internal static LocalUser Player(string bodyName)
        {
            if (BodyCatalog.FindBodyIndex(bodyName) == BodyIndex.None) BodyCatalog.AddBody(bodyName);
            LocalUser user = LocalUserManager.AddUser(new UserProfile { fileName = "player" + LocalUserManager.readOnlyLocalUsersList.Count });
            user.currentNetworkUser.master.SpawnBody(bodyName);
            return user;
        }

        /// <summary>The server begins a stage of the named scene.</summary>
        internal static void EnterStage(string sceneName)
        {
            SceneCatalog.mostRecentSceneDef = new SceneDef { cachedName = sceneName };
            Stage stage = new GameObject(sceneName).AddComponent<Stage>();
            stage.sceneDef = SceneCatalog.mostRecentSceneDef;
            Stage.onServerStageBegin(stage);
        }

        internal static bool Has(LocalUser user, string achievementId) =>
            user.userProfile.achievementsList.Contains(achievementId)
            && Enumerable.Range(0, user.userProfile.statSheet.GetUnlockableCount())
                .Any(i => user.userProfile.statSheet.GetUnlockable(i).cachedName == "Skins.Evrotor." + achievementId);
    }
}
