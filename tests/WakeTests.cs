/*
 * Tests the wake event's success hook. WakeSucceeds builds a WakeController, sets its private
 * sacrificesKilled count and reports success. A perfect wake grants the Void Fiend player. A
 * killed sacrifice, a grant message addressed to an unknown network id, or a success with only a
 * Mercenary present grants nothing.
 */
using HarmonyLib;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ChallengingUnlocks.Tests
{
    /// <summary>Void Fiend's decompiled skin: the wake event ends with no sacrifice killed.</summary>
    public class WakeTests
    {
        private static void WakeSucceeds(int sacrificesKilled)
        {
            WakeController wake = new GameObject("Wake").AddComponent<WakeController>();
            Traverse.Create(wake).Field("sacrificesKilled").SetValue(sacrificesKilled);
            wake.OnEventSuccess();
        }

        [Fact]
        public void APerfectWakeGrantsTheVoidFiendPlayer()
        {
            LocalUser fiend = Game.Player("VoidSurvivorBody");
            WakeSucceeds(0);
            Assert.True(Game.Has(fiend, Ids.MechaFiend));
        }

        [Fact]
        public void NothingIsGrantedForAKilledSacrificeAnotherBodyOrAnUnknownUser()
        {
            LocalUser fiend = Game.Player("VoidSurvivorBody");
            WakeSucceeds(1);
            Assert.Empty(fiend.userProfile.achievementsList);

            // No user here has uint.MaxValue as its id, so the message reaches no profile.
            new GrantMessage(new NetworkInstanceId(uint.MaxValue), Ids.MechaFiend).Send(NetworkDestination.Clients);
            Assert.Empty(fiend.userProfile.achievementsList);

            LocalUser merc = Game.Player("MercBody");
            WakeSucceeds(0);
            Assert.Empty(merc.userProfile.achievementsList);
        }
    }
}
