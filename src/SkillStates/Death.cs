/*
 * Plays a death sound, fixes the camera pivot on the body and holds it still. The server destroys
 * the body once 1.6 s have passed, and the model is destroyed on exit.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.SkillStates
{
    public class Death : EntityStates.GenericCharacterDeath
    {

        protected string soundString = "Play_hedgehogutils_death";
        private const float destroyTime = 1.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(soundString, gameObject);
            cameraTargetParams.cameraPivotTransform = gameObject.transform;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Velocity is zeroed every tick so the body does not slide or fall while dying.
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            if (fixedAge >= destroyTime)
            {
                // Only the server destroys the body.
                if (NetworkServer.active) DestroyBodyAsapServer();
            }
        }

        public override void OnExit()
        {
            DestroyModel();
            base.OnExit();
        }
    }
}
