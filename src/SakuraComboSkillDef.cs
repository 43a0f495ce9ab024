using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SakuraMod.Survivors.Sakura.SkillStates;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura
{
    public class SakuraComboSkillDef : SteppedSkillDef
    {
        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            // Same healing block as SakuraAttackSkillDef.
            return base.IsReady(skillSlot) && !SakuraSkillUtil.Healing(skillSlot.gameObject);
        }

        /// <summary>
        /// Each slot gets its own Data, so the ground and air step counters are per skill slot.
        /// </summary>
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new Data();
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            var body = skillSlot.characterBody;
            var data = skillSlot.skillInstanceData as Data;
            // A missing body counts as grounded.
            bool air = body && SakuraCombo.IsAir(body.gameObject);
            // Sprinting primary = kick dash instead, so treat it as a restart: no step penalty
            // for it, and no combo flow across it in either direction.
            bool kick = !air && body && body.isSprinting;
            float now = Time.time;
            if (data != null)
            {
                // Two separate ALT combos - ground steps and air steps - so air combos never
                // eat the ground ALT and vice versa. Whichever one has a grace expired restarts.
                if (air)
                {
                    // A gap longer than stepGraceDuration plus 1 s restarts that chain at step 0.
                    if (now - data.airAt > stepGraceDuration + 1f) data.air = 0;
                    // The step is chosen before base.OnExecute so the stepped base swings from
                    // this chain's step.
                    data.step = data.air;
                }
                else
                {
                    // Any ground swing wipes the air chain, so every new airborne stretch starts
                    // air combos from step 0.
                    data.air = 0;
                    if (now - data.groundAt > stepGraceDuration + 1f) data.ground = 0;
                    data.step = data.ground;
                }
            }
            // The base consumes data.step, and afterwards the step to store is read back from it.
            base.OnExecute(skillSlot);
            if (kick)
            {
                skillSlot.stateMachine.SetInterruptState(new SakuraDashAttack(), EntityStates.InterruptPriority.Any);
                // After a kick the ground chain restarts at step 0, whatever it held before.
                if (data != null) data.step = 0;
            }
            if (data == null) return;
            // Storing the step and time here is what the grace checks above compare against on the
            // next press.
            if (air) { data.air = data.step; data.airAt = now; }
            else { data.ground = data.step; data.groundAt = now; }
        }

        public class Data : InstanceData
        {
            public int ground;
            public int air;
            /// <summary>
            /// Starting at -99 makes the first swing look older than the grace, so both chains
            /// begin at step 0.
            /// </summary>
            public float groundAt = -99f;
            public float airAt = -99f;
        }
    }
}
