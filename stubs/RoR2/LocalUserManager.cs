// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.Achievements;

namespace RoR2
{
    public static class LocalUserManager
    {
        static readonly List<LocalUser> users = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = users.AsReadOnly();

        /// <summary>
        /// Unlike the game's AddUser, this takes no input player and creates a new profile when
        /// given null.
        /// </summary>
        public static LocalUser AddUser(UserProfile profile = null)
        {
            var user = new LocalUser { userProfile = profile ?? new UserProfile() };
            users.Add(user);
            user.userProfile.OnLogin();
            AchievementManager.Install(user);
            return user;
        }

        public static void RemoveUser(LocalUser user)
        {
            if (!users.Remove(user)) return;
            AchievementManager.Uninstall(user);
            if (user.hud) UnityEngine.Object.Destroy(user.hud.gameObject);
            user.userProfile.loggedIn = false;
        }
    }
}
