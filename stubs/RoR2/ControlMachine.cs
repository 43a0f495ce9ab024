// Stand-in for RoR2's EntityStateMachine, SerializableEntityStateType, EntityStateCatalog and
// InputBankTest (not the real game): a state runs until the machine applies the next one at its FixedUpdate/Update.
using System;
using EntityStates;
using UnityEngine;

namespace EntityStates
{
    [Serializable]
    public partial struct SerializableEntityStateType
    {
        public string _typeName;
        private Type type;

        public SerializableEntityStateType(Type stateType)
        {
            type = stateType;
            _typeName = stateType != null ? stateType.FullName : "";
        }

        public SerializableEntityStateType(string typeName)
        {
            type = null;
            _typeName = typeName;
        }

        public string typeName
        {
            get => _typeName;
            set { _typeName = value; type = null; }
        }

        public Type stateType
        {
            get
            {
                if (type != null || string.IsNullOrEmpty(_typeName)) return type;
                Type t = Type.GetType(_typeName);
                if (t == null)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        if ((t = asm.GetType(_typeName)) != null) break;
                return t;
            }
            set { type = value; _typeName = value != null ? value.FullName : ""; }
        }
    }
}

namespace RoR2
{
    public static partial class EntityStateCatalog
    {
        public static EntityState InstantiateState(Type stateType)
            => stateType != null && typeof(EntityState).IsAssignableFrom(stateType) ? (EntityState)Activator.CreateInstance(stateType) : null;
        public static EntityState InstantiateState(SerializableEntityStateType stateType) => InstantiateState(stateType.stateType);
        public static EntityState InstantiateState(ref SerializableEntityStateType stateType) => InstantiateState(stateType.stateType);
    }

    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public CommonComponentCache commonComponents;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        public partial struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public HealthComponent healthComponent;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public InputBankTest inputBank;
            public SkillLocator skillLocator;
            public ModelLocator modelLocator;
            public Rigidbody rigidbody;
            public TeamComponent teamComponent;

            public CommonComponentCache(GameObject go)
            {
                characterBody = go.GetComponent<CharacterBody>();
                healthComponent = go.GetComponent<HealthComponent>();
                characterMotor = go.GetComponent<CharacterMotor>();
                characterDirection = go.GetComponent<CharacterDirection>();
                inputBank = go.GetComponent<InputBankTest>();
                skillLocator = go.GetComponent<SkillLocator>();
                modelLocator = go.GetComponent<ModelLocator>();
                rigidbody = go.GetComponent<Rigidbody>();
                teamComponent = go.GetComponent<TeamComponent>();
            }
        }

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
            state = null;
            nextState = null;
        }

        private void Start()
        {
            commonComponents = new CommonComponentCache(gameObject);
            if (state != null) return;
            EntityState queued = nextState;
            SetState(EntityStateCatalog.InstantiateState(initialStateType) ?? new Idle());
            if (queued != null && nextState == null) nextState = queued;
        }

        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType) ?? new Idle());

        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;

        public static EntityStateMachine FindByCustomName(GameObject go, string customName)
        {
            if (!go) return null;
            foreach (EntityStateMachine m in go.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        private void OnDestroy()
        {
            EntityState s = state;
            state = null;
            s?.OnExit();
        }
    }

    public partial class InputBankTest : MonoBehaviour
    {
        public partial struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        private Vector3 aim;
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact, activateEquipment;

        // Unset aim is the body's facing.
        public Vector3 aimDirection
        {
            get
            {
                if (aim.sqrMagnitude > 0f) return aim;
                CharacterDirection d = GetComponent<CharacterDirection>();
                return d ? d.forward : transform.forward;
            }
            set => aim = value.normalized;
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                // The origin here is the body's corePosition, or the transform's position when
                // there is no body. RoR2's InputBankTest uses the body's aimOrigin instead.
                return body ? body.corePosition : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}
