using BepInEx;
using BepInEx.Bootstrap;
using EnemiesReturns;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ChallengingUnlocks.Example
{
    /// <summary>
    /// The host's part, as the game and its plugin loader do it: the game's catalog gets a few
    /// bodies with skins and Mercenary's survivor, the loader starts EnemiesReturns and then this plugin, and the game boots.
    /// </summary>
    public static class Host
    {
        public static void Start(string configPath)
        {
            Paths.ConfigPath = configPath;
            NetworkServer.active = true;
            BodyCatalog.AddBody("MercBody", Skin("ORBITAL_SKIN_HONOR_NAME"), Skin("ORBITAL_SKIN_MALICE_NAME"));
            BodyCatalog.AddBody("Bandit2Body", Skin("BIGBADPIGEON_SKIN_NOIRBANDIT_NAME"), Skin("SKIN_BANDIT2_DEFAULT"));
            SurvivorCatalog.survivorDefs.Add(new SurvivorDef { bodyPrefab = BodyCatalog.FindBodyPrefab("MercBody"), unlockableDef = new UnlockableDef { cachedName = "Characters.Mercenary" } });
            Chainloader.Start(new GameObject("BepInEx_Manager"), typeof(Plugin), typeof(EnemiesReturnsPlugin));
            RoR2Application.Boot();
        }

        private static SkinDef Skin(string nameToken)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.nameToken = nameToken;
            skin.icon = new Sprite();
            return skin;
        }
    }
}
