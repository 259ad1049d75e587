/*
 * Runs Shadow's gun skill on the "ShadowGun" state machine in one of two modes, chosen on entry by
 * whether the authority is in super form. In the normal mode the authority takes the controller's
 * next gun, loads its magazine and fires on secondary input until the ammo runs out or the gun
 * sits idle. In arsenal mode a timeline driven by fixedAge does the rest: four gun slots barrage
 * retargeted enemies, the guns gather, a finale missile fires, and the state ends. Both exits go
 * through Discard, which clears the controller's held gun and, on the authority, rolls the next
 * one, while gunIndex and the mode reach other clients through OnSerialize and OnDeserialize.
 */
using EntityStates;
using HedgehogUtils.Forms;
using RoR2;
using RoR2.Projectile;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.SkillStates {
    public class LockedAndLoaded : BaseSkillState {
        /// <summary>
        /// Per-slot tuning for arsenal mode: interval is seconds per shot before attack speed,
        /// damage multiplies damageStat, spread is the bullet's maxSpread, pierce lets bullets stop
        /// only on world geometry, weakPoints sets the sniper flag, and kick is passed to the
        /// visual's recoil.
        /// </summary>
        private class ArsenalGun {
            public float interval;
            public float damage;
            public float proc;
            public float spread;
            public int pellets = 1;
            public bool pierce;
            public bool weakPoints;
            public float kick;
        }

        /// <summary>
        /// Slot i matches Guns.all[i], arsenalTimers[i] and arsenalTargets[i]. The null slot is
        /// skipped by the barrage loop, so it never fires bullets.
        /// </summary>
        private static readonly ArsenalGun[] arsenalGuns = new ArsenalGun[] {
            new ArsenalGun { interval = 0.14f, damage = 1.2f, proc = 0.5f, spread = 0.4f, kick = 0.5f },
            new ArsenalGun { interval = 0.45f, damage = 0.35f, proc = 0.3f, pellets = 8, spread = 5f, kick = 1f },
            new ArsenalGun { interval = 0.07f, damage = 0.4f, proc = 0.25f, spread = 1.2f, kick = 0.25f },
            null,
            new ArsenalGun { interval = 0.45f, damage = 2.5f, proc = 1f, pierce = true, weakPoints = true, kick = 1f }
        };

        /// <summary>
        /// Arsenal timeline in fixedAge seconds, not scaled by attack speed: the barrage covers
        /// [0.6, 2.4), the gather starts at 2.4 and lasts 0.35, the missile fires at 2.85 and the
        /// state ends at 3.45.
        /// </summary>
        private const float arsenalBarrageStart = 0.6f;
        private const float arsenalBarrageEnd = 2.4f;
        private const float arsenalGatherTime = 0.35f;
        private const float arsenalFinaleTime = 2.85f;
        private const float arsenalDuration = 3.45f;
        private const float arsenalRange = 70f;
        /// <summary>
        /// The missile deals 20 × damageStat, so 240 damage at damageStat 12.
        /// </summary>
        private const float arsenalMissileDamage = 20f;
        private const float arsenalMissileForce = 5000f;

        /// <summary>
        /// Countdown until each slot's next shot; it only ticks inside the barrage window.
        /// </summary>
        private readonly float[] arsenalTimers = new float[5];
        /// <summary>
        /// Rebuilt every 0.25 s by ArsenalRetarget; a null entry makes that slot aim at the
        /// crosshair point.
        /// </summary>
        private readonly HurtBox[] arsenalTargets = new HurtBox[5];
        /// <summary>
        /// Decides which branch every override takes; the authority sets it in OnEnter and other
        /// clients get it from OnDeserialize.
        /// </summary>
        private bool arsenal;
        private ChaosArsenalVisual arsenalVisual;
        private float arsenalRetargetTimer;
        /// <summary>
        /// One-shot latches so the gather and the finale each happen once even though their
        /// fixedAge checks stay true.
        /// </summary>
        private bool arsenalGathered;
        private bool arsenalFired;

        public const string stateMachineName = "ShadowGun";

        private ShadowGunController controller;
        /// <summary>
        /// Stays -1 until a gun is chosen; OnEnter clamps it to 0 before indexing Guns.all.
        /// </summary>
        private int gunIndex = -1;
        private GunDef gun;
        /// <summary>
        /// Only tracked on the authority, because the normal FixedUpdate returns early on other
        /// clients.
        /// </summary>
        private int ammo;
        private float fireTimer;
        private float idleTimer;
        private bool super;
        private bool discarded;
        /// <summary>
        /// Enemy hits summed over every shot of this state and never reset, so critPerHit bonuses
        /// grow through the whole magazine.
        /// </summary>
        private int hits;
        /// <summary>
        /// Only created on the authority, and destroyed in the normal OnExit.
        /// </summary>
        private GameObject weakPointViewer;

        /// <summary>
        /// Marks the controller as holding nothing with -1 so no single gun counts as held during
        /// the arsenal. The stagger is i × 0.03, so slot 0 fires on the first barrage tick and slot
        /// 4 about 0.12 s later.
        /// </summary>
        private void ArsenalEnter() {
            if (controller) {
                controller.heldGun = -1;
                controller.ammo = -1;
                controller.lastShotTime = Time.time;
            }
            for (int i = 0; i < arsenalTimers.Length; i++) arsenalTimers[i] = i * 0.03f;
            Util.PlaySound(Guns.equipSound, gameObject);
            arsenalVisual = ChaosArsenalVisual.Create(characterBody, GetModelTransform());
            ArsenalAim(out Vector3 point, out Vector3 dir);
            if (arsenalVisual) arsenalVisual.SetAim(point, dir);
        }

        /// <summary>
        /// Point is the first world or precise-hurtbox hit within 300 units along the aim ray; with
        /// no hit it is 150 units out along the ray.
        /// </summary>
        private void ArsenalAim(out Vector3 point, out Vector3 direction) {
            Ray ray = GetAimRay();
            direction = ray.direction;
            point = ray.origin + ray.direction * 150f;
            if (Physics.Raycast(ray, out RaycastHit hit, 300f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)) point = hit.point;
        }

        /// <summary>
        /// Per-frame aim for the visual only; firing and targeting happen in FixedUpdate.
        /// </summary>
        private void ArsenalUpdate() {
            if (arsenalVisual) {
                ArsenalAim(out Vector3 point, out Vector3 dir);
                arsenalVisual.SetAim(point, dir);
            }
        }

        /// <summary>
        /// Runs on every client so sounds and visuals play everywhere, but ArsenalFire returns
        /// before dealing damage off the authority, and only the authority ends the state.
        /// </summary>
        private void ArsenalFixedUpdate() {
            float dt = Time.fixedDeltaTime;
            if (characterBody) characterBody.SetAimTimer(0.2f);
            arsenalRetargetTimer -= dt;
            // The timer starts at 0, so the first tick retargets at once and later ticks retarget
            // every 0.25 s.
            if (arsenalRetargetTimer <= 0f) {
                arsenalRetargetTimer = 0.25f;
                ArsenalRetarget();
            }
            if (fixedAge >= arsenalBarrageStart && fixedAge < arsenalBarrageEnd) {
                // The 0.1 floor keeps the division below finite.
                float speed = Mathf.Max(0.1f, attackSpeedStat);
                for (int i = 0; i < arsenalGuns.Length; i++) {
                    if (arsenalGuns[i] == null) continue;
                    arsenalTimers[i] -= dt;
                    if (arsenalTimers[i] <= 0f) {
                        // Adding to the timer instead of resetting it carries leftover time, so
                        // the rate holds. Slot 0 at attack speed 2 fires every 0.14 / 2 = 0.07 s,
                        // and an overdue timer still fires at most once per tick.
                        arsenalTimers[i] += arsenalGuns[i].interval / speed;
                        ArsenalFire(i);
                    }
                }
            }
            if (!arsenalGathered && fixedAge >= arsenalBarrageEnd) {
                arsenalGathered = true;
                if (arsenalVisual) arsenalVisual.Gather(arsenalGatherTime);
                Util.PlaySound(Guns.equipSound, gameObject);
            }
            if (!arsenalFired && fixedAge >= arsenalFinaleTime) {
                arsenalFired = true;
                ArsenalFinale();
            }
            // Only the authority leaves; other clients follow the synced state change.
            if (isAuthority && fixedAge >= arsenalDuration) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Finds living enemies within 70 units of the core position that are in line of sight,
        /// sorted nearest first. A 180° angle filter lets them be in any direction.
        /// </summary>
        private void ArsenalRetarget() {
            BullseyeSearch search = new BullseyeSearch {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = characterBody.corePosition,
                searchDirection = GetAimRay().direction,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = arsenalRange,
                maxAngleFilter = 180f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            System.Collections.Generic.List<HurtBox> found = search.GetResults()
                .Where(h => h && h.healthComponent && h.healthComponent.alive).ToList();
            // Clearing first drops targets that died or left range since the last search.
            for (int i = 0; i < arsenalTargets.Length; i++) arsenalTargets[i] = null;
            // With found = [A, B, C], slots 0 and 1 get A, slot 2 gets B, and slot 4 gets the one
            // with the highest full combined health. With only [A], Min(1, 0) makes slot 2 fall
            // back to A.
            if (found.Count > 0) {
                HurtBox first = found[0];
                HurtBox fallback = found[Mathf.Min(1, found.Count - 1)];
                arsenalTargets[0] = first; arsenalTargets[1] = first;
                arsenalTargets[2] = fallback;
                arsenalTargets[4] = found.OrderByDescending(h => h.healthComponent.fullCombinedHealth).First();
            }
            if (arsenalVisual) {
                for (int i = 0; i < arsenalTargets.Length; i++) arsenalVisual.SetTarget(i, arsenalTargets[i]);
            }
        }

        /// <summary>
        /// The muzzle comes from the visual's slot, or the aim ray origin if there is no visual.
        /// The direction points at the slot's target, or at the crosshair point when the slot has
        /// no target.
        /// </summary>
        private void ArsenalFire(int g) {
            GunDef def = Guns.all[g];
            ArsenalGun ag = arsenalGuns[g];
            Vector3 muzzle, shotDir;
            if (!arsenalVisual || !arsenalVisual.GetMuzzle(g, out muzzle, out shotDir)) {
                Ray ray = GetAimRay();
                muzzle = ray.origin; shotDir = ray.direction;
            }
            HurtBox target = arsenalTargets[g];
            if (target) {
                shotDir = (target.transform.position - muzzle).normalized;
            } else {
                ArsenalAim(out Vector3 aimPoint, out _);
                shotDir = (aimPoint - muzzle).normalized;
            }
            Util.PlaySound(def.fireSound, gameObject);
            if (Guns.superMuzzleFlash) EffectManager.SpawnEffect(Guns.superMuzzleFlash, new EffectData { origin = muzzle, rotation = Util.QuaternionSafeLookRotation(shotDir) }, false);
            if (arsenalVisual) arsenalVisual.Kick(g, ag.kick);
            // Effects above play on every client; the damaging bullet is only fired by the
            // authority.
            if (!isAuthority) return;

            // Uses the arsenal damage with no falloff. Piercing slots reach 2000 units and stop
            // only on world geometry, and the radius is never under 0.5.
            BulletAttack bulletAttack = new BulletAttack {
                owner = gameObject,
                weapon = gameObject,
                origin = muzzle,
                aimVector = shotDir,
                minSpread = 0f,
                maxSpread = ag.spread,
                bulletCount = (uint)ag.pellets,
                damage = damageStat * ag.damage,
                procCoefficient = ag.proc,
                force = def.force,
                isCrit = RollCrit(),
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = ag.pierce ? 2000f : 300f,
                radius = Mathf.Max(0.5f, def.bulletRadius * 1.5f),
                smartCollision = true,
                stopperMask = ag.pierce ? LayerIndex.world.mask : LayerIndex.CommonMasks.bullet,
                tracerEffectPrefab = def.arsenalTracer ? def.arsenalTracer : def.superTracer,
                hitEffectPrefab = def.superHitEffect ? def.superHitEffect : def.hitEffect,
                hitMask = LayerIndex.CommonMasks.bullet,
                damageType = DamageTypeCombo.GenericSecondary
            };
            if (def.hasteOnHit) R2API.DamageAPI.AddModdedDamageType(ref bulletAttack.damageType, DamageTypes.gunHaste);
            if (def.shredOnHit) R2API.DamageAPI.AddModdedDamageType(ref bulletAttack.damageType, DamageTypes.gunShred);
            bulletAttack.sniper = ag.weakPoints;
            bulletAttack.Fire();
        }

        /// <summary>
        /// Aims the missile from the bazooka slot's muzzle at the crosshair point.
        /// </summary>
        private void ArsenalFinale() {
            ArsenalAim(out Vector3 aimPoint, out Vector3 dir);
            Vector3 muzzle;
            // The muzzle comes from the bazooka slot; its direction is not used.
            if (!arsenalVisual || !arsenalVisual.GetMuzzle(Guns.Bazooka, out muzzle, out _)) {
                Ray ray = GetAimRay();
                muzzle = ray.origin;
            }
            // If the muzzle is within 1 unit of the aim point (sqrMagnitude ≤ 1), the plain aim
            // direction is used so the rotation doesn't come from a near-zero vector.
            Vector3 rocketDir = (aimPoint - muzzle).sqrMagnitude > 1f ? (aimPoint - muzzle).normalized : dir;
            Util.PlaySound(Guns.all[Guns.Bazooka].fireSound, gameObject);
            if (Guns.superDissolveFlash) EffectManager.SpawnEffect(Guns.superDissolveFlash, new EffectData { origin = muzzle }, false);
            if (arsenalVisual) arsenalVisual.Kick(Guns.Bazooka, 1.6f);
            ShakeEmitter.CreateSimpleShakeEmitter(muzzle, new Wave { amplitude = 1.2f, frequency = 25f }, 0.4f, 40f, true);
            // Damage is dealt only on the authority and only if the missile prefab exists.
            if (isAuthority && Guns.arsenalMissile) {
                ProjectileManager.instance.FireProjectile(Guns.arsenalMissile, muzzle, Util.QuaternionSafeLookRotation(rocketDir), gameObject, damageStat * arsenalMissileDamage, arsenalMissileForce, RollCrit());
            }
        }

        /// <summary>
        /// The arsenal exit skips the normal discard sound and gun hiding, but still discards.
        /// </summary>
        private void ArsenalExit() {
            if (arsenalVisual) arsenalVisual.DissolveAll();
            Discard();
        }

        /// <summary>
        /// The controller must be fetched before the mode check, because ArsenalEnter uses it.
        /// </summary>
        public override void OnEnter() {
            base.OnEnter();
            controller = GetComponent<ShadowGunController>();
            if (isAuthority) arsenal = IsSuper();
            if (arsenal) { ArsenalEnter(); return; }
            // Only the authority draws a gun and loads the magazine; other clients use the
            // gunIndex they received.
            if (isAuthority && controller) {
                gunIndex = controller.NextGun;
                ammo = Guns.all[gunIndex].magazine;
                controller.ammo = ammo;
            }
            if (gunIndex < 0) gunIndex = 0;
            gun = Guns.all[gunIndex];
            if (controller) {
                controller.heldGun = gunIndex;
                controller.lastShotTime = Time.time;
            }
            // The equip time delays the first shot.
            fireTimer = Guns.equipTime;

            if (gun.weakPoints && isAuthority) {
                weakPointViewer = ShadowWeakPointViewer.Create(characterBody);
            }

            Util.PlaySound(Guns.equipSound, gameObject);
            ShadowGunVisual visual = ShadowGunVisual.Get(GetModelTransform());
            if (visual) visual.Show(gunIndex);
        }

        /// <summary>
        /// In normal mode all logic runs on the authority only.
        /// </summary>
        public override void FixedUpdate() {
            base.FixedUpdate();
            if (arsenal) { ArsenalFixedUpdate(); return; }
            if (!isAuthority) return;

            // Rechecked each tick so entering or leaving super form mid-hold changes homing and
            // damage.
            super = IsSuper();
            fireTimer -= Time.fixedDeltaTime;
            idleTimer += Time.fixedDeltaTime;

            // With an empty magazine the state waits out the last shot's interval before returning
            // to main.
            if (ammo <= 0) {
                if (fireTimer <= 0f) outer.SetNextStateToMain();
                return;
            }
            if (idleTimer >= Guns.idleDiscardTime) {
                outer.SetNextStateToMain();
                return;
            }
            // Holds the aim pose for 1.5 s after the controller's last shot.
            if (controller && Time.time - controller.lastShotTime < 1.5f) {
                characterBody.SetAimTimer(0.2f);
            }

            // Automatic guns fire while the button is held; the others need a fresh press per
            // shot.
            bool wantsFire = gun.automatic ? inputBank.skill2.down : inputBank.skill2.justPressed;
            if (wantsFire && fireTimer <= 0f && CanShootNow()) {
                Fire();
            }

            if (gun.automatic && inputBank.skill2.down && CanShootNow() && controller) {
                // Max keeps a longer lock already set by Fire instead of shortening it to 0.1 s.
                controller.shootingLockUntil = Mathf.Max(controller.shootingLockUntil, Time.fixedTime + 0.1f);
            }
        }

        /// <summary>
        /// Blocks shots while the "Body" machine is running a non-main state. With no such machine,
        /// shooting is allowed.
        /// </summary>
        private bool CanShootNow() {
            EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
            return !body || body.IsInMainState();
        }

        /// <summary>
        /// Counts any hurtbox with a health component whose entity is on a different team.
        /// </summary>
        private bool IsEnemyHit(ref BulletAttack.BulletHit hitInfo) {
            return hitInfo.hitHurtBox && hitInfo.hitHurtBox.healthComponent && hitInfo.entityObject &&
                TeamComponent.GetObjectTeam(hitInfo.entityObject) != GetTeam();
        }

        /// <summary>
        /// Keeps the default hit behaviour and its result, and counts each enemy pellet hit as
        /// well.
        /// </summary>
        private bool CountHits(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo) {
            bool allowed = BulletAttack.defaultHitCallback(bulletAttack, ref hitInfo);
            if (IsEnemyHit(ref hitInfo)) hits++;
            return allowed;
        }

        /// <summary>
        /// Spends a round, syncs the controller and sets the next-shot delay. With fireInterval
        /// 0.45 and attack speed 1.5 the delay is 0.3 s, which also equals the 0.3 s minimum on the
        /// shooting lock.
        /// </summary>
        private void Fire() {
            ammo--;
            if (controller) {
                controller.ammo = ammo;
                controller.NotifyShot();
                controller.shootingLockUntil = Time.fixedTime + Mathf.Max(0.3f, gun.fireInterval / Mathf.Max(0.1f, attackSpeedStat));
            }
            idleTimer = 0f;
            fireTimer = gun.fireInterval / Mathf.Max(0.1f, attackSpeedStat);
            characterBody.SetAimTimer(1.5f);

            if (controller) {
                controller.PlayShotSounds(gunIndex);
            } else {
                Util.PlaySound(gun.fireSound, gameObject);
            }

            AddRecoil(-0.6f * gun.recoil, -1f * gun.recoil, -0.3f * gun.recoil, 0.3f * gun.recoil);

            Ray aimRay = GetAimRay();
            Vector3 direction = aimRay.direction;
            // In super form every gun except the sniper homes; the sniper instead gets 2000 range
            // below.
            bool superShot = super && gunIndex != Guns.Sniper;
            if (superShot) {
                HurtBox target = FindTarget(aimRay);
                if (target) direction = (target.transform.position - aimRay.origin).normalized;
            }

            if (gun.muzzleFlash) {
                EffectManager.SimpleMuzzleFlash(gun.muzzleFlash, gameObject, ShadowGunVisual.muzzleChildName, true);
            }
            // The powered look also comes from uninhibitedBuff, but the damage bonus only comes
            // from super.
            bool powered = super || characterBody.HasBuff(Buffs.uninhibitedBuff);
            if (powered && Guns.superMuzzleFlash) {
                EffectManager.SimpleMuzzleFlash(Guns.superMuzzleFlash, gameObject, ShadowGunVisual.muzzleChildName, true);
            }
            ShadowGunVisual visual = ShadowGunVisual.Get(GetModelTransform());
            if (visual) {
                visual.EjectCasing();
                if (gunIndex == Guns.Bazooka && visual.GetGunPoints(out Vector3 flamePos, out Vector3 nozzle)) {
                    Quaternion flameRot = Util.QuaternionSafeLookRotation(flamePos - nozzle);
                    if (Guns.backblastEffect)
                        EffectManager.SpawnEffect(Guns.backblastEffect, new EffectData { origin = flamePos, rotation = flameRot }, true);
                    if (Guns.backblastFlash)
                        EffectManager.SpawnEffect(Guns.backblastFlash, new EffectData { origin = flamePos, rotation = flameRot }, true);
                }
            }

            // Projectile guns spawn at the aim origin and skip the bullet. Without a prefab the
            // round is spent and nothing fires.
            if (gun.projectile) {
                if (gun.projectilePrefab) {
                    ProjectileManager.instance.FireProjectile(gun.projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(direction), gameObject,
                        damageStat * gun.damageCoefficient * SuperDamageMultiplier(), gun.force, RollCrit());
                }
                return;
            }

            // Uses hits from earlier shots, since the callback counts during Fire after this roll.
            // For example, critStat 10, critPerHit 5 and 3 earlier hits give a 25% chance.
            bool isCrit = gun.critPerHit > 0f
                ? Util.CheckRoll(critStat + gun.critPerHit * hits, characterBody.master)
                : RollCrit();
            BulletAttack bulletAttack = new BulletAttack {
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
                aimVector = direction,
                minSpread = superShot ? 0f : gun.minSpread,
                maxSpread = superShot ? Mathf.Min(gun.maxSpread, 1f) : gun.maxSpread,
                bulletCount = (uint)gun.pellets,
                damage = damageStat * gun.damageCoefficient * SuperDamageMultiplier(),
                procCoefficient = gun.procCoefficient,
                force = gun.force,
                isCrit = isCrit,
                falloffModel = gun.falloff,
                maxDistance = super && gunIndex == Guns.Sniper ? 2000f : gun.range,
                radius = gun.bulletRadius,
                smartCollision = true,
                stopperMask = gun.pierce ? LayerIndex.world.mask : LayerIndex.CommonMasks.bullet,
                tracerEffectPrefab = powered && gun.superTracer ? gun.superTracer : gun.tracer,
                hitEffectPrefab = powered && gun.superHitEffect ? gun.superHitEffect : gun.hitEffect,
                muzzleName = ShadowGunVisual.muzzleChildName,
                hitMask = LayerIndex.CommonMasks.bullet,
                damageType = DamageTypeCombo.GenericSecondary
            };
            // The callback is only added when hits matter.
            if (gun.critPerHit > 0f) bulletAttack.hitCallback = CountHits;
            if (gun.hasteOnHit) R2API.DamageAPI.AddModdedDamageType(ref bulletAttack.damageType, DamageTypes.gunHaste);
            if (gun.shredOnHit) R2API.DamageAPI.AddModdedDamageType(ref bulletAttack.damageType, DamageTypes.gunShred);
            bulletAttack.sniper = gun.weakPoints;
            bulletAttack.Fire();
        }

        /// <summary>
        /// Returns the enemy closest to the crosshair angle within 25° and the gun's range, or
        /// null.
        /// </summary>
        private HurtBox FindTarget(Ray aimRay) {
            BullseyeSearch search = new BullseyeSearch {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = gun.range,
                maxAngleFilter = 25f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            return search.GetResults().FirstOrDefault();
        }

        /// <summary>
        /// Super form multiplies damage by 1.5; otherwise it stays unchanged.
        /// </summary>
        private float SuperDamageMultiplier() {
            if (!super) return 1f;
            return 1.5f;
        }

        private bool IsSuper() {
            FormComponent formComponent = GetComponent<FormComponent>();
            return formComponent && formComponent.activeForm == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
        }

        /// <summary>
        /// The flag stops a second discard from setting a new redraw block or rolling another gun.
        /// </summary>
        private void Discard() {
            if (discarded) return;
            discarded = true;
            if (controller) {
                controller.heldGun = -1;
                controller.ammo = -1;
                controller.redrawBlockedUntil = Time.time + Guns.redrawDelay;
                // Only the authority rolls the next gun.
                if (isAuthority) controller.RollNext();
            }
        }

        public override void Update() {
            base.Update();
            if (arsenal) ArsenalUpdate();
        }

        /// <summary>
        /// Destroys the weak point viewer, plays the discard sound, discards and hides the gun
        /// model.
        /// </summary>
        public override void OnExit() {
            if (arsenal) { ArsenalExit(); base.OnExit(); return; }
            if (weakPointViewer) Destroy(weakPointViewer);
            Util.PlaySound(Guns.discardSound, gameObject);
            Discard();
            ShadowGunVisual visual = ShadowGunVisual.Get(GetModelTransform());
            if (visual) visual.Hide(true);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return (InterruptPriority)9;
        }

        /// <summary>
        /// A gunIndex of -1 is sent as 0; the fields must be read back in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write((byte)Mathf.Max(0, gunIndex));
            writer.Write(arsenal);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            gunIndex = reader.ReadByte();
            arsenal = reader.ReadBoolean();
        }
    }
}
