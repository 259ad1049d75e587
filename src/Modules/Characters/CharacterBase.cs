/*
 * Base for a survivor definition. A subclass supplies names, stats, renderer infos, the main state
 * and item displays, and Initialize builds the body prefab from them. The body and model are
 * created first and kept in bodyPrefab and prefabCharacterModel, and the later steps (skills,
 * hitboxes, skins, item displays) work on them. Those later steps do nothing here unless a
 * subclass overrides them.
 */
using System;
using System.Linq;
using EntityStates;
using RoR2;
using ShadowTheHedgehog.Components;
using UnityEngine;

namespace ShadowTheHedgehog.Modules.Characters
{
    public abstract class CharacterBase
    {
        public abstract string prefabBodyName { get; }
        public abstract string assetBodyName { get; }
        public abstract BodyInfo bodyInfo { get; set; }
        public abstract CustomRendererInfo[] customRendererInfos { get; set; }
        public abstract Type characterMainState { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public GameObject bodyPrefab;
        public CharacterModel prefabCharacterModel;

        public void Initialize()
        {
            InitializeCharacter();
        }

        /// <summary>
        /// The body and model must come first, because InitializeItemDisplays writes into
        /// prefabCharacterModel, which is null until then.
        /// </summary>
        public virtual void InitializeCharacter()
        {
            InitializeCharacterBodyAndModel();
            InitializeSkills();
            InitializeHitboxes();
            InitializeSkins();
            InitializeItemDisplays();
        }

        protected virtual void InitializeCharacterBodyAndModel()
        {
            // The body is looked up by this name everywhere (plugin, achievements, scepter).
            bodyPrefab = Prefabs.CreateBodyPrefab(bodyInfo.bodyName, assetBodyName, bodyInfo);
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
            // Hurtboxes and state machines are set up on the body before it is handed to Content.
            Prefabs.SetupHurtBoxes(bodyPrefab);
            InitializeEntityStateMachines();

            // Shadow's own animation runs beside the model's Animator, the jet trails on the model root.
            Animator animator = prefabCharacterModel.GetComponentInChildren<Animator>();
            (animator ? animator.gameObject : prefabCharacterModel.gameObject).AddComponent<ShadowAnimator>();
            prefabCharacterModel.gameObject.AddComponent<ShadowJetTrails>();

            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        // "Body" runs the main state and dies into the death state; every other machine idles on death.
        private void InitializeEntityStateMachines()
        {
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            bodyMachine.mainStateType = new SerializableEntityStateType(characterMainState);
            // Setting both the initial and the main state means the body starts in the main state
            // and also returns to it.
            bodyMachine.initialStateType = new SerializableEntityStateType(characterMainState);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (!deathBehavior) deathBehavior = bodyPrefab.AddComponent<CharacterDeathBehavior>();
            deathBehavior.deathStateMachine = bodyMachine;
            deathBehavior.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            // Every other EntityStateMachine on the body is listed here, including any that came
            // with the cloned Commando body.
            deathBehavior.idleStateMachine = bodyPrefab.GetComponents<EntityStateMachine>().Where(machine => machine != bodyMachine).ToArray();
        }

        public virtual void InitializeHitboxes() { }

        public virtual void InitializeSkills() { }

        public virtual void InitializeSkins() { }

        public virtual void InitializeItemDisplays()
        {
            // A character with no item displays keeps whatever rule set the model already had.
            if (itemDisplays == null) return;
            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.name = "idrs" + prefabBodyName;
            itemDisplays.SetItemDisplays(itemDisplayRuleSet);
            prefabCharacterModel.itemDisplayRuleSet = itemDisplayRuleSet;
        }
    }

    public class BodyInfo
    {
        public string bodyName = "";
        public string bodyNameToken = "";
        public string subtitleNameToken = "";
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public GameObject crosshair;
        public GameObject podPrefab;

        /// <summary>
        /// CreateBodyPrefab derives level growth from these: 30% of maxHealth and 20% of
        /// healthRegen for each level.
        /// </summary>
        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public int jumpCount = 1;

        public float sortPosition = 100f;
    }
}
