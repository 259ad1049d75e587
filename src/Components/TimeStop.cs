/*
 * Freezes enemies near a point: on the server it spawns the networked wave effect sized to the
 * radius, collects enemy hurt boxes in the sphere and gives each distinct living body other than
 * the attacker the time stop debuff and, where allowed, a stun, both for the given duration.
 */
using ShadowTheHedgehog.Modules;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    // Gives every living enemy in a radius around an origin the time stop
    // debuff and stuns those that can be stunned, server side (AoE).

    public static class TimeStop
    {
        public static void StopTimeAround(CharacterBody attacker, Vector3 origin, float radius, float duration)
        {
            // Nothing happens on clients or without an attacker.
            if (!UnityEngine.Networking.NetworkServer.active || !attacker) return;
            if (Assets.timeStopWaveEffect)
                EffectManager.SpawnEffect(Assets.timeStopWaveEffect, new EffectData { origin = origin, scale = radius }, true);

            // An attacker with no team component is treated as a player, so the player team's
            // enemies are searched.
            var team = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player;
            var search = new SphereSearch { origin = origin, radius = radius, mask = LayerIndex.entityPrecise.mask, queryTriggerInteraction = QueryTriggerInteraction.UseGlobal };
            var hurtBoxes = new List<HurtBox>();
            // Distinct-entity filtering leaves one hurt box per body, so no body gets the debuff
            // twice from one call.
            search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(team)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(hurtBoxes);
            foreach (var hurtBox in hurtBoxes)
            {
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) continue;
                var body = hurtBox.healthComponent.body;
                if (!body || body == attacker) continue;
                body.AddTimedBuff(Buffs.timeStopDebuff, duration);
                // stun too
                var setStateOnHurt = body.GetComponent<SetStateOnHurt>();
                if (setStateOnHurt && setStateOnHurt.canBeStunned) setStateOnHurt.SetStun(duration);
            }
        }
    }
}
