// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace RoR2
{
    public enum BodyIndex { None = -1 }
}
