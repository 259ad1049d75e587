// Stand-in for R2API: written from this mod's calls, not the library itself.
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float armorAdd, damageMultAdd, moveSpeedMultAdd, attackSpeedMultAdd, attackSpeedReductionMultAdd, moveSpeedReductionMultAdd;
            public float curseTotalMult = 1f;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// This only gathers the handlers' values, whereas R2API applies them to the body inside
        /// RecalculateStats.
        /// </summary>
        public static StatHookEventArgs Apply(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}
