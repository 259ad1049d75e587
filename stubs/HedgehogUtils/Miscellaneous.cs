// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using EntityStates;
using RoR2;
using UnityEngine;

namespace HedgehogUtils.Miscellaneous
{
    public class Death : GenericCharacterDeath { }

    // The homing reticle: keeps its colours and chimes when it locks onto a new target.
    public class LockOnIndicator : MonoBehaviour
    {
        public Color color = Color.white, color2 = Color.white;
        public int targetsLocked;

        public void SetColors(Color color, Color color2) { this.color = color; this.color2 = color2; }

        public void UpdateTarget()
        {
            targetsLocked++;
            Util.PlaySound("Play_hedgehogutils_lockon", gameObject);
        }
    }

    // Keeps a fast body on the ground; the world here is flat ground, so the motor already does.
    public class StayOnGround : MonoBehaviour { }

    // Marker for the Momentum passive (the misc skill the mod adds).
    public class MomentumPassive : MonoBehaviour { }
}
