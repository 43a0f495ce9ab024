// Stand-in for RoR2's entity states (not the real game): EntityState, BaseState, BaseSkillState, GenericCharacterMain,
// GenericCharacterDeath, SpawnTeleporterState, Idle, InterruptPriority.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Frozen, Skill, PrioritySkill, Pain, Stun, Vehicle, Death }

    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    public partial class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        /// <summary>
        /// Always true in this stub. In RoR2 it is true only where this side has network authority
        /// over the object.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => outer ? outer.commonComponents.characterBody : null;
        public HealthComponent healthComponent => outer ? outer.commonComponents.healthComponent : null;
        public CharacterMotor characterMotor => outer ? outer.commonComponents.characterMotor : null;
        public CharacterDirection characterDirection => outer ? outer.commonComponents.characterDirection : null;
        public InputBankTest inputBank => outer ? outer.commonComponents.inputBank : null;
        public SkillLocator skillLocator => outer ? outer.commonComponents.skillLocator : null;
        public ModelLocator modelLocator => outer ? outer.commonComponents.modelLocator : null;
        public Rigidbody rigidbody => outer ? outer.commonComponents.rigidbody : null;
        public TeamComponent teamComponent => outer ? outer.commonComponents.teamComponent : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        public float GetDeltaTime() => Time.fixedDeltaTime;
        /// <summary>
        /// Does nothing in this stub. In RoR2 it kicks the camera's aim by a random amount within
        /// the given ranges.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        public Animator GetModelAnimator()
        {
            Transform t = GetModelTransform();
            return t ? t.GetComponent<Animator>() : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform t = GetModelTransform();
            return t ? t.GetComponent<ChildLocator>() : null;
        }

        // The stand-in Animator has no clip lengths: a clip counts as 1 s, so the rate is 1 / duration.
        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) => Play(layerName, animationStateName, null, 0f, crossfadeDuration);
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
            => Play(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);

        private void Play(string layerName, string state, string rateParam, float duration, float fade)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer < 0) return;
            if (!string.IsNullOrEmpty(rateParam)) a.SetFloat(rateParam, 1f / Mathf.Max(0.01f, duration));
            a.CrossFadeInFixedTime(state, fade, layer);
        }
    }

    public partial class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);

        /// <summary>
        /// A plain roll against critStat that ignores luck. RoR2 rolls through Util.CheckRoll with
        /// the master's luck.
        /// </summary>
        public bool RollCrit() => critStat > 0f && Random.value * 100f < critStat;

        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }

    public partial class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    // The Body machine's main state: inputs to movement, sprint, jumps and the four skill slots.
    public partial class GenericCharacterMain : BaseState
    {
        protected Vector3 moveVector, aimDirection = Vector3.forward;
        protected bool jumpInputReceived, sprintInputReceived;
        protected bool hasCharacterMotor, hasInputBank, hasCharacterDirection, hasSkillLocator;
        protected Animator modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            hasCharacterMotor = characterMotor;
            hasInputBank = inputBank;
            hasCharacterDirection = characterDirection;
            hasSkillLocator = skillLocator;
            modelAnimator = GetModelAnimator();
        }

        public override void OnExit()
        {
            if (hasCharacterMotor && characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (hasCharacterDirection && characterDirection) characterDirection.moveVector = Vector3.zero;
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public override void Update()
        {
            base.Update();
            UpdateAnimationParameters();
        }

        protected virtual void GatherInputs()
        {
            if (!hasInputBank)
            {
                moveVector = Vector3.zero;
                jumpInputReceived = sprintInputReceived = false;
                return;
            }
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived = inputBank.sprint.down;
        }

        protected virtual void HandleMovements()
        {
            if (characterBody)
            {
                Vector3 move = new Vector3(moveVector.x, 0f, moveVector.z);
                Vector3 aim = new Vector3(aimDirection.x, 0f, aimDirection.z);
                bool forward = move.sqrMagnitude > 0.01f && Vector3.Dot(move.normalized, aim.normalized) > 0.5f;
                bool anyDirection = (characterBody.bodyFlags & CharacterBody.BodyFlags.SprintAnyDirection) != 0;
                characterBody.isSprinting = sprintInputReceived && (forward || anyDirection);
            }
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection) characterDirection.moveVector = moveVector;
            ProcessJump();
        }

        protected virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !jumpInputReceived || !characterBody) return;
            if (characterMotor.jumpCount >= characterBody.maxJumpCount) return;
            ApplyJumpVelocity(characterMotor, characterBody, 1f, 1f);
            characterMotor.jumpCount++;
        }

        protected virtual void PerformInputs()
        {
            if (!hasSkillLocator || !hasInputBank) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !skill.skillDef) return;
            if (button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }

        protected virtual void UpdateAnimationParameters() { }

        public static void ApplyJumpVelocity(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault = false)
        {
            Vector3 dir = characterMotor.moveDirection;
            dir.y = 0f;
            if (dir.sqrMagnitude > 1f) dir.Normalize();
            Vector3 v = dir * characterMotor.walkSpeed * horizontalBonus;
            v.y = characterBody.jumpPower * verticalBonus;
            characterMotor.velocity = v;
            characterMotor.Motor.ForceUnground(0.1f);
        }
    }

    public partial class GenericCharacterDeath : BaseState
    {
        public static float destroyDelay = 2f;

        public virtual bool shouldAutoDestroy => true;

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) => PlayCrossfade("Body", "Death", crossfadeDuration);

        public override void OnEnter()
        {
            base.OnEnter();
            // Steering stops; velocity is kept, so a body knocked away on death still flies.
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (characterDirection) characterDirection.moveVector = Vector3.zero;
            if (characterBody) characterBody.isSprinting = false;
            PlayDeathAnimation();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (shouldAutoDestroy && fixedAge >= destroyDelay && fixedAge - GetDeltaTime() < destroyDelay) Object.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public partial class SpawnTeleporterState : BaseState
    {
        public static float duration = 1f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public partial class Idle : EntityState
    {
    }
}
