/*
 * Subclasses shape the swing by setting the protected fields before this class's OnEnter runs,
 * because OnEnter copies them into the duration and into one OverlapAttack. That attack object is
 * kept for the whole state. FixedUpdate advances the stopwatch, fires the attack inside its window
 * and decides when to leave. OnHitEnemyAuthority starts the hit pause, FixedUpdate counts it down,
 * and OnExit restores the stored velocity if the state ends during a pause.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SakuraMod.Modules.BaseStates
{
    /// <summary>
    /// One melee swing: the OverlapAttack of the model's hitbox group hitboxGroupName fires while the
    /// stopwatch is inside the attackStart..attackEnd share of the duration, hitting each target once.
    /// A hit freezes the swing for hitStopDuration and hops an airborne body. From earlyExitPercentTime
    /// on the swing can be cancelled, so a new press chains the next step.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set through SetStep by a SteppedSkillDef. It picks the animation, so step 0 plays
        /// "Slash1" and step 1 plays "Slash2".
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";

        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 3.5f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;

        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.4f;

        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";

        public float duration;
        public float stopwatch;
        protected bool hasFired;
        protected bool hasHopped;
        protected bool inHitPause;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        protected OverlapAttack attack;

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Faster attack speed shortens every phase. With baseDuration 1 and attack speed 1.25,
            // duration is 0.8 s, the hit window is 0.16 to 0.32 s, and early exit opens at 0.32 s.
            duration = baseDuration / attackSpeedStat;
            // Damage and crit are fixed once per swing. With coefficient 3.5 and damageStat 12,
            // every target takes 42.
            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindGroup(),
                isCrit = RollCrit(),
            };
            PlayAttackAnimation();
        }

        /// <summary>
        /// Returns the first HitBoxGroup on the model root whose groupName matches. It returns null
        /// when there is no model or no match, and the attack then has no group.
        /// </summary>
        private HitBoxGroup FindGroup()
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
                if (group.groupName == hitboxGroupName) return group;
            return null;
        }

        protected virtual void PlayAttackAnimation()
        {
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float dt = GetDeltaTime();
            // While paused, the stopwatch does not advance and the velocity is zeroed every tick.
            // This freezes both the swing timing and the body.
            if (inHitPause)
            {
                hitPauseTimer -= dt;
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (hitPauseTimer <= 0f) EndHitPause();
            }
            else stopwatch += dt;

            bool started = stopwatch >= duration * attackStartPercentTime;
            bool ended = stopwatch >= duration * attackEndPercentTime;
            // A window shorter than one tick still fires once.
            if (started && (!ended || !hasFired)) FireAttack();

            // Only the authority leaves the state. Other instances just run the timing and
            // visuals.
            if (!isAuthority) return;
            // Holding primary after the early-exit point ends the swing at once, so the skill can
            // start its next step.
            if (stopwatch >= duration * earlyExitPercentTime && inputBank && inputBank.skill1.down)
            {
                outer.SetNextStateToMain();
                return;
            }
            if (stopwatch >= duration) outer.SetNextStateToMain();
        }

        private void FireAttack()
        {
            if (!hasFired)
            {
                hasFired = true;
                // Recoil is applied only on the first fire of a swing, not on every tick inside
                // the window.
                if (attackRecoil > 0f) AddRecoil(-attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }
            // OverlapAttack.Fire runs only on the authority. A true result, meaning something was
            // hit this tick, triggers the hop and the pause.
            if (isAuthority && attack != null && attack.Fire()) OnHitEnemyAuthority();
        }

        protected virtual void OnHitEnemyAuthority()
        {
            // The hop happens at most once per swing and only while airborne. It replaces vertical
            // velocity and keeps horizontal velocity.
            if (!hasHopped && hitHopVelocity > 0f && characterMotor && !characterMotor.isGrounded)
            {
                Vector3 v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x, hitHopVelocity, v.z);
                hasHopped = true;
            }
            // The velocity is stored before FixedUpdate zeroes it. The pause scales with attack
            // speed: 0.012 s at attack speed 1.5 lasts 0.008 s.
            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void EndHitPause()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
        }

        public override void OnExit()
        {
            // Without this, leaving mid-pause would keep the zero velocity that the pause forced.
            if (inHitPause) EndHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before early exit, only Skill-or-higher priority can interrupt. After it, anything
            // can.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}
