// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }

    public class DifficultyDef
    {
        public float scalingValue;
        public DifficultyDef(float scalingValue) { this.scalingValue = scalingValue; }
    }

    public static class DifficultyCatalog
    {
        static readonly DifficultyDef[] defs = { new DifficultyDef(1f), new DifficultyDef(2f), new DifficultyDef(3f) };
        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }
}
