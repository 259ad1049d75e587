// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HedgehogUtils.Launch
{
    public enum LaunchWeight { Lightweight, Mediumweight, Heavyweight }

    public static class LaunchManager
    {
        public const float mediumMass = 300f, heavyMass = 700f, forceToSpeed = 0.1f, maxLaunchDuration = 3f;

        // Bosses are heavy; otherwise the motor's mass decides.
        public static LaunchWeight WeightOf(CharacterBody body)
        {
            if (body.isChampion) return LaunchWeight.Heavyweight;
            float mass = body.characterMotor ? body.characterMotor.mass : heavyMass + 1f;
            return mass > heavyMass ? LaunchWeight.Heavyweight : mass > mediumMass ? LaunchWeight.Mediumweight : LaunchWeight.Lightweight;
        }

        public static bool CanLaunch(HealthComponent victim, LaunchWeight maxWeight)
        {
            if (!victim || !victim.alive || !victim.body || !victim.body.characterMotor) return false;
            if (!EntityStateMachine.FindByCustomName(victim.gameObject, "Body")) return false;
            return WeightOf(victim.body) <= maxWeight;
        }

        // Throws the victim along direction (speed = force x forceToSpeed) into the Launched state.
        public static void Launch(CharacterBody victim, CharacterBody attacker, Vector3 direction, float force)
        {
            if (!victim || !victim.healthComponent || !victim.healthComponent.alive) return;
            var machine = EntityStateMachine.FindByCustomName(victim.gameObject, "Body");
            if (!machine) return;
            var state = new Launched { launchVelocity = direction.normalized * force * forceToSpeed, attacker = attacker };
            machine.SetInterruptState(state, InterruptPriority.Vehicle);
        }
    }

    // Airborne from the launch until landing (at most maxLaunchDuration), carrying launchedBuff meanwhile.
    public class Launched : BaseState
    {
        public Vector3 launchVelocity;
        public CharacterBody attacker;
        bool buffed;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active && characterBody) { characterBody.AddBuff(Buffs.launchedBuff); buffed = true; }
            if (!characterMotor) return;
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = launchVelocity;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (isAuthority && (fixedAge >= LaunchManager.maxLaunchDuration || (fixedAge > 0.1f && characterMotor && characterMotor.isGrounded)))
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (buffed && characterBody) characterBody.RemoveBuff(Buffs.launchedBuff);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
    }
}
