// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        void Start()
        {
            if (state == null && nextState == null)
            {
                var s = initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle();
                SetState(s);
            }
        }
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m;
            return null;
        }
        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            var old = state;
            if (old != null) { old.ModifyNextState(newState); old.OnExit(); }
            state = newState;
            newState.OnEnter();
        }
        public void SetNextState(EntityState newNextState) { if (newNextState != null) { newNextState.outer = this; nextState = newNextState; } }
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }
        public bool HasPendingState() => nextState != null;
        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;
        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }
        void Update() { state?.Update(); }
        void OnDestroy() { if (state != null) { var s = state; state = null; s.OnExit(); } }
    }

    /// <summary>
    /// This stub only holds the array, whereas the game's NetworkStateMachine syncs the states of
    /// the listed machines across the network.
    /// </summary>
    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public void OnDeath()
        {
            if (deathStateMachine)
            {
                var s = deathState.Instantiate() ?? new GenericCharacterDeath();
                deathStateMachine.SetNextState(s);
            }
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
        public void SetStun(float duration)
        {
            if (!canBeStunned || !targetStateMachine) return;
            var hc = GetComponent<HealthComponent>();
            if (hc && !hc.alive) return;
            if (targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun))
                foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }
}
