// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public class AchievementNotificationPanel : MonoBehaviour
    {
        public static readonly List<AchievementNotificationPanel> instancesList = new List<AchievementNotificationPanel>();
        public AchievementDef achievementDef;
        public float lifetime = 5f;
        float age;

        /// <summary>
        /// Makes an empty panel that deletes itself after lifetime seconds, where the game's panel
        /// shows the achievement's icon and name.
        /// </summary>
        internal static void Show(LocalUser user, AchievementDef def)
        {
            if (user == null || !user.hud || !user.hud.mainContainer || def == null) return;
            var go = new GameObject("AchievementNotificationPanel", typeof(RectTransform));
            go.transform.SetParent(user.hud.mainContainer.transform, false);
            go.AddComponent<AchievementNotificationPanel>().achievementDef = def;
        }

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        void Update() { age += Time.deltaTime; if (age >= lifetime) Destroy(gameObject); }
    }
}
