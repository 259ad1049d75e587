/*
 * Shared by Enter and Exit to keep the leg clip matched to grounding. The clip is swapped only
 * when grounding changes, and the new air flag is returned for the caller to store.
 */
using EntityStates;
using RoR2;
using ShadowTheHedgehog.Components;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates
{
    public static class UninhibitedLegs
    {
        public static bool Follow (BaseState state, bool wasInAir,
            string airClip, string groundClip)
        {
            CharacterMotor motor = state.characterMotor;
            // With no motor, the previous flag is kept and no clip swap happens.
            if (!motor) return wasInAir;
            bool inAir = !motor.isGrounded;
            if (inAir != wasInAir)
                ShadowAnimator.SwapClip(state.GetModelTransform(), inAir ? airClip : groundClip);
            return inAir;
        }
    }
}
