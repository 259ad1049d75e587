// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using UnityEngine;

namespace RoR2
{
    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public float difficultyCoefficient = 1f;
        float runStopwatch;
        bool isGameOverServer;

        public static Run Begin(DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            if (instance) instance.EndRun(false);
            var run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = difficulty;
            instance = run;
            return run;
        }

        void FixedUpdate()
        {
            if (isGameOverServer) return;
            runStopwatch += Time.fixedDeltaTime;
            var def = DifficultyCatalog.GetDifficultyDef(selectedDifficulty);
            // Here only elapsed time and difficulty scaling raise the coefficient, while the
            // game's coefficient also grows with player count and stages cleared.
            difficultyCoefficient = 1f + 0.0506f * (def != null ? def.scalingValue : 1f) * runStopwatch / 60f;
        }

        public void EndRun(bool won, bool obliterated = false)
        {
            if (isGameOverServer) return;
            isGameOverServer = true;
            var report = new RunReport { gameEnding = obliterated ? GameEndingDef.obliteration : won ? GameEndingDef.win : GameEndingDef.loss };
            onClientGameOverGlobal?.Invoke(this, report);
            if (instance == this) instance = null;
            Destroy(gameObject);
        }
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
        public string cachedName;
        internal static readonly GameEndingDef win = Make("MainEnding", true), loss = Make("StandardLoss", false), obliteration = Make("ObliterationEnding", false);
        static GameEndingDef Make(string n, bool isWin) { var d = CreateInstance<GameEndingDef>(); d.name = d.cachedName = n; d.isWin = isWin; return d; }
    }
}
