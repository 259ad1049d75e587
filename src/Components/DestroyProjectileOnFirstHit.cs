/*
 * On the server only, hooks the projectile's overlap attack so the first hit it reports destroys
 * the whole projectile object.
 */
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.Components
{
    public class DestroyProjectileOnFirstHit : MonoBehaviour
    {
        private void Start()
        {
            if (!NetworkServer.active) return;
            var overlapAttack = GetComponent<ProjectileOverlapAttack>();
            if (overlapAttack)
            {
                // The event is created if absent so the listener can always be attached.
                if (overlapAttack.onServerHit == null) overlapAttack.onServerHit = new UnityEvent();
                overlapAttack.onServerHit.AddListener(OnHit);
            }
        }

        private void OnHit() => Destroy(gameObject);
    }
}
