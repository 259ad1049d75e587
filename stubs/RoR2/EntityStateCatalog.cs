// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public static class EntityStateCatalog
    {
        static readonly List<Type> types = new List<Type>();
        public static IReadOnlyList<Type> stateTypes => types;
        internal static void Register(Type t) { if (t != null && !types.Contains(t)) types.Add(t); }
    }
}
