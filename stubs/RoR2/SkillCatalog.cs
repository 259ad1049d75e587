// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using RoR2.Skills;

namespace RoR2
{
    public static class SkillCatalog
    {
        static readonly List<SkillDef> skills = new List<SkillDef>();
        static readonly List<SkillFamily> families = new List<SkillFamily>();
        internal static void Register(SkillDef def)
        {
            if (!def || skills.Contains(def)) return;
            def.skillIndex = skills.Count;
            skills.Add(def);
        }
        internal static void Register(SkillFamily family) { if (family && !families.Contains(family)) families.Add(family); }
        public static SkillDef GetSkillDef(int skillDefIndex) => skillDefIndex >= 0 && skillDefIndex < skills.Count ? skills[skillDefIndex] : null;
    }
}
