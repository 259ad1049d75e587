// Stand-in for R2API: written from this mod's calls, not the library itself.
using System;

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod = 1 }
    public enum VersionStrictness { EveryoneNeedSameModVersion = 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}
