// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.HudOverlay;
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        static readonly List<HUD> instances = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = instances.AsReadOnly();

        public LocalUser localUser;
        public GameObject targetBodyObject;
        public GameObject mainContainer;
        public SkillIcon[] skillIcons = new SkillIcon[0];

        /// <summary>
        /// The game builds its HUD from a prefab; here only a main container, a crosshair-extras
        /// node and four skill icons with hidden cooldown text exist.
        /// </summary>
        public static HUD Create(LocalUser user)
        {
            var root = new GameObject("HUD", typeof(RectTransform));
            var main = Child(root, "MainContainer");
            Child(main, "CrosshairExtras");
            var icons = new SkillIcon[4];
            for (int i = 0; i < 4; i++)
            {
                var iconObj = Child(main, "Skill" + (i + 1));
                var text = Child(iconObj, "CooldownText");
                text.SetActive(false);
                icons[i] = iconObj.AddComponent<SkillIcon>();
                icons[i].cooldownText = text.AddComponent<TextMeshProUGUI>();
            }
            var hud = root.AddComponent<HUD>();
            hud.localUser = user;
            hud.mainContainer = main;
            hud.skillIcons = icons;
            return hud;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        internal Transform FindChildDeep(string name) => Find(transform, name);
        static Transform Find(Transform t, string name)
        {
            if (t.name == name) return t;
            for (int i = 0; i < t.childCount; i++) { var r = Find(t.GetChild(i), name); if (r) return r; }
            return null;
        }

        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);

        void Update()
        {
            var locator = targetBodyObject ? targetBodyObject.GetComponent<SkillLocator>() : null;
            var skills = locator ? new[] { locator.primary, locator.secondary, locator.utility, locator.special } : new GenericSkill[4];
            for (int i = 0; i < skillIcons.Length && i < 4; i++) if (skillIcons[i]) skillIcons[i].targetSkill = skills[i];
            HudOverlayManager.Refresh(this);
        }
    }
}
