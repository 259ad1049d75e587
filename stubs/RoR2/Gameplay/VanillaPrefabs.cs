// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using EntityStates;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class VanillaPrefabs
    {
        /// <summary>
        /// Builds bare GameObjects in code for a few known names and gives null for every other
        /// path, where the game would load the real asset.
        /// </summary>
        public static GameObject Create(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string name = path.Substring(path.LastIndexOf('/') + 1).Replace(".prefab", "");
            if (path.StartsWith("Prefabs/CharacterBodies/") && name.Contains("Body")) return Body(name);
            switch (name)
            {
                case "LemurianBigFireball": return Fireball(name, 3f, 25f);
                case "ToolbotGrenadeLauncherProjectile": return Fireball(name, 6f, 60f);
                case "FMJRamping": return Fmj(name);
            }
            return null;
        }

        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(EngineLoop.AssetRoot.transform, false);
            return go;
        }
        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        static GameObject Body(string name)
        {
            var go = Root(name);
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            bool monster = name != "CommandoBody";
            switch (name)
            {
                case "CommandoBody": body.baseMaxHealth = 110f; body.levelMaxHealth = 33f; body.baseDamage = 12f; body.levelDamage = 2.4f; break;
                case "LemurianBody": body.baseMaxHealth = 80f; body.levelMaxHealth = 24f; body.baseDamage = 11f; body.levelDamage = 2.2f; body.baseMoveSpeed = 6f; break;
                case "SolusHeartBody": body.baseMaxHealth = 2500f; body.levelMaxHealth = 750f; body.baseMoveSpeed = 0f; body.isBoss = true; body.isChampion = true; break;
                // Any other body name gets these shared stats and not the values the game's own
                // prefab would have.
                default: body.baseMaxHealth = 200f; body.levelMaxHealth = 60f; break;
            }
            body.baseRegen = monster ? 0f : 1f; body.levelRegen = monster ? 0f : 0.2f;
            body.baseJumpCount = 1;
            go.AddComponent<HealthComponent>().body = body;
            go.AddComponent<CharacterMotor>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<TeamComponent>().teamIndex = monster ? TeamIndex.Monster : TeamIndex.Player;
            var sl = go.AddComponent<SkillLocator>();
            sl.primary = go.AddComponent<GenericSkill>(); sl.primary.skillName = "Primary";
            sl.secondary = go.AddComponent<GenericSkill>(); sl.secondary.skillName = "Secondary";
            sl.utility = go.AddComponent<GenericSkill>(); sl.utility.skillName = "Utility";
            sl.special = go.AddComponent<GenericSkill>(); sl.special.skillName = "Special";
            var bodyMachine = go.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(name == "FalseSonBossBody" ? typeof(EntityStates.FalseSonBoss.SkyJumpDeathState) : typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weapon };
            var hurt = go.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weapon };
            hurt.canBeStunned = name != "SolusHeartBody";
            go.AddComponent<SfxLocator>();
            go.AddComponent<CameraTargetParams>();
            go.AddComponent<NetworkIdentity>();
            var modelBase = Child(go, "ModelBase", Vector3.zero);
            var model = Child(modelBase, "mdl" + name.Replace("Body", ""), Vector3.zero);
            var dir = go.AddComponent<CharacterDirection>();
            dir.targetTransform = modelBase.transform;
            var ml = go.AddComponent<ModelLocator>();
            ml.modelTransform = model.transform;
            ml.modelBaseTransform = modelBase.transform;
            var cm = model.AddComponent<CharacterModel>();
            cm.body = body;
            var anim = model.AddComponent<Animator>();
            dir.modelAnimator = anim;
            model.AddComponent<ChildLocator>();
            model.AddComponent<FootstepHandler>().baseFootstepString = "Play_player_footstep";
            var hbg = model.AddComponent<HurtBoxGroup>();
            // This hurt box has no collider, unlike the game's, so only code that reads the
            // HurtBox live list can find it.
            var hb = Child(model, "MainHurtbox", new Vector3(0f, body.radius, 0f)).AddComponent<HurtBox>();
            hb.healthComponent = go.GetComponent<HealthComponent>();
            hb.hurtBoxGroup = hbg;
            hb.isBullseye = true;
            hbg.hurtBoxes = new[] { hb };
            hbg.mainHurtBox = hb;
            hbg.bullseyeCount = 1;
            return go;
        }

        static GameObject Projectile(string name, float speed, float lifetime)
        {
            var go = Root(name);
            var ghost = Root(name + "Ghost");
            ghost.AddComponent<ProjectileGhostController>();
            var c = go.AddComponent<ProjectileController>();
            c.ghostPrefab = ghost;
            go.AddComponent<TeamFilter>();
            go.AddComponent<ProjectileDamage>();
            var s = go.AddComponent<ProjectileSimple>();
            s.desiredForwardSpeed = speed;
            s.lifetime = lifetime;
            go.AddComponent<NetworkIdentity>();
            return go;
        }

        static GameObject Fireball(string name, float radius, float speed)
        {
            var go = Projectile(name, speed, 5f);
            var e = go.AddComponent<ProjectileImpactExplosion>();
            e.blastRadius = radius; e.lifetime = 5f; e.destroyOnEnemy = true; e.destroyOnWorld = true;
            return go;
        }

        static GameObject Fmj(string name)
        {
            var go = Projectile(name, 120f, 3f);
            var hbg = go.AddComponent<HitBoxGroup>();
            hbg.groupName = "FMJ";
            var box = Child(go, "Hitbox", Vector3.zero);
            box.transform.localScale = new Vector3(2f, 2f, 2f);
            hbg.hitBoxes = new[] { box.AddComponent<HitBox>() };
            var o = go.AddComponent<ProjectileOverlapAttack>();
            o.resetInterval = -1f;
            return go;
        }
    }
}
