// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public class GenericCharacterDeath : BaseState
    {
        protected virtual bool shouldAutoDestroy => true;
        protected Transform cachedModelTransform { get; private set; }
        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = GetModelTransform();
            if (sfxLocator && !string.IsNullOrEmpty(sfxLocator.deathSound)) Util.PlaySound(sfxLocator.deathSound, gameObject);
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            PlayDeathAnimation();
        }
        protected virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) { PlayCrossfade("Body", "Death", crossfadeDuration); }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && shouldAutoDestroy && fixedAge >= 4f) DestroyBodyAsapServer();
        }
        protected void DestroyModel()
        {
            if (cachedModelTransform) { Object.Destroy(cachedModelTransform.gameObject); cachedModelTransform = null; }
        }
        protected void DestroyBodyAsapServer() { if (gameObject) Object.Destroy(gameObject); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.FalseSonBoss
{
    public class SkyJumpDeathState : GenericCharacterDeath
    {
        public static event System.Action falseSonDeathEvent;
        public override void OnEnter() { base.OnEnter(); falseSonDeathEvent?.Invoke(); }
    }
}
