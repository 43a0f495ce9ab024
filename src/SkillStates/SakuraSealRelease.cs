/*
 * Plays a fixed-length release pose and grants invincibility on the server for its length. It
 * spawns the seal burst and petals, and on the authority clears horizontal and downward velocity.
 * It then returns to the main state once duration has passed.
 */
using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Effects;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Releasing the seal: a short invincible pose with a burst of petals, horizontal motion stopped.
    public class SakuraSealRelease : BaseState
    {
        public static float duration = 0.7f;

        public override void OnEnter()
        {
            base.OnEnter();
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "FormRelease", 0.5f, duration, 0.05f);

            // The buff lasts exactly the pose length, so it runs out as the state hands back
            // control.
            if (NetworkServer.active && characterBody)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);

            if (characterBody)
            {
                VanillaEffects.Spawn(SakuraFx.SealBurst, characterBody.footPosition, 1f, false);
                // Petals gather at the body core, while the seal burst spawns at the feet.
                SakuraPetals.Burst(characterBody.corePosition, 6f, 80);
            }

            // Keep any upward motion, drop the rest.
            if (isAuthority && characterMotor)
                characterMotor.velocity = new Vector3(0f, Mathf.Max(0f, characterMotor.velocity.y), 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, after duration, regardless of input.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
