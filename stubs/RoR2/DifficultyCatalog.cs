// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }

    public class DifficultyDef
    {
        public float scalingValue;
        public string nameToken;
        public bool countsAsHardMode;
        public DifficultyDef(float scalingValue, string nameToken, bool countsAsHardMode) { this.scalingValue = scalingValue; this.nameToken = nameToken; this.countsAsHardMode = countsAsHardMode; }
    }

    public static class DifficultyCatalog
    {
        static readonly DifficultyDef[] defs = { new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", false), new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", false), new DifficultyDef(3f, "DIFFICULTY_HARD_NAME", true) };
        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }
}
