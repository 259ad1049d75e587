/*
 * Static helper that teleports a body in front of a homing target and returns whether it moved. It
 * is allowed only while the body has the chaos mode buff, unless force is set.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Modules;

namespace ShadowTheHedgehog.SkillStates
{
    public static class ChaosModeHoming
    {
        public static bool TryTeleport(EntityState state, CharacterBody body, CharacterMotor motor, HurtBox target, bool force = false)
        {
            if (!body || !motor || !target || (!force && !body.HasBuff(Buffs.chaosModeBuff)))
            {
                return false;
            }

            // Lands chaosModeHomingStopDistance short of the target, along the horizontal line
            // from the body and at the target's height; if the target is almost straight above or
            // below, the body's forward is used instead.
            Vector3 delta = target.transform.position - body.footPosition;
            Vector3 displacement = delta;
            displacement.y = 0f;
            Vector3 trajectory = displacement.sqrMagnitude > 0.01f ? displacement.normalized : body.transform.forward;
            Vector3 position = target.transform.position - (trajectory * StaticValues.chaosModeHomingStopDistance);

            if (Assets.chaosControlEffect)
            {
                // Transmitted to other peers; one effect plays at the start and one at the landing
                // point.
                EffectManager.SpawnEffect(Assets.chaosControlEffect, new EffectData
                {
                    origin = body.corePosition,
                    rotation = Util.QuaternionSafeLookRotation(delta)
                }, true);
            }

            Util.PlaySound("Play_shadow_chaossnap", body.gameObject);
            TeleportHelper.TeleportBody(body, position, false);

            if (Assets.chaosControlEffect)
            {
                EffectManager.SpawnEffect(Assets.chaosControlEffect, new EffectData
                {
                    origin = position,
                    rotation = Util.QuaternionSafeLookRotation(delta)
                }, true);
            }

            return true;
        }
    }
}
