// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye = true, isSniperTarget;
        public short indexInGroup;
        public DamageModifier damageModifier;
        internal static readonly List<HurtBox> live = new List<HurtBox>();
        public TeamIndex teamIndex => healthComponent && healthComponent.body ? healthComponent.body.teamIndex : TeamComponent.GetObjectTeam(healthComponent ? healthComponent.gameObject : null);
        internal float radius => healthComponent && healthComponent.body ? healthComponent.body.radius : 0.5f;
        void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        void OnDisable() { live.Remove(this); }
        /// <summary>
        /// Stub searches read this registry of enabled hurt boxes with living health, with no
        /// colliders or physics queries, where the game's searches go through physics.
        /// </summary>
        internal static IEnumerable<HurtBox> Targets() => live.ToArray().Where(h => h && h.isActiveAndEnabled && h.gameObject.activeInHierarchy && h.healthComponent && h.healthComponent.alive);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount = 1;
    }

    public class HitBox : MonoBehaviour
    {
        internal bool Contains(Vector3 point, float pad)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            Vector3 half = transform.lossyScale * 0.5f;
            return Mathf.Abs(local.x) <= Mathf.Abs(half.x) + pad && Mathf.Abs(local.y) <= Mathf.Abs(half.y) + pad && Mathf.Abs(local.z) <= Mathf.Abs(half.z) + pad;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
}
