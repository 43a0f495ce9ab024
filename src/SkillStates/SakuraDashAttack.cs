/*
 * Performs a single dashing melee strike. On entry it sets the attack's fields, cancels sprinting
 * and fixes a horizontal dash direction from the aim, falling back to the facing when the aim is
 * near vertical. Until the hit window ends, each fixed tick pushes the body along that direction
 * through rootMotion and holds facing and move vector on it, then the base tick runs.
 */
using SakuraMod.Modules.BaseStates;
using RoR2;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    public class SakuraDashAttack : BaseMeleeAttack
    {
        public static float damage = 5f;
        public static float dashDistance = 6f;
        public static float baseDur = 0.75f;
        private const float HitStart = 0.15f, HitEnd = 0.45f;
        private Vector3 dashDir;

        // only true while the swing itself is live
        public bool InStrike
        {
            get { return stopwatch < duration * HitEnd + 0.05f; }
        }

        public override void OnEnter()
        {
            hitboxGroupName = "MeleeGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = damage;
            procCoefficient = 1f;
            pushForce = 900f;
            bonusForce = Vector3.zero;
            baseDuration = baseDur;
            attackStartPercentTime = HitStart;
            attackEndPercentTime = HitEnd;
            earlyExitPercentTime = 0.6f;
            hitStopDuration = 0.05f;
            attackRecoil = 0f;
            hitHopVelocity = 4f;
            muzzleString = "MeleeHitbox";
            playbackRateParam = "Slash.playbackRate";
            base.OnEnter();
            if (isAuthority && characterBody) characterBody.isSprinting = false;
            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            Vector3 aim = GetAimRay().direction;
            aim.y = 0f;
            dashDir = (aim.sqrMagnitude > 0.01f ? aim : new Vector3(facing.x, 0f, facing.z)).normalized;
            if (characterDirection) characterDirection.forward = dashDir;
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", "DashAttack", playbackRateParam, duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            // Speed is dashDistance over the hit window, so the full 6 units are covered by its
            // end. At duration 0.75 the window is 0.3375 s, about 17.8 units per second, and the
            // 0.05 floor guards the division.
            float hitEnd = Mathf.Max(0.05f, HitEnd * duration);
            if (isAuthority && characterMotor && stopwatch < hitEnd)
            {
                characterMotor.rootMotion += dashDir * (dashDistance / hitEnd) * GetDeltaTime();
                // keep driving toward dashDir, never the camera — head movement mustn't swing the dash
                if (characterDirection)
                {
                    characterDirection.forward = dashDir;
                    characterDirection.moveVector = dashDir;
                }
            }
            base.FixedUpdate();
        }
    }
}
