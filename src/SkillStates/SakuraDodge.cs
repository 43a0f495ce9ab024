/*
 * Performs a short dodge that also grants timed invincibility from the server. Direction comes
 * from move input, or straight back from the aim when there is none, while the character keeps
 * facing the aim; the clip is picked from how that direction lies against the aim. On a wall the
 * SurfaceWalker either dashes along it or releases off it; otherwise the body is ungrounded and
 * launched. FixedUpdate holds the dodge speed until duration passes, and OnExit keeps only a carry
 * fraction of it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    public class SakuraDodge : EntityStates.BaseSkillState
    {
        public static float speed = 30f;
        public static float duration = 0.4f;
        public static float hop = 4.5f;
        public static float carry = 0.2f;
        private Vector3 dir, face;
        private bool onSurface;
        private SurvivorFramework.Movement.SurfaceWalker walker;

        public override void OnEnter()
        {
            base.OnEnter();
            Vector3 aim = GetAimRay().direction;
            aim.y = 0f;
            aim = aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward;
            Vector3 mv = inputBank ? inputBank.moveVector : Vector3.zero;
            mv.y = 0f;
            // With no input dir is -aim, so a standing dodge goes backward and plays DodgeB.
            dir = mv.sqrMagnitude > 0.01f ? mv.normalized : -aim;
            face = aim;
            if (characterDirection) characterDirection.forward = face;
            // Dodges: hold side vs aim, forward-combat vs front, back vs behind.
            float fwd = Vector3.Dot(dir, aim);
            // Cross(up, aim) points to the aim's right, so a positive side means a rightward
            // dodge. Whichever dot product is larger in size picks the clip.
            float side = Vector3.Dot(dir, Vector3.Cross(Vector3.up, aim));
            if (Mathf.Abs(fwd) >= Mathf.Abs(side))
            {
                if (fwd >= 0f) SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "DodgeF", 0.6f, duration, 0.05f);
                else SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "DodgeB", 0.8f, duration, 0.05f);
            }
            else SakuraSkillUtil.PlayFitted(this, "FullBody, Override", side > 0f ? "DodgeR" : "DodgeL", 0.6666667f, duration, 0.05f);
            walker = GetComponent<SurvivorFramework.Movement.SurfaceWalker>();
            if (isAuthority && walker && walker.onWall)
            {
                Vector3 v = walker.SurfaceVelocity(mv, speed);
                // When the wall gives no usable velocity, the character is pushed off along the
                // surface normal with a hop instead of dashing.
                if (v.sqrMagnitude > 0.01f) { onSurface = true; walker.Dash(v, duration); dir = v.normalized; }
                else { walker.Release(walker.surfaceNormal * speed + Vector3.up * hop); dir = walker.surfaceNormal; }
            }
            else if (isAuthority && characterMotor)
            {
                characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = dir * speed + Vector3.up * hop;
            }
            // authoritative i-frames: the server applies the buff
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            if (onSurface && walker)
            {
                if (walker.onWall) walker.Tick(GetDeltaTime());
                else onSurface = false;
            }
            else if (characterMotor)
            {
                Vector3 cv = characterMotor.velocity;
                Vector3 keep = dir * speed;
                // Horizontal speed is held at the dodge speed while upward speed halves each tick
                // and any downward speed is clamped to 0, so the dodge does not drop.
                characterMotor.velocity = new Vector3(keep.x, Mathf.Max(0f, cv.y * 0.5f), keep.z);
                if (characterDirection) characterDirection.forward = face;
            }
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (onSurface && walker) walker.EndDash();
            if (isAuthority && characterMotor)
            {
                if (!walker || !walker.onWall)
                {
                    // Off a wall, the exit keeps only carry of the dodge speed horizontally, 30 ×
                    // 0.2 = 6 units per second, and leaves vertical speed untouched.
                    Vector3 ld = dir * speed * carry;
                    Vector3 lv = characterMotor.velocity;
                    characterMotor.velocity = new Vector3(ld.x, lv.y, ld.z);
                    if (!characterMotor.isGrounded)
                    {
                        SurvivorFramework.Ninja.NinjaBody nb = GetComponent<SurvivorFramework.Ninja.NinjaBody>();
                        if (nb) nb.fallPoseRequested = true;   // dodged into air → fall pose, not idle
                    }
                    else characterMotor.Motor.ForceUnground(0.1f);
                }
            }
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
