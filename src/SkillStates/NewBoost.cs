using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.SkillStates {
    /// <summary>
    /// the new boost, with added power boost mechanic
    /// </summary>
    public class NewBoost : HedgehogUtils.Boost.EntityStates.Boost {
        protected override RoR2.BuffDef buff => Modules.Buffs.boostBuff;
        /// <summary>
        /// True while the character has the chaos mode buff.
        /// </summary>
        protected bool InChaosMode => characterBody && characterBody.HasBuff(Modules.Buffs.chaosModeBuff);
        // inside chaos mode we don't drain boost meter to start boosting since the buff is easy to get
        protected override float boostStartMeterDrain => InChaosMode ? 0f : base.boostStartMeterDrain;
        // let meter regen offset the drain while boosting instead of just constantly 0'ing our meter
        protected override float boostMeterDrain {
            get {
                float drain = base.boostMeterDrain;
                // Regen is subtracted from the drain, floored at 0. Base drain 5 with regen 3
                // gives a drain of 2.
                if (drain > 0f && boostLogic)
                    drain = Mathf.Max(0f, drain - boostLogic.boostRegen);
                return drain;
            }
        }
        private const float boostChangeCooldown = 0.4f;
        private float boostChangeCooldownTimer = 0f;
        private bool boostChangeEffect;

        public override void OnEnter() {
            // Subscribed before base.OnEnter so a landing during entry is caught. It is removed in
            // OnExit.
            characterMotor.onHitGroundAuthority += OnHitGround;

            base.OnEnter();

            // also looks better imo
            if (modelLocator)
                modelLocator.normalizeToFloor = true;

            if (airBoosting)
                characterMotor.disableAirControlUntilCollision = false; // allow proper air boosting
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // while inside chaos mode we always have max boost, and add to it if we have any drain
            if (InChaosMode && boostLogic) {
                // add current drain back so server doesn't deplete meter, why is this only server side its so annoying
                if (NetworkServer.active && boostMeterDrain > 0f)
                    boostLogic.AddBoost(boostMeterDrain * Time.fixedDeltaTime);
                // The logic's drain is kept at least 1 above regen. Chaos mode refills the meter
                // instead.
                boostLogic.boostMeterDrain = Mathf.Max(boostLogic.boostMeterDrain, boostLogic.boostRegen + 1f);
            }

            // update power boosting
            if (boostChangeCooldownTimer > 0f)
                boostChangeCooldownTimer -= Time.fixedDeltaTime;
            // The XOR is true when the current power-boost state differs from what health now
            // calls for. The visuals are then rebuilt, at most once per 0.4s cooldown.
            if (boostChangeCooldownTimer <= 0f && (((PowerBoostLogic)boostLogic).powerBoosting ^ PowerBoostLogic.ShouldPowerBoost(healthComponent))) {
                // update VFX and sounds
                RemoveBoostVFX();
                // Set before CreateBoostVFX so GetSoundString plays the change sound.
                // CreateBoostVFX clears it afterwards.
                boostChangeEffect = true;
                CreateBoostVFX();
            }
        }

        public override void OnExit() {
            if (modelLocator)
                modelLocator.normalizeToFloor = false;

            characterMotor.onHitGroundAuthority -= OnHitGround;

            base.OnExit();
        }

        public override void ProcessJump() {
            // The ball pose is set only when another jump is left, and is cleared when the
            // character lands.
            if (isAuthority && hasCharacterMotor && jumpInputReceived && characterBody && characterMotor.jumpCount < characterBody.maxJumpCount) {
                modelAnimator.SetBool("isBall", true);
            }
            base.ProcessJump();
        }

        private void OnHitGround(ref CharacterMotor.HitGroundInfo hitGroundInfo) {
            // revert to normal
            if (modelAnimator.GetBool("isBall")) modelAnimator.SetBool("isBall", false);
        }

        protected override void CreateBoostVFX() {
            // update current type of power boosting
            ((PowerBoostLogic)boostLogic).UpdatePowerBoosting();

            base.CreateBoostVFX();

            // reset cooldown
            boostChangeCooldownTimer = boostChangeCooldown;

            // revert to not playing boost change sound
            boostChangeEffect = false;
        }

        public override Material GetOverlayMaterial() {// if power boosting
            if (((PowerBoostLogic)boostLogic).powerBoosting) {
                // return assets specific to power boosting, with fallback
                return Modules.Assets.PowerBoostOverlay ? Modules.Assets.PowerBoostOverlay : base.GetOverlayMaterial();
            }

            // otherwise return default
            return base.GetOverlayMaterial();
        }

        public override GameObject GetAuraPrefab() {
            // if power boosting
            if (((PowerBoostLogic)boostLogic).powerBoosting) {
                // return power boosting specific aura
                return Modules.Assets.powerBoostAuraEffect;
            }

            // otherwise return default
            return Modules.Assets.boostAuraEffect;
        }

        public override GameObject GetFlashPrefab() {
            // if power boosting
            if (((PowerBoostLogic)boostLogic).powerBoosting) {
                // return power boosting specific flash
                return Modules.Assets.powerBoostFlashEffect;
            }

            // otherwise return default
            return Modules.Assets.boostFlashEffect;
        }

        public override string GetSoundString() {
            // if should play boost change sound
            if (boostChangeEffect) {
                return "Play_sonicthehedgehog_boost_change";
            }

            // otherwise return default
            return "Play_shadow_sfx_boost";
        }
    }
}
