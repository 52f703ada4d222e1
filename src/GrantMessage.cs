/*
 * Carries a network instance id and an achievement id between peers through R2API networking, and
 * grants that achievement on whichever machine holds the matching local user. Serialize and
 * Deserialize must handle the two fields in the same order, and any exception thrown while
 * granting is logged instead of propagating.
 */
using System;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ChallengingUnlocks
{
    // Tells a client to grant an achievement to the local user with the given network id.
    internal class GrantMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId user;
        string id;

        /// <summary>
        /// Left empty so an instance can exist before Deserialize fills its fields.
        /// </summary>
        public GrantMessage()
        {
        }

        public GrantMessage(NetworkInstanceId user, string id)
        {
            this.user = user;
            this.id = id;
        }

        public void Serialize(NetworkWriter writer)
        {
            // The user id is written before the achievement id, and Deserialize reads them back in
            // that same order.
            writer.Write(user);
            writer.Write(id);
        }

        public void Deserialize(NetworkReader reader)
        {
            user = reader.ReadNetworkId();
            id = reader.ReadString();
        }

        public void OnReceived()
        {
            try
            {
                // Match the local user by its network id.
                foreach (LocalUser localUser in LocalUserManager.readOnlyLocalUsersList)
                {
                    var net = localUser.currentNetworkUser;
                    // Local users with no network user, or with a different id, are skipped
                    // because the message targets another player.
                    if (net == null || net.netId != user)
                    {
                        continue;
                    }

                    var def = AchievementManager.GetAchievementDef(id);
                    var manager = AchievementManager.GetUserAchievementManager(localUser);
                    // An unknown achievement id or a missing manager grants nothing, without
                    // raising an error.
                    if (def != null && manager != null)
                    {
                        manager.GrantAchievement(def);
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(e);
            }
        }
    }
}
