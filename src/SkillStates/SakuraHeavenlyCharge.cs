/*
 * Charges the secondary while the key is held. Charge grows with the state's age up to maxCharge
 * and feeds the fist glow each frame. Chakra drains until the charge is full. Releasing the key or
 * running out of chakra launches with the charge reached so far and returns to the main state.
 */
using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Resources;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Hold Secondary, the fist glow swells with the charge. Release to launch.
    public class SakuraHeavenlyCharge : BaseSkillState
    {
        public static float maxCharge = 3f;
        public static float chakraPerSecond = 10f;

        private ResourcePool pool;
        private bool air;
        private SakuraFistGlow glow;

        /// <summary>
        /// Fraction of full charge, from 0 to 1. For example, after 1.5 s with maxCharge 3, Charge
        /// is 0.5.
        /// </summary>
        private float Charge => Mathf.Clamp01(fixedAge / maxCharge);

        public override void OnEnter()
        {
            base.OnEnter();
            pool = GetComponent<ResourcePool>();
            air = !SakuraCombo.OnSurface(gameObject);
            glow = SakuraFistGlow.Attach(this);
        }

        public override void Update()
        {
            base.Update();
            if (glow) glow.charge = Charge;
        }

        public override void OnExit()
        {
            SakuraFistGlow.Remove(ref glow);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            bool full = fixedAge >= maxCharge;
            // Running dry counts only before full charge, because a full charge stops draining.
            // With no pool the state never starves.
            bool starved = !full && pool && pool.current <= 0.5f;
            if (pool && !starved && !full) pool.pendingRateThisTick -= chakraPerSecond;

            // Only the authority checks for release and starvation, and both launch at whatever
            // Charge has reached.
            if (!SakuraSkillUtil.KeyDown(this, SkillSlot.Secondary) || starved)
            {
                SakuraImpact.Launch(this, Charge);
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
