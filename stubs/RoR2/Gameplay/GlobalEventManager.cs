// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using UnityEngine;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager _instance;
        public static GlobalEventManager instance
        {
            get
            {
                if (!_instance) { var go = new GameObject("GlobalEventManager"); DontDestroyOnLoad(go); _instance = go.AddComponent<GlobalEventManager>(); }
                return _instance;
            }
        }
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageInfo, GameObject> onHitEnemyServer, onHitAllServer;
        public static void ServerDamageDealt(DamageReport damageReport) => onServerDamageDealt?.Invoke(damageReport);
        public void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathGlobal?.Invoke(damageReport);
        /// <summary>
        /// Raises onHitEnemyServer only when procCoefficient is above zero, and runs none of the
        /// on-hit item effects that the game's OnHitEnemy applies.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { if (damageInfo.procCoefficient > 0f) onHitEnemyServer?.Invoke(damageInfo, victim); }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => onHitAllServer?.Invoke(damageInfo, hitObject);
    }
}
