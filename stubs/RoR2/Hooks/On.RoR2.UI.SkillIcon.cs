// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace On.RoR2.UI
{
    public static class SkillIcon
    {
        public delegate void orig_LateUpdate(global::RoR2.UI.SkillIcon self);
        public delegate void hook_LateUpdate(orig_LateUpdate orig, global::RoR2.UI.SkillIcon self);
        public static event hook_LateUpdate LateUpdate;

        internal static void RunLateUpdate(global::RoR2.UI.SkillIcon self, orig_LateUpdate body)
        {
            orig_LateUpdate f = body;
            if (LateUpdate != null)
                foreach (hook_LateUpdate h in LateUpdate.GetInvocationList()) { var inner = f; f = s => h(inner, s); }
            f(self);
        }
    }
}
