// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace On.RoR2
{
    public static class UserProfile
    {
        public delegate void orig_OnLogin(global::RoR2.UserProfile self);
        public delegate void hook_OnLogin(orig_OnLogin orig, global::RoR2.UserProfile self);
        public static event hook_OnLogin OnLogin;

        internal static void RunOnLogin(global::RoR2.UserProfile self, orig_OnLogin body)
        {
            orig_OnLogin f = body;
            if (OnLogin != null)
                foreach (hook_OnLogin h in OnLogin.GetInvocationList()) { var inner = f; f = s => h(inner, s); }
            f(self);
        }
    }
}
