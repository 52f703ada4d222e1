// Small working replacement for the EnemiesReturns plugin, the hard dependency: a BepInEx plugin
// under its guid whose config holds "Enable Anointed Skins", and the Judgement ending's event.
using System;
using BepInEx;

namespace EnemiesReturns
{
    [BepInPlugin("com.Viliger.EnemiesReturns", "EnemiesReturns", "1.0.0")]
    public class EnemiesReturnsPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("Anointed", "Enable Anointed Skins", true, "Generates an Anointed skin for each survivor.");
        }
    }
}

namespace EnemiesReturns.ModdedEntityStates.Judgement.Mission
{
    public class Ending
    {
        /// <summary>Raised when Arraign, the Judgement's last boss, is defeated.</summary>
        public static Action onArraignDefeated;
    }
}
