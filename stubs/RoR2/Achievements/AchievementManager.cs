// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2.Achievements
{
    public static class AchievementManager
    {
        static List<AchievementDef> defs;
        static readonly Dictionary<LocalUser, Dictionary<string, BaseAchievement>> installed = new Dictionary<LocalUser, Dictionary<string, BaseAchievement>>();

        public static IReadOnlyList<AchievementDef> allAchievementDefs { get { if (defs == null) CollectAchievementDefs(); return defs; } }

        public static void CollectAchievementDefs()
        {
            defs = new List<AchievementDef>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch { continue; }
                foreach (var t in types)
                {
                    if (t.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(t)) continue;
                    var a = t.GetCustomAttribute<RegisterAchievementAttribute>(false);
                    if (a == null || defs.Any(d => d.identifier == a.identifier)) continue;
                    defs.Add(new AchievementDef
                    {
                        identifier = a.identifier, unlockableRewardIdentifier = a.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = a.prerequisiteAchievementIdentifier,
                        lunarCoinReward = a.lunarCoinReward, type = t, serverTrackerType = a.serverTrackerType
                    });
                }
            }
        }

        public static AchievementDef GetAchievementDef(string identifier) => allAchievementDefs.FirstOrDefault(d => d.identifier == identifier);

        internal static void Install(LocalUser user)
        {
            var d = installed[user] = new Dictionary<string, BaseAchievement>();
            var p = user.userProfile;
            foreach (var def in allAchievementDefs)
            {
                if (p.HasAchievement(def.identifier)) continue;
                if (!string.IsNullOrEmpty(def.prerequisiteAchievementIdentifier) && !p.HasAchievement(def.prerequisiteAchievementIdentifier)) continue;
                var a = (BaseAchievement)Activator.CreateInstance(def.type, true);
                a.achievementDef = def; a.localUser = user; a.userProfile = p;
                d[def.identifier] = a;
                a.OnInstall();
            }
            var runner = new GameObject("AchievementTracker");
            runner.AddComponent<UserAchievementTracker>().user = user;
            user.achievementTracker = runner;
        }

        internal static void Uninstall(LocalUser user)
        {
            if (!installed.TryGetValue(user, out var d)) return;
            installed.Remove(user);
            foreach (var a in d.Values.ToList()) a.OnUninstall();
            if (user.achievementTracker) UnityEngine.Object.Destroy(user.achievementTracker);
        }

        internal static void Poll(LocalUser user)
        {
            if (installed.TryGetValue(user, out var d)) foreach (var a in d.Values.ToList()) a.UpdateBodyRequirement();
        }

        internal static void OnAchievementAdded(UserProfile profile, string identifier)
        {
            foreach (var user in installed.Keys.ToList())
            {
                if (user.userProfile != profile) continue;
                var d = installed[user];
                if (d.TryGetValue(identifier, out var a)) { d.Remove(identifier); a.OnUninstall(); }
                RoR2.UI.AchievementNotificationPanel.Show(user, GetAchievementDef(identifier));
            }
        }

        class UserAchievementTracker : MonoBehaviour
        {
            [NonSerialized] public LocalUser user;
            /// <summary>
            /// This rechecks every installed achievement's body requirement on each physics step,
            /// whereas RoR2's achievements react when the local user's body changes.
            /// </summary>
            void FixedUpdate() { if (user != null) Poll(user); }
        }
    }
}
