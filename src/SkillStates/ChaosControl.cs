/*
 * Shadow's utility blink: the body turns invisible and moves at a fixed speed along a chosen
 * direction for a set duration, then hands off to a boost state. OnEnter picks the distance and
 * direction, charges meter and stock in the normal version, and adds the Chaos Control buff.
 * FixedUpdate moves the body by root motion and, on the authority once time runs out, picks the
 * next state from input and grounding. The static ShouldChaosControl and Cost decide whether a
 * blink may start, and OnExit restores visibility and grants a moment of invincibility.
 */
using EntityStates;
using HedgehogUtils.Boost;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.SkillStates.SuperUpgrades;

namespace ShadowTheHedgehog.SkillStates
{
    public class ChaosControl : BaseState
    {
        /// <summary>
        /// Serialized to other copies; a super blink goes farther, costs nothing here, and ends in
        /// a super boost or boost idle.
        /// </summary>
        public bool isSuper;

        private Vector3 blinkDirection;
        private float duration;
        private float speed;
        private CharacterModel characterModel;
        /// <summary>
        /// Records that this state raised invisibilityCount, so OnExit lowers it only in that case.
        /// </summary>
        private bool madeInvisible;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = StaticValues.chaosControlDuration;

            float distance = StaticValues.chaosControlDistance * (isSuper ? StaticValues.superChaosControlDistanceMultiplier : 1f);
            // Distance grows with move speed above the base, with sprinting already counted in.
            // For example, base 7, not sprinting, and moveSpeed 10.5 give a ratio of 1.5, so the
            // blink goes 1.5 times as far; slower speeds never shorten it.
            float referenceSpeed = characterBody.baseMoveSpeed * (characterBody.isSprinting ? characterBody.sprintingSpeedMultiplier : 1f);

            if (referenceSpeed > 0f)
            {
                distance *= Mathf.Max(1f, characterBody.moveSpeed / referenceSpeed);
            }

            // A constant speed over the fixed duration covers the computed distance.
            speed = distance / duration;

            BoostLogic boostLogic = GetComponent<BoostLogic>();

            if (!isSuper)
            {
                // If we don't have chaos mode we should take the cost of the blink now
                if (boostLogic && !characterBody.HasBuff(Buffs.chaosModeBuff))
                {
                    boostLogic.InstantChangeBoostMeter(-Cost(boostLogic));
                }

                if (skillLocator && skillLocator.utility)
                {
                    // The normal blink always takes a utility stock, in chaos mode or not.
                    skillLocator.utility.DeductStock(1);
                }
            }

            if (NetworkServer.active)
            {
                characterBody.AddBuff(Buffs.chaosControlBuff);
            }

            // Blink in the direction we are moving in
            Vector3 inputVector = inputBank ? inputBank.moveVector : Vector3.zero;
            if (inputVector.sqrMagnitude > 0.01f)
            {
                blinkDirection = inputVector.normalized;

                // While flying in super form, blink along the full aim direction if it roughly matches the move direction
                if (isSuper && HedgehogUtils.Helpers.Flying(gameObject))
                {
                    Vector3 aim = inputBank.aimDirection;
                    Vector3 aimFlat = new Vector3(aim.x, 0f, aim.z);

                    // A dot above 0.5 means the aim is within about 60 degrees of the move
                    // direction horizontally.
                    if (aimFlat.sqrMagnitude > 0.01f && Vector3.Dot(blinkDirection, aimFlat.normalized) > 0.5f)
                    {
                        blinkDirection = aim.normalized;
                    }
                }
            }
            // If we don't have a move direction input, try use the aim
            else
            {
                Vector3 aim = inputBank.aimDirection;
                aim.y = 0f;
                // Falls back to the facing direction when the aim is nearly vertical.
                blinkDirection = aim.sqrMagnitude > 0.01f ? aim.normalized : characterDirection.forward;
            }

            Transform modelTransform = GetModelTransform();

            if (modelTransform)
            {
                characterModel = modelTransform.GetComponent<CharacterModel>();
            }

            if (characterModel)
            {
                // Invisibility is a counter, so other sources of it stay in effect when this one
                // is removed.
                characterModel.invisibilityCount++;
                madeInvisible = true;
            }

            // A blink effect at the start point; OnExit spawns another where the blink ends.
            CreateBlinkEffect(characterBody.corePosition);
            Util.PlaySound("Play_shadow_chaossnap", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterMotor && characterDirection)
            {
                // Retain 0 velocity and just move via root motion
                characterMotor.velocity = Vector3.zero;
                characterMotor.rootMotion += blinkDirection * (speed * Time.fixedDeltaTime);
            }

            // Non-authority copies keep moving but never choose the next state.
            if (!isAuthority || fixedAge < duration)
            {
                return;
            }

            // Finalise movement
            Vector3 landingForward = new Vector3(blinkDirection.x, 0f, blinkDirection.z);
            if (characterDirection && landingForward.sqrMagnitude > 0.01f)
            {
                // Snap the facing direction to the blink direction
                characterDirection.forward = landingForward.normalized;
            }

            if (isSuper)
            {
                bool grounded = characterMotor && characterMotor.isGrounded;
                // Being grounded or flying both count as hovering.
                bool hovering = grounded || HedgehogUtils.Helpers.Flying(gameObject);

                if (!inputBank || !inputBank.skill3.down)
                {
                    // The utility button was released
                    outer.SetNextStateToMain();
                }
                else if (hovering && inputBank.moveVector == Vector3.zero)
                {
                    // If we are grounded or flying and not moving, go into the boost idle state
                    if (skillLocator.utility.skillDef is HedgehogUtils.Boost.SkillDefs.IBoostSkill boostSkillDef)
                    {
                        outer.SetNextState(HedgehogUtils.Boost.SkillDefs.BoostSkillDef.InstantiateState(skillLocator.utility, boostSkillDef.boostIdleState));
                    }
                    else
                    {
                        outer.SetNextStateToMain();
                    }
                }
                else
                {
                    // Otherwise continue into a super boost
                    outer.SetNextState(new ChaosControlSuperAirBoost { airBoosting = !hovering });
                }
            }
            else
            {
                // Prolong into air boost
                outer.SetNextState(new ChaosControlAirBoost { airBoosting = true });
            }
        }

        public override void OnExit()
        {
            if (madeInvisible && characterModel)
            {
                // Only undone when this state raised it, so the counter stays balanced.
                characterModel.invisibilityCount--;
            }

            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(Buffs.chaosControlBuff);
                // Server-only buff changes; the short invincibility covers the moment after
                // reappearing.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.1f);
            }

            CreateBlinkEffect(characterBody.corePosition);
            base.OnExit();
        }

        private void CreateBlinkEffect(Vector3 origin)
        {
            if (Assets.chaosControlEffect)
            {
                EffectData effectData = new EffectData
                {
                    rotation = Util.QuaternionSafeLookRotation(blinkDirection),
                    origin = origin
                };

                EffectManager.SpawnEffect(Assets.chaosControlEffect, effectData, false);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only isSuper is sent; the other fields are computed in OnEnter on each copy.
            writer.Write(isSuper);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            isSuper = reader.ReadBoolean();
        }

        public static bool ShouldChaosControl(GenericSkill skillSlot)
        {
            return ShouldChaosControl(skillSlot, false);
        }

        public static bool ShouldChaosControl(GenericSkill skillSlot, bool isSuper)
        {
            // No slot, body or motor means no blink.
            if (!skillSlot || !skillSlot.characterBody || !skillSlot.characterBody.characterMotor)
            {
                return false;
            }

            if (isSuper)
            {
                InputBankTest input = skillSlot.characterBody.inputBank;
                BoostLogic boostLogic = skillSlot.GetComponent<BoostLogic>();

                // Super chaos control only works with boost meter available
                return input && input.skill3.justPressed && (!boostLogic || boostLogic.boostAvailable);
            }

            // We don't chaos control if we are grounded
            if (skillSlot.characterBody.characterMotor.isGrounded)
            {
                return false;
            }

            if (HedgehogUtils.Helpers.Flying(skillSlot.gameObject))
            {
                return false;
            }

            BoostLogic regularBoostLogic = skillSlot.GetComponent<BoostLogic>();

            if (!regularBoostLogic)
            {
                return false;
            }

            // The server reads the authoritative meter, clients the predicted one.
            float meter = NetworkServer.active ? regularBoostLogic.boostMeter : regularBoostLogic.predictedMeter;

            // Chaos controlling in chaos mode doesn't have a cost but we need meter to use it
            if (skillSlot.characterBody.HasBuff(Buffs.chaosModeBuff))
            {
                return meter > 0f;
            }

            // The small tolerance lets a meter equal to the cost pass despite float error.
            return meter >= Cost(regularBoostLogic) - 0.01f;
        }

        public static float Cost(BoostLogic boostLogic)
        {
            // The cost is a fraction of the base meter, capped by the max; if maxBoostMeter is
            // below chaosControlBaseMeter, the max is used instead.
            return Mathf.Min(StaticValues.chaosControlBaseMeter, boostLogic.maxBoostMeter) * StaticValues.chaosControlBoostCost;
        }

        public static EntityState Create(GenericSkill skillSlot, bool isSuper)
        {
            // skillSlot is not used; the state only carries isSuper.
            return new ChaosControl
            {
                isSuper = isSuper
            };
        }
    }
}
