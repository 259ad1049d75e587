// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;

namespace RoR2.HudOverlay
{
    public struct OverlayCreationParams
    {
        public GameObject prefab;
        public string childLocatorEntry;
    }

    public class OverlayController
    {
        public readonly GameObject owner;
        public readonly OverlayCreationParams creationParams;
        internal readonly Dictionary<HUD, GameObject> instances = new Dictionary<HUD, GameObject>();
        public event Action<OverlayController, GameObject> onInstanceAdded;

        internal OverlayController(GameObject owner, OverlayCreationParams p) { this.owner = owner; creationParams = p; }

        internal void Refresh(HUD hud)
        {
            bool wanted = owner && hud.targetBodyObject == owner;
            instances.TryGetValue(hud, out var inst);
            if (wanted && !inst && creationParams.prefab)
            {
                var parent = hud.FindChildDeep(creationParams.childLocatorEntry ?? "") ?? hud.mainContainer.transform;
                inst = UnityEngine.Object.Instantiate(creationParams.prefab, parent);
                instances[hud] = inst;
                onInstanceAdded?.Invoke(this, inst);
            }
            else if (!wanted && inst) Remove(hud, inst);
        }

        internal void Remove(HUD hud, GameObject inst)
        {
            instances.Remove(hud);
            UnityEngine.Object.Destroy(inst);
        }
    }

    public static class HudOverlayManager
    {
        static readonly List<OverlayController> controllers = new List<OverlayController>();

        public static OverlayController AddOverlay(GameObject owner, OverlayCreationParams creationParams)
        {
            var c = new OverlayController(owner, creationParams);
            controllers.Add(c);
            return c;
        }

        public static void RemoveOverlay(OverlayController controller)
        {
            if (controller == null || !controllers.Remove(controller)) return;
            foreach (var kv in new List<KeyValuePair<HUD, GameObject>>(controller.instances)) controller.Remove(kv.Key, kv.Value);
        }

        internal static void Refresh(HUD hud)
        {
            foreach (var c in controllers.ToArray()) if (!c.owner) RemoveOverlay(c); else c.Refresh(hud);
        }
    }
}
