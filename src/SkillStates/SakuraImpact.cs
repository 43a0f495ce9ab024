/*
 * Tells a tap from a hold of the secondary key. Held past tapWindow, it switches to
 * SakuraHeavenlyCharge; released before that, it launches SakuraHeavenlyFoot with zero charge and
 * returns to main.
 */
using RoR2;
using UnityEngine;
using EntityStates;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    public class SakuraImpact : BaseSkillState
    {
        public static float tapWindow = 0.18f;
        public static float holdSteer = 8f, holdSteerRate = 3f, holdFall = -2f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            bool held = SakuraSkillUtil.KeyDown(this, SkillSlot.Secondary);
            if (held && fixedAge >= tapWindow)
            {
                outer.SetNextState(new SakuraHeavenlyCharge());
                return;
            }
            if (!held)
            {
                Launch(this, 0f);
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Asks the object's state machine named Body to switch to SakuraHeavenlyFoot at
        /// PrioritySkill, carrying the charge. Nothing happens if no such machine exists.
        /// </summary>
        public static void Launch(BaseState s, float charge)
        {
            EntityStateMachine body = EntityStateMachine.FindByCustomName(s.gameObject, "Body");
            if (body) body.SetInterruptState(new SakuraHeavenlyFoot { charge = charge }, EntityStates.InterruptPriority.PrioritySkill);
        }

        /// <summary>
        /// Steers horizontal velocity toward input × 8, changing it by at most 24 units per second
        /// each second, and keeps vertical speed no lower than -2 for a slow, steerable fall.
        /// </summary>
        public static void HoldFall(BaseState s)
        {
            CharacterMotor m = s.characterMotor;
            if (!m) return;
            Vector3 v = m.velocity;
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            Vector3 want = s.inputBank ? s.inputBank.moveVector * holdSteer : Vector3.zero;
            want.y = 0f;
            flat = Vector3.MoveTowards(flat, want, holdSteerRate * holdSteer * Time.fixedDeltaTime);
            m.velocity = new Vector3(flat.x, Mathf.Max(v.y, holdFall), flat.z);
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
