// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        internal RoR2.CharacterMotor owner;
        public void ForceUnground() { if (owner) owner.Unground(); }
        /// <summary>
        /// bypassInterpolation is ignored in this stub and the transform is moved directly, whereas
        /// the library uses that flag to skip interpolation of the move.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) { if (owner) owner.transform.position = position; }
    }
}

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public struct HitGroundInfo { public Vector3 velocity, position; public bool isValidForEffect; }
        public delegate void HitGroundDelegate(ref HitGroundInfo hitGroundInfo);
        public event HitGroundDelegate onHitGroundAuthority;
        public event HitGroundDelegate onHitGroundServer;

        public float mass = 100f, airControl = 0.25f;
        public Vector3 velocity, moveDirection, rootMotion;
        public int jumpCount;
        public bool disableAirControlUntilCollision;
        public bool useGravity = true;
        bool grounded = true;
        int ungroundSteps;
        KinematicCharacterController.KinematicCharacterMotor _motor;
        public KinematicCharacterController.KinematicCharacterMotor Motor => _motor ??= new KinematicCharacterController.KinematicCharacterMotor { owner = this };
        public bool isGrounded => grounded;
        CharacterBody body => GetComponent<CharacterBody>();
        public float walkSpeed { get { var b = body; return b ? b.moveSpeed : 7f; } }
        public float acceleration { get { var b = body; return b ? b.acceleration : 80f; } }
        internal void Unground() { grounded = false; ungroundSteps = 2; }
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force / Mathf.Max(1f, mass);
            if (velocity.y > 0f) Unground();
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }
        /// <summary>
        /// In this stub the ground is the flat plane y = 0 with no colliders, so hitting the ground
        /// only means dropping to that height, unlike the game's motor, which moves through
        /// KinematicCharacterMotor with real collision.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector3 pos = transform.position;
            if (rootMotion != Vector3.zero) { pos += rootMotion; rootMotion = Vector3.zero; }
            Vector3 target = new Vector3(moveDirection.x, 0f, moveDirection.z) * walkSpeed;
            Vector3 h = new Vector3(velocity.x, 0f, velocity.z);
            if (grounded) h = Vector3.MoveTowards(h, target, acceleration * dt);
            else if (!disableAirControlUntilCollision) h = Vector3.MoveTowards(h, target, acceleration * airControl * dt);
            velocity = new Vector3(h.x, velocity.y, h.z);
            if (ungroundSteps > 0) ungroundSteps--;
            if (!grounded && useGravity) velocity.y += Physics.gravity.y * dt;
            if (grounded && velocity.y > 0f) grounded = false;
            pos += velocity * dt;
            if (pos.y <= 0f && velocity.y <= 0f && ungroundSteps == 0)
            {
                pos.y = 0f;
                if (!grounded)
                {
                    grounded = true;
                    var info = new HitGroundInfo { velocity = velocity, position = pos, isValidForEffect = true };
                    velocity.y = 0f;
                    jumpCount = 0;
                    this.disableAirControlUntilCollision = false;
                    transform.position = pos;
                    onHitGroundAuthority?.Invoke(ref info);
                    onHitGroundServer?.Invoke(ref info);
                    return;
                }
                velocity.y = 0f;
            }
            else if (pos.y > 0.01f) grounded = false;
            transform.position = pos;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public float turnSpeed = 720f;
        public Vector3 moveVector;
        public Animator modelAnimator;
        Transform T => targetTransform ? targetTransform : transform;
        public Vector3 forward
        {
            get { var f = T.forward; f.y = 0f; return f.sqrMagnitude > 0f ? f.normalized : Vector3.forward; }
            set { value.y = 0f; if (value.sqrMagnitude > 0.0001f) { T.rotation = Quaternion.LookRotation(value.normalized, Vector3.up); moveVector = value; } }
        }
        void FixedUpdate()
        {
            Vector3 v = new Vector3(moveVector.x, 0f, moveVector.z);
            if (v.sqrMagnitude < 0.0001f) return;
            T.rotation = Quaternion.RotateTowards(T.rotation, Quaternion.LookRotation(v.normalized, Vector3.up), turnSpeed * Time.fixedDeltaTime);
        }
    }
}
