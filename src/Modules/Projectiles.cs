/*
 * Builds and registers the projectile prefabs for Shadow's attacks by cloning stock projectile
 * prefabs and retuning their components. RegisterProjectiles is the entry point. It makes the
 * shared tinted material, then builds the sonic boom, the cross slash, the melee punch and kick,
 * and three levels each of normal and homing chaos spear. It hands all ten prefabs to the content
 * registry and then clears a ghost-reference field on each controller. Finished prefabs live in
 * static fields so other code can fire them, and ghost visuals come from the mod's asset bundle
 * when the named asset exists.
 */
using R2API;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;
using ShadowTheHedgehog.Components;

namespace ShadowTheHedgehog.Modules {
	static class Projectiles {
		/// <summary>
		/// Copy of the stock ghost-effect material with a custom ramp and tint. It must exist
		/// before the super melee ghosts are built, since they receive it.
		/// </summary>
		internal static Material superProjectileMaterial;

		internal static GameObject sonicBoomPrefab;
		internal static GameObject superSonicBoomPrefab;
		/// <summary>
		/// Indexed by spear level 0 to 2; the super array holds the homing versions at the same
		/// index.
		/// </summary>
		internal static GameObject[] chaosSpearPrefabs = new GameObject[3];
		internal static GameObject[] superChaosSpearPrefabs = new GameObject[3];
		internal static GameObject superMeleePunchProjectilePrefab;
		internal static GameObject superMeleeKickProjectilePrefab;

		internal static void RegisterProjectiles() {
			// Runs first because CreateSuperMeleeProjectile hands superProjectileMaterial to its
			// ghosts.
			CreateProjectileMaterial();

			CreateSonicBoom();
			CreateSuperSonicBoom();
			CreateSuperMeleeProjectile();
			CreateChaosSpears();

			// Registration happens only after every prefab above is fully configured.
			AddProjectile(sonicBoomPrefab);
			AddProjectile(superSonicBoomPrefab);
			AddProjectile(superMeleePunchProjectilePrefab);
			AddProjectile(superMeleeKickProjectilePrefab);
			foreach (GameObject prefab in chaosSpearPrefabs)
				AddProjectile(prefab);
			foreach (GameObject prefab in superChaosSpearPrefabs)
				AddProjectile(prefab);

			// ClearGhostReference skips null prefabs and controllers without a ghostPrefab, so it
			// can run over every prefab.
			foreach (GameObject go in new GameObject[] { sonicBoomPrefab, superSonicBoomPrefab,
												superMeleePunchProjectilePrefab, superMeleeKickProjectilePrefab })
				ClearGhostReference(go);
			foreach (GameObject go in chaosSpearPrefabs)
				ClearGhostReference(go);
			foreach (GameObject go in superChaosSpearPrefabs)
				ClearGhostReference(go);
		}

		internal static void AddProjectile(GameObject projectileToAdd) {
			Content.AddProjectilePrefab(projectileToAdd);
		}

		#region material

		static void CreateProjectileMaterial() {
			// new Material copies the loaded material, so the stock one is left untouched by the
			// changes below.
			superProjectileMaterial = new Material(LegacyResourcesAPI.Load<Material>("Materials/matGhostEffect"));
			superProjectileMaterial.SetTexture("_RemapTex", Assets.mainAssetBundle.LoadAsset<Texture>("texRampSuperProjectile"));
			superProjectileMaterial.SetColor("_TintColor", new Color(1f, 0.8f, 0f));
			superProjectileMaterial.SetFloat("_FresnelPower", 1);
			superProjectileMaterial.SetFloat("_AlphaBoost", 2f);
		}
		#endregion

		#region sonic boom
		static void CreateSonicBoom() {
			sonicBoomPrefab = CloneProjectilePrefab("LemurianBigFireball", "ShadowBoomProjectile");

			sonicBoomPrefab.transform.localScale *= 0.5f;

			var impactExplosion = sonicBoomPrefab.GetComponent<ProjectileImpactExplosion>();
			// Resets the explosion to neutral defaults first, which also resets damageType to
			// Generic. The lines below override only what this attack needs, and damageSource is
			// set later so the reset does not erase it.
			InitializeImpactExplosion(impactExplosion);

			impactExplosion.blastRadius = 4f;
			// Explodes on the first enemy or world contact. With timerAfterImpact false and
			// lifetimeAfterImpact 0 there is no delay after impact, and lifetime 1 caps the flight
			// time.
			impactExplosion.destroyOnEnemy = true;
			impactExplosion.destroyOnWorld = true;
			impactExplosion.lifetime = 1f;
			impactExplosion.impactEffect = Assets.sonicBoomImpactEffect;
			impactExplosion.timerAfterImpact = false;
			impactExplosion.lifetimeAfterImpact = 0;

			sonicBoomPrefab.GetComponent<ProjectileDamage>().damageType.damageSource = DamageSource.Secondary;

			var buffComponent = sonicBoomPrefab.AddComponent<ProjectileInflictTimedBuff>();
			buffComponent.buffDef = Buffs.sonicBoomDebuff;
			buffComponent.duration = StaticValues.sonicBoomDebuffDuration;

			ProjectileController projectileController = sonicBoomPrefab.GetComponent<ProjectileController>();
			// The asset is only checked for here, and CreateGhostPrefab loads it again; without it
			// the cloned fireball's ghost stays.
			if (Assets.mainAssetBundle.LoadAsset<GameObject>("SonicBoomGhost") != null)
				projectileController.ghostPrefab = CreateGhostPrefab("SonicBoomGhost");
			// An empty start sound silences the launch sound inherited from the clone.
			projectileController.startSound = "";
			projectileController.allowPrediction = true;
		}
		#endregion
		#region cross slash
		static void CreateSuperSonicBoom() {
			superSonicBoomPrefab = CloneProjectilePrefab("LemurianBigFireball", "SuperShadowBoomProjectile");

			// Uses 0.8 of the fireball's scale against the sonic boom's 0.5; blast radius 6
			// against 4 and lifetime 1.3 against 1 follow the same pattern.
			superSonicBoomPrefab.transform.localScale *= 0.8f;

			var impactExplosion = superSonicBoomPrefab.GetComponent<ProjectileImpactExplosion>();
			InitializeImpactExplosion(impactExplosion);

			impactExplosion.blastRadius = 6f;
			impactExplosion.destroyOnEnemy = true;
			impactExplosion.destroyOnWorld = true;
			impactExplosion.lifetime = 1.3f;
			impactExplosion.impactEffect = Assets.crossSlashImpactEffect;
			impactExplosion.timerAfterImpact = false;
			impactExplosion.lifetimeAfterImpact = 0;

			superSonicBoomPrefab.GetComponent<ProjectileDamage>().damageType.damageSource = DamageSource.Secondary;

			var buffComponent = superSonicBoomPrefab.AddComponent<ProjectileInflictTimedBuff>();
			buffComponent.buffDef = Buffs.crossSlashDebuff;
			// Fixed 5-second duration, where the sonic boom takes its duration from StaticValues.
			buffComponent.duration = 5f;

			ProjectileController projectileController = superSonicBoomPrefab.GetComponent<ProjectileController>();
			// Trigger colliders do not set off an impact for this projectile.
			projectileController.canImpactOnTrigger = false;
			if (Assets.mainAssetBundle.LoadAsset<GameObject>("CrossSlashGhost") != null)
				projectileController.ghostPrefab = CreateGhostPrefab("CrossSlashGhost");
			projectileController.startSound = "";
			projectileController.allowPrediction = true;
		}
		#endregion

		/// <summary>
		/// Looks up a public field by either name through reflection and sets it to null if found,
		/// so the directly assigned ghostPrefab is the only ghost reference left on the controller.
		/// If neither field exists, nothing changes.
		/// </summary>
		static void ClearGhostReference(GameObject projectile) {
			if (!projectile) return;
			var controller = projectile.GetComponent<ProjectileController>();
			if (controller && controller.ghostPrefab) {
				var field = typeof(ProjectileController).GetField("ghostPrefabAddress")
						?? typeof(ProjectileController).GetField("ghostPrefabReference");
				if (field != null)
					field.SetValue(controller, null);
			}
		}

		#region chaos spear
		static void CreateChaosSpears() {
			ChaosSpearVisuals.Create();
			for (int i = 0; i < 3; i++) {
				// Only level 3 (i == 2) has its own size, while levels 1 and 2 share the base
				// size. The homing copy multiplies that size; for example, a multiplier of 1.5 on
				// a size of 2 gives 3.
				float scale = i == 2 ? StaticValues.chaosSpearLevel3Size : StaticValues.chaosSpearBaseSize;
				// Names count from 1 while the index counts from 0, so i = 0 gives
				// ShadowChaosSpearL1 and ShadowSuperChaosSpearL1.
				chaosSpearPrefabs[i] = CreateChaosSpear("ShadowChaosSpearL" + (i + 1), i, scale);
				superChaosSpearPrefabs[i] = CreateChaosSpear("ShadowSuperChaosSpearL" + (i + 1), i, scale * StaticValues.superChaosSpearSizeMultiplier, true);
			}
		}
		/// <summary>
		/// level is zero-based and indexes StaticValues.chaosSpearProcCoefficient and
		/// DamageTypes.chaosSpearLevel, so it must be 0, 1 or 2; homing adds target finding and
		/// steering.
		/// </summary>
		static GameObject CreateChaosSpear(string name, int level, float size, bool homing = false) {
			GameObject projectile = CloneProjectilePrefab("FMJRamping", name);
			projectile.transform.localScale *= size;

			ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
			ProjectileSimple projectileSimple = projectile.GetComponent<ProjectileSimple>();
			ProjectileOverlapAttack overlapAttack = projectile.GetComponent<ProjectileOverlapAttack>();
			ProjectileController projectileController = projectile.GetComponent<ProjectileController>();

			projectileDamage.damage = 1;
			// Assigning Generic replaces the whole damageType, including any damage source from
			// the clone, so damageSource has to be set after this line, not before.
			projectileDamage.damageType = DamageType.Generic;
			projectileDamage.damageType.damageSource = DamageSource.Secondary;

			projectileSimple.desiredForwardSpeed = StaticValues.chaosSpearSpeed;
			projectileSimple.lifetime = StaticValues.chaosSpearLifetime;
			// Speed stays at desiredForwardSpeed for the whole lifetime.
			projectileSimple.enableVelocityOverLifetime = false;
			projectileSimple.lifetimeExpiredEffect = null;

			float procCoefficient = overlapAttack.overlapProcCoefficient = StaticValues.chaosSpearProcCoefficient[level];
			// A fresh empty event drops any server-hit listeners carried over from the cloned
			// prefab.
			overlapAttack.onServerHit = new UnityEvent();
			// level-1 is single-target, so it must not pierce
			if (level == 0) {
				overlapAttack.maximumOverlapTargets = 1;
				projectile.AddComponent<DestroyProjectileOnFirstHit>();
			}

			projectileController.procCoefficient = procCoefficient; // proc coefficient which overlaps use
			projectileController.startSound = ""; // remove beginning sound
			projectileController.allowPrediction = true; // allow client predictions
			// Level 3 gets the red ghost and levels 1 and 2 the yellow one. If the chosen ghost is
			// null, the cloned prefab's ghost is kept.
			GameObject spearGhost = level == 2 ? ChaosSpearVisuals.redGhost : ChaosSpearVisuals.yellowGhost;
			if (spearGhost) projectileController.ghostPrefab = spearGhost;

			// Tags the projectile's hits with this level's modded damage type.
			var holder = projectile.AddComponent<DamageAPI.ModdedDamageTypeHolderComponent>();
			holder.Add(DamageTypes.chaosSpearLevel[level]);

			if (homing) {
				// Lets the forward speed keep following the direction the steering turns the spear
				// to, not only the launch direction.
				projectileSimple.updateAfterFiring = true;
				// The steering reads its target from a ProjectileTargetComponent, so one is added
				// unless the clone already has it.
				if (!projectile.GetComponent<ProjectileTargetComponent>())
					projectile.AddComponent<ProjectileTargetComponent>();
				var targetFinder = projectile.AddComponent<ProjectileDirectionalTargetFinder>();
				targetFinder.lookRange = StaticValues.superChaosSpearHomingRange;
				targetFinder.lookCone = StaticValues.superChaosSpearHomingCone;
				// Searches every 0.1 s (ten times a second) even while holding a target, so the
				// spear can switch targets. allowTargetLoss lets it drop a target that leaves the
				// cone or line of sight.
				targetFinder.targetSearchInterval = 0.1f;
				targetFinder.onlySearchIfNoTarget = false;
				targetFinder.allowTargetLoss = true;
				targetFinder.testLoS = true;
				targetFinder.ignoreAir = false;
				// Infinite tolerance means flying enemies are never excluded because of their
				// altitude.
				targetFinder.flierAltitudeTolerance = Mathf.Infinity;
				var steerTowardTarget = projectile.AddComponent<ProjectileSteerTowardTarget>();
				steerTowardTarget.rotationSpeed = StaticValues.superChaosSpearTurnSpeed;
				// yAxisOnly false lets the spear turn in pitch as well as yaw.
				steerTowardTarget.yAxisOnly = false;
			}

			return projectile;
		}
		#endregion

		#region melee
		static void CreateSuperMeleeProjectile() {
			// The punch is built first because CreateOtherSuperMeleeProjectile clones it for the
			// kick, which inherits every setting below.
			superMeleePunchProjectilePrefab = CloneProjectilePrefab("FMJRamping", "SuperShadowMeleePunchProjectile");

			ProjectileDamage projectileDamage = superMeleePunchProjectilePrefab.GetComponent<ProjectileDamage>();
			ProjectileSimple projectileSimple = superMeleePunchProjectilePrefab.GetComponent<ProjectileSimple>();
			ProjectileOverlapAttack overlapAttack = superMeleePunchProjectilePrefab.GetComponent<ProjectileOverlapAttack>();

			projectileDamage.damage = 1;
			projectileDamage.damageType.damageSource = DamageSource.Primary;

			projectileSimple.lifetime = 0.5f;
			projectileSimple.enableVelocityOverLifetime = true;
			// The speed multiplier eases from 1 at time 0 down to 0.2 at time 0.75, so the
			// projectile starts fast and slows.
			projectileSimple.velocityOverLifetime = AnimationCurve.EaseInOut(0, 1, 0.75f, 0.2f);
			projectileSimple.lifetimeExpiredEffect = null;

			// A zero proc coefficient here and on the controller means hits trigger no on-hit item
			// effects.
			overlapAttack.overlapProcCoefficient = 0;
			overlapAttack.impactEffect = null;
			// Set to null here, where the spears get an empty event instead.
			overlapAttack.onServerHit = null;

			ProjectileController projectileController = superMeleePunchProjectilePrefab.GetComponent<ProjectileController>();
			projectileController.procCoefficient = 0; // proc coefficient which overlaps use
			if (Assets.mainAssetBundle.LoadAsset<GameObject>("SuperMeleePunchGhost") != null)
				projectileController.ghostPrefab = CreateGhostPrefab("SuperMeleePunchGhost", superProjectileMaterial);
			projectileController.startSound = ""; // remove beginning sound
			projectileController.allowPrediction = true; // allow client predictions

			// new ghosts for the kick
			superMeleeKickProjectilePrefab = CreateOtherSuperMeleeProjectile("SuperMeleeKickGhost", "SuperShadowMeleeKickProjectile");

			// custom mesh per ability (fists vs shoe)
			ApplyGhostMesh(projectileController.ghostPrefab, "superfists.bin");
			// The kick's ghost is read back from its own controller, which
			// CreateOtherSuperMeleeProjectile set when the kick ghost asset exists.
			ApplyGhostMesh(superMeleeKickProjectilePrefab.GetComponent<ProjectileController>().ghostPrefab, "supershoe.bin");
		}

		// Swaps a ghost's mesh to a mesh read from an embedded resource.
		// Binary layout:
		//   "SGM1" | verticesLength (int32) | trianglesLength (int32) | vertices (3*float32 each) | triangle indices (3*int32 each)
		static void ApplyGhostMesh(GameObject ghost, string resource) {
			// A null ghost is skipped without logging.
			if (!ghost) return;
			try {
				// Any failure, such as a missing resource or a file shorter than its counts claim,
				// is caught below and logged. In that case the ghost keeps its mesh, since the
				// mesh is only assigned at the end.
				using (var stream = ShadowModel.Resource(resource))
				using (var reader = new System.IO.BinaryReader(stream)) {
					// The four header characters are read as text and compared to SGM1; any other
					// header returns without changing the ghost.
					string magic = new string(reader.ReadChars(4));
					if (magic != "SGM1") return;
					int vertexCount = reader.ReadInt32();
					// This counts triangles, not indices, and each triangle reads three int32
					// values, so a count of 2 reads 6 indices. The whole file is 12 header bytes,
					// plus 12 per vertex, plus 12 per triangle.
					int triangleCount = reader.ReadInt32();

					var vertices = new Vector3[vertexCount];
					for (int i = 0; i < vertexCount; i++)
						vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

					var triangles = new int[triangleCount * 3];
					for (int i = 0; i < triangles.Length; i++)
						triangles[i] = reader.ReadInt32();

					var mesh = new Mesh();
					mesh.name = resource;
					mesh.vertices = vertices;
					mesh.triangles = triangles;
					// The file holds only positions and indices, so normals are computed here for
					// lighting and bounds for culling.
					mesh.RecalculateNormals();
					mesh.RecalculateBounds();

					// reset the mesh's rotation
					var meshFilter = ghost.GetComponentInChildren<MeshFilter>(true);
					// Only the first MeshFilter found is changed, inactive ones included; a ghost
					// with none keeps its mesh.
					if (meshFilter) {
						meshFilter.sharedMesh = mesh;
						meshFilter.transform.localRotation = Quaternion.identity;
					}
				}
			} catch (Exception ex) {
				Log.Error("[Shadow] ghost mesh " + resource + ": " + ex);
			}
		}

		/// <summary>
		/// Clones the finished punch prefab under a new name, so it shares every punch setting, and
		/// swaps only the ghost when the named asset exists.
		/// </summary>
		public static GameObject CreateOtherSuperMeleeProjectile(string ghostPrefabName, string prefabName) {
			GameObject superMeleePrefab = PrefabAPI.InstantiateClone(superMeleePunchProjectilePrefab, prefabName);

			ProjectileController projectileController = superMeleePrefab.GetComponent<ProjectileController>();
			if (Assets.mainAssetBundle.LoadAsset<GameObject>(ghostPrefabName) != null)
				projectileController.ghostPrefab = CreateGhostPrefab(ghostPrefabName, superProjectileMaterial);

			return superMeleePrefab;
		}
		#endregion

		#region misc
		/// <summary>
		/// Applies default settings to the selected ProjectileImpactExplosion.
		/// </summary>
		/// <param name="projectileImpactExplosion"></param>
		static void InitializeImpactExplosion(ProjectileImpactExplosion projectileImpactExplosion) {
			// Neutral baseline: no children, no falloff, zero lifetimes and no destroy on contact.
			// Callers then set what they need.
			projectileImpactExplosion.blastDamageCoefficient = 1f;
			projectileImpactExplosion.blastProcCoefficient = 0.5f;
			projectileImpactExplosion.blastRadius = 1f;
			projectileImpactExplosion.bonusBlastForce = Vector3.zero;
			projectileImpactExplosion.childrenCount = 0;
			projectileImpactExplosion.childrenDamageCoefficient = 0f;
			projectileImpactExplosion.childrenProjectilePrefab = null;
			projectileImpactExplosion.destroyOnEnemy = false;
			projectileImpactExplosion.destroyOnWorld = false;
			projectileImpactExplosion.falloffModel = BlastAttack.FalloffModel.None;
			projectileImpactExplosion.fireChildren = false;
			projectileImpactExplosion.impactEffect = null;
			projectileImpactExplosion.lifetime = 0f;
			projectileImpactExplosion.lifetimeAfterImpact = 0f;
			projectileImpactExplosion.lifetimeRandomOffset = 0f;
			projectileImpactExplosion.offsetForLifetimeExpiredSound = 0f;
			projectileImpactExplosion.timerAfterImpact = false;
			// Replacing damageType also clears its damage source, so callers set damageSource
			// after calling this.
			projectileImpactExplosion.GetComponent<ProjectileDamage>().damageType = DamageType.Generic;
		}

		/// <summary>
		/// Edits the bundle's prefab itself rather than a copy. NetworkIdentity and
		/// ProjectileGhostController are added only when absent, pooling is turned off, and every
		/// renderer is moved to the Hopoo shader.
		/// </summary>
		static GameObject CreateGhostPrefab(string ghostName) {
			GameObject ghostPrefab = Assets.mainAssetBundle.LoadAsset<GameObject>(ghostName);
			if (!ghostPrefab.GetComponent<NetworkIdentity>()) ghostPrefab.AddComponent<NetworkIdentity>();
			if (!ghostPrefab.GetComponent<ProjectileGhostController>()) ghostPrefab.AddComponent<ProjectileGhostController>();

			ghostPrefab.AddComponent<VFXAttributes>().DoNotPool = true;

			Assets.ConvertAllRenderersToHopooShader(ghostPrefab);

			return ghostPrefab;
		}

		/// <summary>
		/// Unlike the one-argument version, this adds no VFXAttributes and does no shader
		/// conversion. It sets the given material only on the first Renderer found in the ghost's
		/// hierarchy.
		/// </summary>
		static GameObject CreateGhostPrefab(string ghostName, Material superGhostMaterial) {
			GameObject ghostPrefab = Assets.mainAssetBundle.LoadAsset<GameObject>(ghostName);
			if (!ghostPrefab.GetComponent<NetworkIdentity>()) ghostPrefab.AddComponent<NetworkIdentity>();
			if (!ghostPrefab.GetComponent<ProjectileGhostController>()) ghostPrefab.AddComponent<ProjectileGhostController>();

			ghostPrefab.GetComponentInChildren<Renderer>().material = superGhostMaterial;

			return ghostPrefab;
		}

		static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName) {
			// Loads a stock prefab from the legacy Prefabs/Projectiles path and clones it under
			// the new name, so the edits made by callers never touch the original.
			return PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName);
		}
		#endregion
	}
}
