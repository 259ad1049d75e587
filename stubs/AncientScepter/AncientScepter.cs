// Stand-in for AncientScepter: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
    public abstract class ItemBase<T> where T : ItemBase<T>, new()
    {
        public static T instance = new T();
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        public readonly List<(SkillDef replacement, string bodyName, SkillDef target)> scepterSkills = new List<(SkillDef, string, SkillDef)>();

        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillDef targetDef)
        {
            if (!replacingDef || !targetDef || ReplacementFor(targetBodyName, targetDef)) return false;
            scepterSkills.Add((replacingDef, targetBodyName, targetDef));
            return true;
        }

        SkillDef ReplacementFor(string bodyName, SkillDef def)
        {
            foreach (var s in scepterSkills) if (s.bodyName == bodyName && s.target == def) return s.replacement;
            return null;
        }

        public SkillDef ReplacementFor(CharacterBody body, SkillDef def)
        {
            foreach (var s in scepterSkills) if (s.target == def && body.bodyIndex != BodyIndex.None && BodyCatalog.FindBodyIndex(s.bodyName) == body.bodyIndex) return s.replacement;
            return null;
        }

        public void SetHeld(CharacterBody body, bool held)
        {
            ScepterHolder holder = body.GetComponent<ScepterHolder>();
            if (held && !holder) body.gameObject.AddComponent<ScepterHolder>().Refresh();
            else if (!held && holder) { holder.Release(); Object.Destroy(holder); }
        }
    }

    public class ScepterHolder : MonoBehaviour
    {
        readonly Dictionary<GenericSkill, SkillDef> applied = new Dictionary<GenericSkill, SkillDef>();

        void FixedUpdate() => Refresh();

        public void Refresh()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            foreach (GenericSkill slot in GetComponents<GenericSkill>())
            {
                SkillDef want = AncientScepterItem.instance.ReplacementFor(body, slot.GetSkillDefWithout(this));
                applied.TryGetValue(slot, out SkillDef have);
                if (want == have) continue;
                if (have) slot.UnsetSkillOverride(this, have, GenericSkill.SkillOverridePriority.Replacement);
                if (want) slot.SetSkillOverride(this, want, GenericSkill.SkillOverridePriority.Replacement);
                applied[slot] = want;
            }
        }

        public void Release()
        {
            foreach (var kv in applied) if (kv.Key && kv.Value) kv.Key.UnsetSkillOverride(this, kv.Value, GenericSkill.SkillOverridePriority.Replacement);
            applied.Clear();
        }
    }
}
