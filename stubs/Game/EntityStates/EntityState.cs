// Stand-in for the game (EntityStates): the state machine and the base states. A state machine
// enters a state (OnEnter), runs FixedUpdate/Update each tick and leaves it (OnExit) when a next
// state is set, as the game's EntityStateMachine does. Not the game (see README).
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string _typeName;
        public SerializableEntityStateType(Type stateType) { _typeName = stateType?.AssemblyQualifiedName ?? ""; }
        public SerializableEntityStateType(string typeName) { _typeName = typeName; }
        /// <summary>
        /// Unlike the game, which uses Type.GetType alone, this stub also asks each loaded assembly
        /// when that fails, so a name without its assembly can still resolve.
        /// </summary>
        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                Type t = Type.GetType(_typeName);
                if (t != null) return t;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(_typeName);
                    if (t != null) return t;
                }
                return null;
            }
            set => _typeName = value?.AssemblyQualifiedName ?? "";
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age { get; set; }
        public float fixedAge { get; set; }
        protected GameObject gameObject => outer ? outer.gameObject : null;
        protected Transform transform => outer ? outer.transform : null;
        /// <summary>The server has authority over its objects; a client over the ones it was given.</summary>
        protected bool isAuthority => outer && (NetworkServer.active || (outer.GetComponent<NetworkIdentity>()?.hasAuthority ?? false));
        protected CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        protected CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        protected CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        protected RigidbodyMotor rigidbodyMotor => outer ? outer.commonComponents.rigidbodyMotor : null;
        protected Rigidbody rigidbody => outer ? outer.commonComponents.rigidbody : null;
        protected HealthComponent healthComponent => outer ? outer.commonComponents.healthComponent : null;
        protected ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        protected TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;
        protected InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        protected SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        protected Component GetComponent(Type type) => outer ? outer.GetComponent(type) : null;
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { Transform m = GetModelTransform(); return m ? m.GetComponent<Animator>() : null; }
        protected ChildLocator GetModelChildLocator() { Transform m = GetModelTransform(); return m ? m.GetComponent<ChildLocator>() : null; }
        protected Transform FindModelChild(string childName) { ChildLocator c = GetModelChildLocator(); return c ? c.FindChild(childName) : null; }
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        public static void Destroy(UnityEngine.Object obj, float t) => UnityEngine.Object.Destroy(obj, t);

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator a = GetModelAnimator();
            if (a) PlayAnimationOnAnimator(a, layerName, animationStateName);
        }
        /// <summary>
        /// The game sets the rate to the clip's length over duration so the clip fills duration;
        /// this stub uses 1/duration, which fits only a one-second clip: a 2 s clip with duration
        /// 0.5 takes 1 s here at rate 2, where the game uses rate 4.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            a.SetFloat(playbackRateParam, 1f);
            PlayAnimationOnAnimator(a, layerName, animationStateName);
            if (duration > 0f) a.SetFloat(playbackRateParam, 1f / duration);
        }
        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator a = GetModelAnimator();
            if (a) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }
        /// <summary>
        /// Same rate rule as the timed PlayAnimation, 1/duration instead of clip length over
        /// duration; with duration 0 or less the rate is left as it was, not set to 1.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            if (duration > 0f) a.SetFloat(playbackRateParam, 1f / duration);
            a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }
        protected static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName) =>
            modelAnimator.Play(animationStateName, modelAnimator.GetLayerIndex(layerName), 0f);
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;
        protected float critStat;
        protected float moveSpeedStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform m = GetModelTransform();
            if (!m) return null;
            foreach (HitBoxGroup g in m.GetComponents<HitBoxGroup>()) if (g.groupName == groupName) return g;
            return null;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
        protected bool IsKeyDownAuthority()
        {
            if (!activatorSkillSlot || !inputBank || !skillLocator) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }

    public class Idle : EntityState { }

    public class Uninitialized : EntityState { }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;
        public float duration { get => stunDuration; set => stunDuration = value; }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration && isAuthority) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace RoR2
{
    /// <summary>Runs one state at a time: a next state set now replaces the current one on the
    /// next tick (OnExit, then OnEnter), FixedUpdate runs the current state each physics step.</summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityStates.SerializableEntityStateType initialStateType;
        public EntityStates.SerializableEntityStateType mainStateType;
        public NetworkStateMachine networker;
        public EntityStates.EntityState state { get; private set; }
        public EntityStates.EntityState nextState { get; private set; }
        public bool destroying { get; private set; }
        public CommonComponentCache commonComponents;

        public struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public RigidbodyMotor rigidbodyMotor;
            public Rigidbody rigidbody;
            public HealthComponent healthComponent;
            public ModelLocator modelLocator;
            public TeamComponent teamComponent;
            public InputBankTest inputBank;
            public SkillLocator skillLocator;
            public CommonComponentCache(GameObject go)
            {
                characterBody = go.GetComponent<CharacterBody>();
                characterMotor = go.GetComponent<CharacterMotor>();
                characterDirection = go.GetComponent<CharacterDirection>();
                rigidbodyMotor = go.GetComponent<RigidbodyMotor>();
                rigidbody = go.GetComponent<Rigidbody>();
                healthComponent = go.GetComponent<HealthComponent>();
                modelLocator = go.GetComponent<ModelLocator>();
                teamComponent = go.GetComponent<TeamComponent>();
                inputBank = go.GetComponent<InputBankTest>();
                skillLocator = go.GetComponent<SkillLocator>();
            }
        }

        void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
            if (!networker) networker = GetComponent<NetworkStateMachine>();
            state = new EntityStates.Uninitialized { outer = this };
        }

        void Start()
        {
            // With no initial state type the game stays in Uninitialized; this stub enters Idle
            // instead.
            if (state is EntityStates.Uninitialized)
            {
                // A state queued before the machine started still follows the initial one.
                EntityStates.EntityState pending = nextState;
                EntityStates.EntityState initial = EntityStateCatalog.InstantiateState(initialStateType.stateType);
                SetState(initial ?? new EntityStates.Idle());
                nextState = pending;
            }
        }

        /// <summary>
        /// The game also sends each state change to other peers through the NetworkStateMachine;
        /// this stub changes only the local state.
        /// </summary>
        public void SetState(EntityStates.EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        public void SetNextState(EntityStates.EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }
        public void SetNextStateToMain()
        {
            EntityStates.EntityState main = EntityStateCatalog.InstantiateState(mainStateType.stateType) ?? new EntityStates.Idle();
            SetNextState(main);
        }
        public bool CanInterruptState(EntityStates.InterruptPriority interruptPriority) =>
            (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;
        public bool SetInterruptState(EntityStates.EntityState newNextState, EntityStates.InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
            if (nextState != null) SetState(nextState);
        }
        void Update() => state?.Update();
        void OnDestroy()
        {
            destroying = true;
            state?.OnExit();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine esm in gameObject.GetComponents<EntityStateMachine>()) if (esm.customName == customName) return esm;
            return null;
        }
    }

    /// <summary>
    /// Only holds the machine list; unlike the game's component, it sends and receives no state, so
    /// OnSerialize and OnDeserialize of the states are not driven by it.
    /// </summary>
    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
