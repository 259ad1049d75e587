/*
 * Boost state for the super form that applies the super boost buff and never drains boost meter,
 * either at start or while boosting. It tilts the model to the floor for the boost's duration and
 * keeps air control for boosts that start airborne. Braking moves to a SonicBrake state that
 * carries the end direction.
 */
using ShadowTheHedgehog.Modules;
using HedgehogUtils.Boost.EntityStates;
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.SkillStates.SuperUpgrades
{
    public class NewSuperBoost : Boost
    {
        protected override BuffDef buff => Buffs.superBoostBuff;
        protected override float boostMeterDrain => 0;
        protected override float boostStartMeterDrain => 0;

        public override void OnEnter ()
        {
            base.OnEnter();
            // Turned on here and turned off again in OnExit, so the model only follows the floor
            // while this boost is running.
            if (base.modelLocator) base.modelLocator.normalizeToFloor = true;
            if (base.airBoosting) {
                // Left on, the base air boost would keep air control off until the character
                // touches a surface.
                base.characterMotor.disableAirControlUntilCollision = false;
            }
        }

        public override void OnExit ()
        {
            if (base.modelLocator) base.modelLocator.normalizeToFloor = false;
            base.OnExit();
        }

        public override string GetSoundString()
        {
            return "Play_shadow_sfx_boost";
        }
        public override Material GetOverlayMaterial()
        {
            return LegacyResourcesAPI.Load<Material>("Materials/matStrongerBurn");
        }
        public override GameObject GetAuraPrefab()
        {
            return Assets.superBoostAuraEffect;
        }
        public override GameObject GetFlashPrefab()
        {
            return Assets.superBoostFlashEffect;
        }
        protected override void SetBrakeState(Vector3 endDirection)
        {
            var brake = new SonicBrake();
            brake.endDirection = endDirection;
            outer.SetNextState(brake);
        }
    }
}
