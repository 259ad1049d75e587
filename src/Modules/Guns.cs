/*
 * Builds the table of five gun definitions and the effect and projectile prefabs they use. Init
 * must run once before anything reads Guns.all. It fills each GunDef with fixed stats, then
 * derives its localization token, clones and tints vanilla tracer and muzzle effects, and loads
 * its icons. After that it builds the bazooka rocket, the Locked and Loaded and Arsenal visuals,
 * and the bazooka backblast effects. The Pistol to Sniper constants index into all, and the
 * builders after the loop read entries the loop has already filled, so both the array order and
 * the call order in Init matter. The helpers return null when a source asset is missing, which
 * leaves the matching fields null.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using ShadowTheHedgehog.Components;

namespace ShadowTheHedgehog.Modules {
    // Shadow's guns: pistol, shotgun, assault rifle, bazooka and sniper, with their stats and visuals.
    public class GunDef {
        /// <summary>
        /// Besides display, name builds nameToken, the names of the cloned tracer and muzzle
        /// prefabs, and the icon lookup key in Init.
        /// </summary>
        public string name;
        public string nameToken;
        public int magazine;
        /// <summary>
        /// Defaults to 1; only the Shotgun sets it, to 8.
        /// </summary>
        public int pellets = 1;
        public float damageCoefficient;
        public float procCoefficient;
        public float fireInterval;
        public bool automatic;
        public float minSpread;
        public float maxSpread;
        public float range;
        public float force;
        /// <summary>
        /// The Shotgun overrides this with Buckshot and the Sniper with None; the other guns keep
        /// the default.
        /// </summary>
        public BulletAttack.FalloffModel falloff = BulletAttack.FalloffModel.DefaultBullet;
        public bool pierce;
        // Recoil applied after each shot.
        public float recoil;
        // The bazooka fires a rocket instead of hitscan.
        public bool projectile;
        public float blastRadius;
        /// <summary>
        /// The Sniper is the only gun that widens this, to 0.5.
        /// </summary>
        public float bulletRadius = 0.3f;
        // Per-gun on-hit mechanics (0 disables).
        public float critPerHit;       // Pistol: crit chance per hit
        public bool hasteOnHit;        // Shotgun: hits haste the player, attack speed and movement speed
        public bool shredOnHit;        // Assault rifle: each hit strips armor, up to 10 stacks for 6s
        public bool weakPoints;        // Sniper: weak points
        public float blastRadiusPerEnemy; // Bazooka: the blast grows per enemy caught inside, up to the cap
        /// <summary>
        /// CreateBazookaRocket copies this, blastRadius and blastRadiusPerEnemy into the rocket's
        /// ShadowBazookaBlast; the Bazooka uses 5.
        /// </summary>
        public int blastMaxEnemies;
        // Super upgrade: a burst of damage when the gun is discarded (0 disables).
        public float superDiscardRadius;
        public float superDiscardDamage;
        public string fireSound;
        public string afterShotSound;
        /// <summary>
        /// tracerKey and muzzleKey are paths loaded through LegacyResourcesAPI, while hitKey and
        /// iconSkillKey are Addressables keys loaded through Load.
        /// </summary>
        public string tracerKey;
        public string hitKey;
        public string muzzleKey;
        public string iconSkillKey;
        /// <summary>
        /// Multiplies the vanilla prefab's own localScale and light range in ScaledEffect.
        /// </summary>
        public float muzzleScale = 1f;
        /// <summary>
        /// White leaves the cloned effects uncoloured, because ScaledEffect recolours only when the
        /// tint differs from white.
        /// </summary>
        public Color warmTint = Color.white;
        /// <summary>
        /// Stays null when tracerKey is empty, as it is for the Bazooka.
        /// </summary>
        public GameObject tracer;
        public GameObject hitEffect;
        public GameObject muzzleFlash;
        public GameObject projectilePrefab; // bazooka rocket
        public Sprite icon;
        /// <summary>
        /// Unlike icon, this has no fallback when the bundled texture is absent.
        /// </summary>
        public Sprite superIcon;
        // Locked and Loaded visuals (null when Chaos Spear is missing).
        public GameObject superTracer;
        public GameObject superHitEffect;
        public GameObject arsenalTracer;    // tracer for Arsenal
    }

    public static class Guns {
        /// <summary>
        /// These must match the order of the array built in Init, because CreateSuperVisuals and
        /// CreateBazookaRocket index all by them.
        /// </summary>
        public const int Pistol = 0;
        public const int Shotgun = 1;
        public const int Rifle = 2;
        public const int Bazooka = 3;
        public const int Sniper = 4;

        /// <summary>
        /// Null until Init runs.
        /// </summary>
        public static GunDef[] all;
        public static GameObject superMuzzleFlash; // burst at the muzzle
        public static GameObject superDissolveFlash; // burst of a dissolving super gun
        public static GameObject arsenalMissile;   // Arsenal's rocket
        public static GameObject arsenalBlastEffect; // its blast effect
        /// <summary>
        /// Used both as the missile's impact blast radius and as its ShadowBazookaBlast base
        /// radius, so the two stay equal.
        /// </summary>
        public const float arsenalMissileRadius = 22f;
        public static GameObject explosionEffect;
        public static GameObject backblastEffect;
        public static GameObject backblastFlash;
        public const float idleDiscardTime = 10f;
        public const float equipTime = 0.2f;
        public const string equipSound = "Play_shadow_gun_equip";
        public const string discardSound = "Play_shadow_gun_discard";
        public const float afterShotDelay = 0.22f;
        public const float redrawDelay = 1f;
        // On-hit mechanics.
        public const float hasteAttackSpeedPerStack = 0.025f; // Shotgun: +2.5% attack/move speed per stack
        /// <summary>
        /// At the 20-stack cap the bonus reaches 0.025 × 20 = 0.5.
        /// </summary>
        public const int hasteMaxStacks = 20;
        public const float hasteDuration = 4f;
        public const float shredArmorPerStack = 2f;           // Assault rifle: -2 armor per stack
        /// <summary>
        /// At the 10-stack cap armor drops by 2 × 10 = 20.
        /// </summary>
        public const int shredMaxStacks = 10;
        public const float shredDuration = 6f;

        /// <summary>
        /// Stats are set first; the loop and the builders after it derive everything else from
        /// them.
        /// </summary>
        public static void Init() {
            all = new GunDef[] {
                new GunDef {
                    name = "Pistol", magazine = 8, damageCoefficient = 1.4f, procCoefficient = 1f, fireInterval = 0.2f,
                    automatic = false, minSpread = 0f, maxSpread = 0.5f, range = 200f, force = 200f,
                    critPerHit = 8f,
                    superDiscardRadius = 6f, superDiscardDamage = 3f,
                    recoil = 1f,
                    fireSound = "Play_shadow_gun_pistol_01",
                    tracerKey = "Prefabs/Effects/Tracers/TracerCommandoDefault",
                    hitKey = "RoR2/Base/Commando/HitsparkCommando.prefab",
                    muzzleKey = "Prefabs/Effects/MuzzleFlashes/Muzzleflash1",
                    muzzleScale = 1.4f,
                    warmTint = new Color(1f, 0.95f, 0.8f),
                    iconSkillKey = "RoR2/Base/Bandit2/ResetRevolver.asset"
                },
                new GunDef {
                    name = "Shotgun", magazine = 3, damageCoefficient = 0.5f, pellets = 8, procCoefficient = 0.5f,
                    fireInterval = 0.5f, automatic = false, minSpread = 0f, maxSpread = 6f, range = 60f, force = 300f,
                    falloff = BulletAttack.FalloffModel.Buckshot,
                    hasteOnHit = true,
                    superDiscardRadius = 8f, superDiscardDamage = 4f,
                    recoil = 3f,
                    fireSound = "Play_shadow_gun_shotgun",
                    afterShotSound = "Play_shadow_gun_pump",
                    tracerKey = "Prefabs/Effects/Tracers/TracerCommandoDefault",
                    hitKey = "RoR2/Base/Commando/HitsparkCommando.prefab",
                    muzzleKey = "Prefabs/Effects/MuzzleFlashes/Muzzleflash1",
                    muzzleScale = 2.4f,
                    warmTint = new Color(1f, 0.78f, 0.5f),
                    iconSkillKey = "RoR2/Base/Bandit2/FireShotgun2.asset"
                },
                new GunDef {
                    name = "Assault Rifle", magazine = 25, damageCoefficient = 0.5f, procCoefficient = 0.4f,
                    fireInterval = 0.08f, automatic = true, minSpread = 0f, maxSpread = 1.5f, range = 150f, force = 80f,
                    shredOnHit = true,
                    superDiscardRadius = 8f, superDiscardDamage = 4f,
                    recoil = 0.6f,
                    fireSound = "Play_shadow_gun_machinegun",
                    tracerKey = "Prefabs/Effects/Tracers/TracerCommandoDefault",
                    hitKey = "RoR2/Base/Commando/HitsparkCommando.prefab",
                    muzzleKey = "Prefabs/Effects/MuzzleFlashes/Muzzleflash1",
                    muzzleScale = 1.8f,
                    iconSkillKey = "RoR2/Base/Commando/CommandoBodyBarrage.asset"
                },
                new GunDef {
                    name = "Bazooka", magazine = 1, damageCoefficient = 10f, procCoefficient = 1f, fireInterval = 0.6f,
                    automatic = false, range = 300f, force = 2500f,
                    projectile = true, blastRadius = 8f, recoil = 6f,
                    blastRadiusPerEnemy = 1.5f, blastMaxEnemies = 5,
                    superDiscardRadius = 14f, superDiscardDamage = 8f,
                    fireSound = "Play_shadow_gun_rpg",
                    muzzleKey = "Prefabs/Effects/MuzzleFlashes/Muzzleflash1",
                    muzzleScale = 2.8f,
                    warmTint = new Color(1f, 0.65f, 0.4f),
                    iconSkillKey = "RoR2/Base/Toolbot/ToolbotBodyFireGrenadeLauncher.asset"
                },
                new GunDef {
                    name = "Sniper", magazine = 3, damageCoefficient = 4.3f, procCoefficient = 1f,
                    fireInterval = 0.9f, automatic = false, minSpread = 0f, maxSpread = 0f, range = 1000f, force = 600f,
                    weakPoints = true, pierce = true, falloff = BulletAttack.FalloffModel.None, recoil = 4f, bulletRadius = 0.5f,
                    superDiscardRadius = 10f, superDiscardDamage = 5f,
                    fireSound = "Play_shadow_gun_sniper",
                    tracerKey = "Prefabs/Effects/Tracers/TracerCommandoDefault",
                    hitKey = "RoR2/Base/Commando/HitsparkCommando.prefab",
                    muzzleKey = "Prefabs/Effects/MuzzleFlashes/Muzzleflash1",
                    muzzleScale = 2.4f,
                    warmTint = new Color(1f, 0.88f, 0.6f),
                    iconSkillKey = "RoR2/DLC1/Railgunner/RailgunnerBodyFireSnipeHeavy.asset"
                }
            };

            // Each gun gets its token, effects and icons in turn; no step here depends on another
            // gun.
            foreach (GunDef gun in all) {
                // For example, "Assault Rifle" becomes
                // GALDERIO_SHADOW_THE_HEDGEHOG_BODY_GUN_ASSAULT_RIFLE.
                gun.nameToken = "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_GUN_" + gun.name.ToUpperInvariant().Replace(' ', '_');
                // The clone is named without spaces, so "Assault Rifle" gives
                // ShadowGunTracerAssaultRifle.
                gun.tracer = string.IsNullOrEmpty(gun.tracerKey) ? null : ScaledEffect(LegacyResourcesAPI.Load<GameObject>(gun.tracerKey), "ShadowGunTracer" + gun.name.Replace(" ", ""), 1f, gun.warmTint);
                // The vanilla hit effect is used as it is, not cloned or tinted; a null key, as
                // for the Bazooka, returns null from Load.
                gun.hitEffect = Load<GameObject>(gun.hitKey);
                // Every gun has a muzzleKey, so each one gets its own scaled, tinted muzzle flash
                // clone.
                gun.muzzleFlash = ScaledEffect(LegacyResourcesAPI.Load<GameObject>(gun.muzzleKey), "ShadowGunMuzzleflash" + gun.name.Replace(" ", ""), gun.muzzleScale, gun.warmTint);
                // bundled gun icons
                string iconName = gun.name == "Assault Rifle" ? "Rifle" : gun.name;
                gun.icon = ShadowModel.Icon("texGun" + iconName);
                gun.superIcon = ShadowModel.Icon("texSuperGun" + iconName);
                // The fallback is the vanilla skill's icon, and texSonicBoomIcon if that skill
                // fails to load.
                if (!gun.icon) { // fallback to a vanilla skill icon
                    SkillDef sd = Load<SkillDef>(gun.iconSkillKey);
                    gun.icon = sd ? sd.icon : ShadowModel.Icon("texSonicBoomIcon");
                }
            }
            // This must come after the loop and the array setup, since CreateBazookaRocket reads
            // blastRadius, blastRadiusPerEnemy and blastMaxEnemies from all[Bazooka].
            all[Bazooka].projectilePrefab = CreateBazookaRocket(Load<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab"));
            // This writes superTracer, superHitEffect and arsenalTracer into entries of all, so it
            // needs the array filled first.
            CreateSuperVisuals();
            explosionEffect = Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab");
            // With a bool as the fourth argument, this resolves to the untinted overload, so the
            // smoke keeps its vanilla colours and is not parented.
            backblastEffect = ScaledEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MuzzleFlashes/Bandit2SmokeBombMini"), "ShadowBazookaBackblastSmoke", 0.6f, false);
            // The flash reuses the Bazooka's muzzle scale and warm tint but is not parented to the
            // referenced transform.
            backblastFlash = ScaledEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MuzzleFlashes/Muzzleflash1"), "ShadowBazookaBackblastFlash", 2.8f, all[Bazooka].warmTint, false);
        }

        // Locked and Loaded visuals, built from Chaos Spear's materials.
        static void CreateSuperVisuals() {
            // The early return also skips building arsenalMissile and arsenalBlastEffect, so those
            // stay null along with every super and Arsenal tracer.
            if (!ChaosBulletVisuals.Ready) {
                Log.Warning("[Shadow] Locked and Loaded: Chaos Spear materials missing, Super guns use the normal look");
                return;
            }
            superMuzzleFlash = ChaosBulletVisuals.CreateBurst("ShadowSuperGunMuzzle", 0.7f, 8, true);
            superDissolveFlash = ChaosBulletVisuals.CreateBurst("ShadowSuperGunDissolve", 1f, 12, false);
            // Impact bursts.
            GameObject bigImpact = ChaosBulletVisuals.CreateBurst("ShadowSuperGunImpact", 0.8f, 10, false);
            GameObject smallImpact = ChaosBulletVisuals.CreateBurst("ShadowSuperGunImpactSmall", 0.5f, 6, false);
            all[Pistol].superTracer = ChaosBulletVisuals.CreateTracer("ShadowSuperTracerPistol", 0.3f, 380f, true);
            all[Pistol].superHitEffect = bigImpact;
            all[Shotgun].superTracer = ChaosBulletVisuals.CreateTracer("ShadowSuperTracerShotgun", 0.2f, 320f);
            all[Shotgun].superHitEffect = smallImpact;
            all[Rifle].superTracer = ChaosBulletVisuals.CreateTracer("ShadowSuperTracerRifle", 0.22f, 420f);
            all[Rifle].superHitEffect = smallImpact;
            all[Sniper].superTracer = ChaosBulletVisuals.CreateTracer("ShadowSuperTracerSniper", 0.6f, 700f, true);
            all[Sniper].superHitEffect = bigImpact;
            // The Bazooka gets only a super hit effect; neither a superTracer nor an arsenalTracer
            // is made for it, so those stay null.
            all[Bazooka].superHitEffect = bigImpact;

            // Arsenal's own tracers.
            all[Pistol].arsenalTracer = ChaosBulletVisuals.CreateTracer("ShadowArsenalTracerPistol", 0.5f, 420f, true);
            all[Shotgun].arsenalTracer = ChaosBulletVisuals.CreateTracer("ShadowArsenalTracerShotgun", 0.32f, 360f);
            all[Rifle].arsenalTracer = ChaosBulletVisuals.CreateTracer("ShadowArsenalTracerRifle", 0.34f, 460f);
            all[Sniper].arsenalTracer = ChaosBulletVisuals.CreateTracer("ShadowArsenalTracerSniper", 1f, 800f, true);
            // Arsenal's missile blast, with a screen shake.
            arsenalBlastEffect = ChaosBulletVisuals.CreateBurst("ShadowArsenalBlast", 7f, 28, false);
            // CreateBurst can return null, and the shake is added only when the burst exists.
            if (arsenalBlastEffect) {
                // The effect lives 1.5 seconds, which outlasts the 0.8 second shake.
                arsenalBlastEffect.GetComponent<DestroyOnTimer>().duration = 1.5f;
                ShakeEmitter shake = arsenalBlastEffect.AddComponent<ShakeEmitter>();
                shake.duration = 0.8f;
                shake.radius = 150f;
                shake.amplitudeTimeDecay = true;
                // Keeps the shake radius at 150 even though the burst itself is built large.
                shake.scaleShakeRadiusWithLocalScale = false;
                shake.wave = new Wave { amplitude = 2.2f, frequency = 28f, cycleOffset = 0f };
            }
            // This has to follow the blast effect creation above, because CreateArsenalMissile
            // assigns arsenalBlastEffect to the rocket's impact.
            arsenalMissile = CreateArsenalMissile(Load<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab"));
        }

        // A large gravity-free rocket with a wide blast and no falloff.
        static GameObject CreateArsenalMissile(GameObject original) {
            // With no source prefab there is no missile, and arsenalMissile stays null.
            if (!original) return null;
            // The true flag asks PrefabAPI to register the clone for networking; the effect clones
            // in ScaledEffect pass false.
            GameObject rocket = PrefabAPI.InstantiateClone(original, "ShadowArsenalMissile", true);
            rocket.transform.localScale *= 3f;
            // The true flag includes inactive children, so no rigidbody in the rocket keeps
            // gravity and the rocket flies straight.
            foreach (Rigidbody rb in rocket.GetComponentsInChildren<Rigidbody>(true)) rb.useGravity = false;
            ProjectileSimple simple = rocket.GetComponent<ProjectileSimple>();
            if (simple) {
                simple.desiredForwardSpeed = 120f;
                // The impact explosion's own lifetime below is set to 3.5, shorter than this 4.
                simple.lifetime = 4f;
                simple.updateAfterFiring = true;
            }
            // Chaos Spear's ghost.
            ProjectileController controller = rocket.GetComponent<ProjectileController>();
            // Without the yellow ghost, the vanilla ghost and proc coefficient are left as they
            // are.
            if (controller && ChaosSpearVisuals.yellowGhost) {
                controller.ghostPrefab = ChaosSpearVisuals.yellowGhost;
                controller.procCoefficient = 1f;
            }
            ProjectileImpactExplosion impact = rocket.GetComponent<ProjectileImpactExplosion>();
            if (impact) {
                impact.blastRadius = arsenalMissileRadius;
                impact.blastDamageCoefficient = 1f;
                impact.blastProcCoefficient = 1f;
                // With no falloff, every target inside the 22-unit radius takes the full blast.
                impact.falloffModel = BlastAttack.FalloffModel.None;
                impact.lifetime = 3.5f;
                if (arsenalBlastEffect) impact.explosionEffect = arsenalBlastEffect;
            }
            // The blast component is set to the same fixed radius as the impact, with no growth
            // per enemy.
            ShadowBazookaBlast blast = rocket.AddComponent<ShadowBazookaBlast>();
            blast.baseRadius = arsenalMissileRadius;
            blast.radiusPerEnemy = 0f;
            blast.maxEnemies = 1;
            blast.alwaysShowEffect = true;
            blast.falloff = BlastAttack.FalloffModel.None;
            // The missile is registered with Content before it is returned.
            Content.AddProjectilePrefab(rocket);
            return rocket;
        }

        static GameObject CreateBazookaRocket(GameObject original) {
            // A missing source leaves all[Bazooka].projectilePrefab null.
            if (!original) return null;
            GameObject rocket = PrefabAPI.InstantiateClone(original, "ShadowBazookaRocket", true);
            ProjectileImpactExplosion impact = rocket.GetComponent<ProjectileImpactExplosion>();
            if (impact) {
                impact.blastRadius = all[Bazooka].blastRadius;
                impact.blastDamageCoefficient = 1f; // damage is the gun's own coefficient; the blast grows in width, not power
                impact.blastProcCoefficient = 1f;
                impact.falloffModel = (BlastAttack.FalloffModel)3; // the model ShadowBazookaBlast gives each blast
            } else Log.Error("[Shadow] Locked and Loaded: bazooka rocket has no ProjectileImpactExplosion");
            // For example, the base radius 8, a growth of 1.5 per enemy and a cap of 5 enemies all
            // come from the Bazooka entry.
            ShadowBazookaBlast blast = rocket.AddComponent<ShadowBazookaBlast>();
            blast.baseRadius = all[Bazooka].blastRadius;
            blast.radiusPerEnemy = all[Bazooka].blastRadiusPerEnemy;
            blast.maxEnemies = all[Bazooka].blastMaxEnemies;
            Content.AddProjectilePrefab(rocket);
            return rocket;
        }

        // A copy of a vanilla effect at a fixed size, optionally tinted.
        static GameObject ScaledEffect(GameObject original, string name, float scale, bool parent = true) {
            // Passing white makes the full overload skip every recolour step, so only the scale
            // changes.
            return ScaledEffect(original, name, scale, Color.white, parent);
        }

        /// <summary>
        /// Multiplies channel by channel and keeps alpha, so (0.8, 0.6, 0.4) tinted by (1, 0.78,
        /// 0.5) becomes (0.8, 0.468, 0.2).
        /// </summary>
        static Color Tint(Color c, Color tint) {
            return new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b, c.a);
        }

        static ParticleSystem.MinMaxGradient Tint(ParticleSystem.MinMaxGradient g, Color tint) {
            switch (g.mode) {
                case ParticleSystemGradientMode.Color: return new ParticleSystem.MinMaxGradient(Tint(g.color, tint));
                case ParticleSystemGradientMode.TwoColors: return new ParticleSystem.MinMaxGradient(Tint(g.colorMin, tint), Tint(g.colorMax, tint));
                // Gradient and random-colour modes are returned unchanged, so those particle
                // systems keep their vanilla colours.
                default: return g;
            }
        }

        /// <summary>
        /// Clones a vanilla effect, bakes in a fixed size and optional tint, strips its sound and
        /// pooling, and registers the result.
        /// </summary>
        static GameObject ScaledEffect(GameObject original, string name, float scale, Color tint, bool parent = true) {
            // The error names the clone, and the caller's field ends up null.
            if (!original) { Log.Error("[Shadow] Locked and Loaded: missing effect for " + name); return null; }
            GameObject clone = PrefabAPI.InstantiateClone(original, name, false);
            // The scale multiplies the original's own scale; for example, the Shotgun muzzle flash
            // becomes 2.4 times the vanilla size.
            clone.transform.localScale = original.transform.localScale * scale;
            bool recolor = tint != Color.white;
            foreach (ParticleSystem ps in clone.GetComponentsInChildren<ParticleSystem>(true)) {
                ParticleSystem.MainModule main = ps.main;
                // Hierarchy makes each particle system follow the clone's scaled transform, so the
                // particles grow along with the effect.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                if (recolor) main.startColor = Tint(main.startColor, tint);
            }
            foreach (Light light in clone.GetComponentsInChildren<Light>(true)) {
                // A light's range ignores transform scale, so it is multiplied by the same factor
                // here.
                light.range *= scale;
                if (recolor) light.color = Tint(light.color, tint);
            }
            if (recolor) {
                foreach (LineRenderer lr in clone.GetComponentsInChildren<LineRenderer>(true)) {
                    lr.startColor = Tint(lr.startColor, tint);
                    lr.endColor = Tint(lr.endColor, tint);
                }
                foreach (TrailRenderer tr in clone.GetComponentsInChildren<TrailRenderer>(true)) {
                    tr.startColor = Tint(tr.startColor, tint);
                    tr.endColor = Tint(tr.endColor, tint);
                }
            }
            EffectComponent effect = clone.GetComponent<EffectComponent>();
            if (!effect) effect = clone.AddComponent<EffectComponent>();
            // With applyScale off, the spawn request's scale cannot override the size baked in
            // above.
            effect.applyScale = false;
            // An empty name clears any sound the vanilla effect played.
            effect.soundName = "";
            VFXAttributes vfx = clone.GetComponent<VFXAttributes>();
            if (!vfx) vfx = clone.AddComponent<VFXAttributes>();
            // Pooling is turned off and the pooling helpers are destroyed at once, so each spawn
            // uses this clone and not a pooled vanilla instance.
            vfx.DoNotPool = true;
            foreach (EffectManagerHelper helper in clone.GetComponentsInChildren<EffectManagerHelper>(true)) Object.DestroyImmediate(helper);
            // Such effects stay where they spawn and do not follow the transform they reference.
            if (!parent) effect.parentToReferencedTransform = false;
            Assets.RegisterEffect(clone);
            return clone;
        }

        static T Load<T>(string key) where T : Object {
            // A null or empty key returns null without logging; this is how the Bazooka's missing
            // hitKey is handled.
            if (string.IsNullOrEmpty(key)) return null;
            try {
                // WaitForCompletion blocks until the asset is loaded, so Init runs synchronously.
                return UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            } catch (System.Exception e) {
                Log.Error("[Shadow] Locked and Loaded: could not load " + key + ": " + e.Message);
                return null;
            }
        }
    }
}
