// Plain stand-in for the game's achievements, users and profiles (RoR2, RoR2.Achievements,
// RoR2.Stats): every RegisterAchievement class becomes an AchievementDef at boot, a signed-in
// local user gets each achievement installed, and a grant records it on the profile and gives its
// unlockable. Not the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;
using RoR2.Stats;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly Type serverTrackerType;

        /// <summary>
        /// lunarCoinReward is taken but not kept, unlike the game's attribute, which stores it.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public class AchievementDef
    {
        public string identifier;
        public string unlockableRewardIdentifier;
        public string prerequisiteAchievementIdentifier;
        public string[] childAchievementIdentifiers = new string[0];
        public Type type;
        public Type serverTrackerType;
        public Sprite achievedIcon;

        public void SetAchievedIcon(Sprite icon) => achievedIcon = icon;
    }

    public static class AchievementManager
    {
        internal static readonly List<AchievementDef> achievementDefs = new List<AchievementDef>();
        private static readonly Dictionary<LocalUser, UserAchievementManager> userManagers = new Dictionary<LocalUser, UserAchievementManager>();

        public static AchievementDef GetAchievementDef(string identifier) => achievementDefs.Find(d => d.identifier == identifier);
        public static AchievementDef GetAchievementDefFromUnlockable(string unlockableName) => achievementDefs.Find(d => d.unlockableRewardIdentifier == unlockableName);
        public static UserAchievementManager GetUserAchievementManager(LocalUser user) => userManagers.TryGetValue(user, out UserAchievementManager m) ? m : null;

        internal static void AddUser(LocalUser user) => userManagers[user] = new UserAchievementManager(user);

        /// <summary>Every class with RegisterAchievement, in the game and in what builds on it; each
        /// prerequisite then lists the achievement among its children.</summary>
        internal static void CollectAchievementDefs()
        {
            Assembly game = typeof(AchievementDef).Assembly;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || a != game && !a.GetReferencedAssemblies().Any(n => n.Name == game.GetName().Name)) continue;
                foreach (Type t in a.GetTypes())
                {
                    var reg = t.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (reg == null) continue;
                    achievementDefs.Add(new AchievementDef
                    {
                        identifier = reg.identifier,
                        unlockableRewardIdentifier = reg.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = reg.prerequisiteAchievementIdentifier,
                        type = t,
                        serverTrackerType = reg.serverTrackerType,
                    });
                }
            }
            foreach (AchievementDef def in achievementDefs)
            {
                AchievementDef parent = GetAchievementDef(def.prerequisiteAchievementIdentifier);
                if (parent != null) parent.childAchievementIdentifiers = parent.childAchievementIdentifiers.Append(def.identifier).ToArray();
            }
        }
    }

    public class UserAchievementManager
    {
        internal readonly LocalUser localUser;

        /// <summary>Installs one instance of each achievement for the user.</summary>
        internal UserAchievementManager(LocalUser localUser)
        {
            this.localUser = localUser;
            foreach (AchievementDef def in AchievementManager.achievementDefs)
            {
                var achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.owner = this;
                achievement.achievementDef = def;
                achievement.OnInstall();
            }
        }

        /// <summary>Each achievement is granted once: recorded on the profile, which gets its unlockable.</summary>
        public void GrantAchievement(AchievementDef achievementDef)
        {
            UserProfile profile = localUser.userProfile;
            if (profile.achievementsList.Contains(achievementDef.identifier)) return;
            profile.achievementsList.Add(achievementDef.identifier);
            UnlockableDef reward = UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier);
            if (reward != null) profile.GrantUnlockable(reward);
        }
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsers.AsReadOnly();

        /// <summary>The host part signs a user in: with a network user and a master, and its
        /// achievements installed.</summary>
        public static LocalUser AddUser(UserProfile userProfile)
        {
            var user = new LocalUser { userProfile = userProfile, currentNetworkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>() };
            user.currentNetworkUser.master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            localUsers.Add(user);
            AchievementManager.AddUser(user);
            return user;
        }
    }

    public class UserProfile
    {
        public static Action<UserProfile, UnlockableDef> onUnlockableGranted;
        public string fileName;
        public readonly StatSheet statSheet = new StatSheet();
        public readonly List<string> achievementsList = new List<string>();

        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (statSheet.unlockables.Contains(unlockableDef)) return;
            statSheet.unlockables.Add(unlockableDef);
            onUnlockableGranted?.Invoke(this, unlockableDef);
        }
    }
}

namespace RoR2.Stats
{
    public class StatSheet
    {
        internal readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public int GetUnlockableCount() => unlockables.Count;
        public UnlockableDef GetUnlockable(int index) => unlockables[index];
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        internal UserAchievementManager owner;
        internal AchievementDef achievementDef;
        private BaseServerAchievement serverTracker;
        private BodyIndex requiredBodyIndex = BodyIndex.None;
        private bool meetsBodyRequirement;

        public UserProfile userProfile => owner.localUser.userProfile;
        private NetworkUser networkUser => owner.localUser.currentNetworkUser;

        /// <summary>With a required body set, the achievement hears when the user's body becomes
        /// that body and when it leaves it.</summary>
        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex == BodyIndex.None) return;
            CharacterBody.onBodyStartGlobal += OnBodyStart;
            CharacterBody body = networkUser.GetCurrentBody();
            if (body != null) OnBodyStart(body);
        }

        public virtual void OnUninstall() => CharacterBody.onBodyStartGlobal -= OnBodyStart;

        protected virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        protected virtual void OnBodyRequirementMet() { }
        protected virtual void OnBodyRequirementBroken() { }

        private void OnBodyStart(CharacterBody body)
        {
            if (body.master != networkUser.master || (body.bodyIndex == requiredBodyIndex) == meetsBodyRequirement) return;
            meetsBodyRequirement = !meetsBodyRequirement;
            if (meetsBodyRequirement) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        /// <summary>Starts, or stops, the achievement's server tracker for the user's network user.</summary>
        public void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack && serverTracker == null && achievementDef.serverTrackerType != null)
            {
                serverTracker = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType);
                serverTracker.achievementDef = achievementDef;
                serverTracker.networkUser = networkUser;
                serverTracker.OnInstall();
            }
            else if (!shouldTrack && serverTracker != null)
            {
                serverTracker.OnUninstall();
                serverTracker = null;
            }
        }

        public void Grant() => owner.GrantAchievement(achievementDef);
    }

    // Two of the game's own achievements: one that the plugin names as a prerequisite, and the
    // unlock of a survivor.
    [RegisterAchievement("UnlockFalseSon", "Characters.FalseSon", null, 10, null)]
    public class UnlockFalseSonAchievement : BaseAchievement { }
    [RegisterAchievement("UnlockMercenary", "Characters.Mercenary", null, 10, null)]
    public class UnlockMercenaryAchievement : BaseAchievement { }

    /// <summary>An achievement kind whose progress the game decides itself.</summary>
    public abstract class BasePerSurvivorDecompileAchievement : BaseAchievement { }

    public abstract class BaseServerAchievement
    {
        public AchievementDef achievementDef;
        public NetworkUser networkUser;

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }

        /// <summary>Reaches the achievement manager of the local user that owns the network user.</summary>
        public void Grant()
        {
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
                if (user.currentNetworkUser == networkUser) AchievementManager.GetUserAchievementManager(user).GrantAchievement(achievementDef);
        }
    }
}
