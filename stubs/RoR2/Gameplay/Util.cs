// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        public static readonly List<(string soundString, GameObject gameObject)> playedSounds = new List<(string, GameObject)>();
        /// <summary>
        /// The sound is only recorded in playedSounds, not posted to the audio engine as in the
        /// game, and the returned number is the list count.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            playedSounds.Add((soundString, gameObject));
            return (uint)playedSounds.Count;
        }
        /// <summary>
        /// effectOriginMaster is ignored, so luck never rerolls the roll as it does in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            return Random.Range(0f, 100f) < percentChance;
        }
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject && HasEffectiveAuthority(gameObject.GetComponent<NetworkIdentity>());
        public static bool HasEffectiveAuthority(NetworkIdentity networkIdentity) => !networkIdentity || networkIdentity.hasAuthority || NetworkServer.active;
        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkServer.active ? NetworkServer.FindLocalObject(networkInstanceId) : ClientScene.FindLocalObject(networkInstanceId);
        /// <summary>
        /// removeDots and removeNearbyProjectiles are ignored here, unlike the game's version.
        /// </summary>
        public static void CleanseBody(CharacterBody characterBody, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs, bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            if (!characterBody) return;
            foreach (var def in characterBody.activeBuffs)
            {
                bool remove = def.isCooldown ? removeCooldownBuffs : def.isDebuff ? removeDebuffs : removeBuffs;
                if (!remove) continue;
                characterBody.ClearTimedBuffs(def);
                characterBody.SetBuffCount(def, 0);
            }
            if (removeStun)
            {
                var m = EntityStateMachine.FindByCustomName(characterBody.gameObject, "Body");
                if (m && m.state is EntityStates.StunState) m.SetNextStateToMain();
            }
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => (LayerMask)(intVal >= 0 ? 1 << intVal : 0);
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex debris = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        public static class CommonMasks
        {
            public static readonly LayerMask bullet = (LayerMask)((1 << 11) | (1 << 15));
        }
    }
}
