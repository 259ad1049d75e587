// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [System.Serializable]
    public struct SerializableEntityStateType
    {
        public string _typeName;
        public SerializableEntityStateType(System.Type stateType) { _typeName = stateType?.AssemblyQualifiedName; }
        public SerializableEntityStateType(string typeName) { _typeName = typeName; }
        public string typeName { get => _typeName; set => _typeName = value; }
        public System.Type stateType
        {
            get => string.IsNullOrEmpty(_typeName) ? null : System.Type.GetType(_typeName);
            set => _typeName = value?.AssemblyQualifiedName;
        }
        internal EntityState Instantiate() { var t = stateType; return t == null ? null : (EntityState)System.Activator.CreateInstance(t); }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge { get; set; }
        public float age { get; set; }
        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);
        T C<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        protected T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;
        protected static void Destroy(Object obj) => Object.Destroy(obj);
        public CharacterBody characterBody => C<CharacterBody>();
        public CharacterMotor characterMotor => C<CharacterMotor>();
        public CharacterDirection characterDirection => C<CharacterDirection>();
        public InputBankTest inputBank => C<InputBankTest>();
        public SkillLocator skillLocator => C<SkillLocator>();
        public HealthComponent healthComponent => C<HealthComponent>();
        public ModelLocator modelLocator => C<ModelLocator>();
        public TeamComponent teamComponent => C<TeamComponent>();
        public SfxLocator sfxLocator => C<SfxLocator>();
        public CameraTargetParams cameraTargetParams => C<CameraTargetParams>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual void ModifyNextState(EntityState nextState) { }

        public TeamIndex GetTeam() { var t = teamComponent; return t ? t.teamIndex : TeamIndex.None; }
        public Transform GetModelTransform() { var m = modelLocator; return m ? m.modelTransform : null; }
        public Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        public Ray GetAimRay()
        {
            var ib = inputBank;
            if (ib) return ib.GetAimRay();
            return new Ray(transform.position, transform.forward);
        }
        protected void StartAimMode(float duration = 2f, bool snap = false) { StartAimMode(GetAimRay(), duration, snap); }
        /// <summary>
        /// snap is ignored here and the body always faces the aim at once; the game turns instantly
        /// only with snap, otherwise it steers the move vector.
        /// </summary>
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            var cd = characterDirection;
            if (cd) cd.forward = aimRay.direction;
            if (characterBody) characterBody.SetAimTimer(duration);
        }
        protected void PlayAnimation(string layerName, string animationStateName) { var a = GetModelAnimator(); if (a) PlayAnimationOnAnimator(a, layerName, animationStateName); }
        /// <summary>
        /// Sets the rate to 1/duration as if every clip lasted one second; the game divides the
        /// clip's real length by duration, so a 2 s clip over 0.5 s runs at 4, not 2.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            var a = GetModelAnimator(); if (!a) return;
            if (duration <= 0f) duration = 0.01f;
            a.SetFloat(playbackRateParam, 1f);
            PlayAnimationOnAnimator(a, layerName, animationStateName);
            a.SetFloat(playbackRateParam, 1f / duration);
        }
        protected static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName)
        {
            int layer = modelAnimator.GetLayerIndex(layerName);
            modelAnimator.Play(animationStateName, layer, 0f);
        }
        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            var a = GetModelAnimator(); if (a) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }
        /// <summary>
        /// Same rate of 1/duration here, where the game uses the target clip's length over
        /// duration.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            var a = GetModelAnimator(); if (!a) return;
            if (duration <= 0f) duration = 0.01f;
            a.SetFloat(playbackRateParam, 1f / duration);
            a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }
    }
}
