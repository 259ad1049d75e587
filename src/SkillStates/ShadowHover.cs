/*
 * Blends a state's motor velocity from a start velocity toward a slow, slightly sinking drift over
 * easeTime seconds.
 */
using EntityStates;

using RoR2;

using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public static class ShadowHover
    {
        public static void Apply(BaseState state, Vector3 startVelocity, float age, float easeTime = 0.35f, float keepMoveFraction = 0.15f)
        {
            CharacterMotor characterMotor = state.characterMotor;

            if (characterMotor)
            {
                Vector3 target = state.inputBank ?
                    state.inputBank.moveVector.normalized * state.characterBody.moveSpeed * keepMoveFraction :
                    Vector3.zero;

                // A constant gentle sink, regardless of input.
                target.y = -0.5f;

                // With the default 0.35 easeTime, age 0.175 gives a halfway blend; later ages hold
                // the target.
                characterMotor.velocity = Vector3.Lerp(startVelocity, target, Mathf.Clamp01(age / easeTime));
            }
        }
    }
}
