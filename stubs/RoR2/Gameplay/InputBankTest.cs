// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown, hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { hasPressBeenClaimed &= newState; wasDown = down; down = newState; }
            internal void EndStep() { wasDown = down; if (!down) hasPressBeenClaimed = false; }
        }
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact, activateEquipment;
        Vector3 _aimDirection;
        public Vector3 moveVector { get; set; }
        public Vector3 aimDirection
        {
            get
            {
                if (_aimDirection.sqrMagnitude > 0f) return _aimDirection;
                var cd = GetComponent<CharacterDirection>();
                return cd ? cd.forward : transform.forward;
            }
            set => _aimDirection = value.normalized;
        }
        public Vector3 aimOrigin
        {
            get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
        void LateUpdate()
        {
            skill1.EndStep(); skill2.EndStep(); skill3.EndStep(); skill4.EndStep();
            jump.EndStep(); sprint.EndStep(); interact.EndStep(); activateEquipment.EndStep();
        }
    }
}
