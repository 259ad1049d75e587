/*
 * Logs the milliseconds since the previous Mark call and since the class was first used, then
 * restarts the step timer for the next Mark.
 */
using System.Diagnostics;
using UnityEngine;

namespace ShadowTheHedgehog.Modules {
    internal static class LoadTimer {
        static readonly Stopwatch total = Stopwatch.StartNew();
        static readonly Stopwatch step = Stopwatch.StartNew();

        internal static void Mark(string name) {
            UnityEngine.Debug.Log("[Shadow load] " + name + ": " + step.ElapsedMilliseconds + " ms (total " + total.ElapsedMilliseconds + " ms)");
            step.Restart();
        }
    }
}
