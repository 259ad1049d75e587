// Stand-in for Risk of Rain 2 (MonoMod hook classes): written from this mod's calls, not the library itself.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }
        /// <summary>
        /// In this stub, hooks run only when Run_TakeDamage is called, while the game's On hooks
        /// detour HealthComponent.TakeDamage itself, so every call to it passes through them.
        /// </summary>
        internal static void Run_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage body)
        {
            orig_TakeDamage chain = body;
            foreach (var h in hooks.ToArray()) { var inner = chain; var hk = h; chain = (s, d) => hk(inner, s, d); }
            chain(self, damageInfo);
        }
    }

    public static class GenericSkill
    {
        public delegate bool orig_ExecuteIfReady(global::RoR2.GenericSkill self);
        public delegate bool hook_ExecuteIfReady(orig_ExecuteIfReady orig, global::RoR2.GenericSkill self);
        static readonly List<hook_ExecuteIfReady> hooks = new List<hook_ExecuteIfReady>();
        public static event hook_ExecuteIfReady ExecuteIfReady { add => hooks.Add(value); remove => hooks.Remove(value); }
        internal static bool Run_ExecuteIfReady(global::RoR2.GenericSkill self, orig_ExecuteIfReady body)
        {
            orig_ExecuteIfReady chain = body;
            foreach (var h in hooks.ToArray()) { var inner = chain; var hk = h; chain = s => hk(inner, s); }
            return chain(self);
        }
    }

    public static class FootstepHandler
    {
        public delegate void orig_Footstep_string_GameObject(global::RoR2.FootstepHandler self, string childName, global::UnityEngine.GameObject footstepEffect);
        public delegate void hook_Footstep_string_GameObject(orig_Footstep_string_GameObject orig, global::RoR2.FootstepHandler self, string childName, global::UnityEngine.GameObject footstepEffect);
        static readonly List<hook_Footstep_string_GameObject> hooks = new List<hook_Footstep_string_GameObject>();
        public static event hook_Footstep_string_GameObject Footstep_string_GameObject { add => hooks.Add(value); remove => hooks.Remove(value); }
        internal static void Run(global::RoR2.FootstepHandler self, string childName, global::UnityEngine.GameObject effect, orig_Footstep_string_GameObject body)
        {
            orig_Footstep_string_GameObject chain = body;
            foreach (var h in hooks.ToArray()) { var inner = chain; var hk = h; chain = (s, c, e) => hk(inner, s, c, e); }
            chain(self, childName, effect);
        }
    }
}
