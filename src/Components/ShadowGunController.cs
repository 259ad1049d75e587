using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.Components {
    // Attached to Shadow's body - holds which gun is shown next and which is in hand,
    // plays shot sounds and tells other clients when a shot is fired.

    // A gun shot sent from its owner to everyone else's copy of that body.
    public class ShadowGunShotMessage : INetMessage, ISerializableObject {
        NetworkInstanceId netId;

        public ShadowGunShotMessage() { }
        public ShadowGunShotMessage(NetworkInstanceId netId) { this.netId = netId; }

        public void OnReceived() {
            // The object may be gone or not yet spawned on this client, in which case the message
            // is ignored.
            GameObject obj = Util.FindNetworkObject(netId);
            ShadowGunController controller = obj ? obj.GetComponent<ShadowGunController>() : null;
            if (!controller)
                return;
            controller.lastShotTime = Time.time;
            // Copies without authority play the shot sounds here; the owner plays its own.
            CharacterBody remote = obj.GetComponent<CharacterBody>();
            // The sound uses the receiver's own heldGun, since the message carries only the net
            // id.
            if (remote && !remote.hasEffectiveAuthority)
                controller.PlayShotSounds(controller.heldGun);
            // Casings are cosmetic, so each client ejects its own for copies it doesn't own.
            if (remote && !remote.hasEffectiveAuthority && remote.modelLocator) {
                ShadowGunVisual gun = ShadowGunVisual.Get(remote.modelLocator.modelTransform);
                if (gun)
                    gun.EjectCasing();
            }
        }

        public void Serialize(NetworkWriter writer) {
            writer.Write(netId);
        }

        public void Deserialize(NetworkReader reader) {
            netId = reader.ReadNetworkId();
        }
    }

    public class ShadowGunController : MonoBehaviour {
        public int nextGun = -1;        // index of the gun shown in the visor, -1 = not rolled yet
        public int heldGun = -1;        // index of the gun in hand, -1 = none
        public int ammo = -1;           // shots left, -1 = none
        public float redrawBlockedUntil; // can't draw a different gun before this time
        public float shootingLockUntil;  // IsShooting holds until this time
        private string pendingSound;     // played a bit after the main round sound
        private float pendingSoundTime;
        public float lastShotTime; // aim-pull timing, see ShadowGunAim
        private float lastShotSent = -10f;
        private InputBankTest inputBank;
        private CharacterBody body;

        /// <summary>
        /// Compared against fixedTime, so it is meant to be read from the physics step.
        /// </summary>
        public bool IsShooting => Time.fixedTime < shootingLockUntil;

        // Plays the gun's fire sound and queues its after-shot sound, if any, a little later.
        public void PlayShotSounds(int gunIndex) {
            if (Guns.all == null || gunIndex < 0 || gunIndex >= Guns.all.Length)
                return;
            GunDef g = Guns.all[gunIndex];
            Util.PlaySound(g.fireSound, gameObject);
            if (!string.IsNullOrEmpty(g.afterShotSound)) {
                pendingSound = g.afterShotSound;
                // Only one after-shot sound is queued; a second shot before it plays replaces it.
                pendingSoundTime = Time.time + 0.22f; // just after the main round's sound
            }
        }

        private void Update() {
            // pendingSound is cleared once played, so each queued sound plays only once.
            if (pendingSound != null && Time.time >= pendingSoundTime) {
                Util.PlaySound(pendingSound, gameObject);
                pendingSound = null;
            }
        }

        // Called when a shot is fired: raises the arm and tells the clients about the shot.
        public void NotifyShot() {
            lastShotTime = Time.time;
            // lastShotTime is set first so the arm still raises even without a body to send the
            // message for.
            if (!body)
                return;
            lastShotSent = Time.time;
            NetworkIdentity id = body.GetComponent<NetworkIdentity>();
            // Sent to clients only; the receiving side skips sounds and casings on the copy that
            // has authority.
            if (id && (NetworkServer.active || NetworkClient.active))
                new ShadowGunShotMessage(id.netId).Send(NetworkDestination.Clients);
        }

        private void Awake() {
            inputBank = GetComponent<InputBankTest>();
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate() {
            // Runs only where this client controls the body, since the input is read and claimed
            // locally.
            if (!inputBank || !body || !body.hasEffectiveAuthority)
                return;
            // While a gun is held or redrawing is blocked, the secondary press is claimed
            // so it doesn't trigger a draw.
            if (heldGun >= 0 || Time.time < redrawBlockedUntil) {
                if (inputBank.skill2.down)
                    inputBank.skill2.hasPressBeenClaimed = true;
            }
        }

        // The next gun, rolled the first time it's asked for.
        public int NextGun {
            get {
                // -1 marks a gun not rolled yet, so the first read rolls one.
                if (nextGun < 0)
                    RollNext();
                return nextGun;
            }
        }

        // Picks the next gun at random, rerolling once if it would repeat the gun in hand.
        public void RollNext() {
            int previous = nextGun;
            nextGun = Random.Range(0, Guns.all.Length);
            // The reroll happens once at most, so the same gun can still come up twice in a row.
            if (nextGun == previous && heldGun == previous)
                nextGun = Random.Range(0, Guns.all.Length);
        }

        // The GunDef for the card on the visor: the gun in hand, or the next one while nothing is held.
        public GunDef IconGun => heldGun >= 0 ? Guns.all[heldGun] : Guns.all[NextGun];
    }
}
