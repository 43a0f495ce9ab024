using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Effects;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Tap Special is the burst, hold Special is the channel. The fork sits at a quarter of a second.
    public class SakuraMysticalPalm : BaseSkillState
    {
        // Long enough to read intent, short enough that the burst still comes out crisp on a quick tap.
        public static float tapWindow = 0.25f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            // Called on every tick of every phase, so the recharge never advances during the cast.
            HoldCooldown(this);

            // Release is checked first, so a key up on any tick before the channel starts always
            // gives the burst.
            if (!SakuraSkillUtil.KeyDown(this, SkillSlot.Special))
            {
                outer.SetNextState(new SakuraPalmBurst());
            }
            else if (fixedAge >= tapWindow)
            {
                outer.SetNextState(new SakuraPalmChannel());
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        // Keeps the special's recharge from running while the cast is still going.
        public static void HoldCooldown(BaseState s)
        {
            GenericSkill g = s.skillLocator ? s.skillLocator.special : null;
            // Resetting every tick means the recharge counts only from the end of the cast.
            if (g) g.rechargeStopwatch = 0f;
        }

        // Server only. Heals every living member of the caster's team within radius, the caster
        // included, by a fraction of their full health, and optionally cleanses them.
        public static void HealAround(CharacterBody self, float radius, float fraction, bool cleanse)
        {
            // Returns at once on clients, so callers can run this on every peer and only the
            // server heals.
            if (!NetworkServer.active || !self || !self.teamComponent) return;

            // Compares squared distances. A 15 m radius tests against 225.
            float r2 = radius * radius;
            Vector3 c = self.corePosition;

            foreach (TeamComponent tc in TeamComponent.GetTeamMembers(self.teamComponent.teamIndex))
            {
                CharacterBody b = tc ? tc.body : null;
                if (!b || !b.healthComponent || !b.healthComponent.alive) continue;
                if ((b.corePosition - c).sqrMagnitude > r2) continue;

                // Heals a fraction of full health. For example, 0.15 of 1000 HP is 150.
                b.healthComponent.Heal(b.healthComponent.fullHealth * fraction, default, true);
                if (cleanse) Util.CleanseBody(b, true, false, false, true, false, false);
            }
        }
    }

    // One beat from the arms: a single heal and cleanse pulse, then out.
    public class SakuraPalmBurst : BaseSkillState
    {
        public static float radius = 15f;
        public static float heal = 0.15f;
        public static float extraChakra = 15f;
        public static float duration = 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            SakuraSkillUtil.PlayFitted(this, "Arms, Override", "ChakraCharge", 0.5f, duration, 0.05f);

            if (isAuthority)
            {
                ResourcePool pool = GetComponent<ResourcePool>();
                // The cost is capped at the current amount, so the spend never asks for more than
                // the pool holds.
                if (pool) pool.TrySpend(Mathf.Min(extraChakra, pool.current));
            }

            // Runs on every peer; the heal itself only happens on the server.
            SakuraMysticalPalm.HealAround(characterBody, radius, heal, true);

            if (NetworkServer.active)
                VanillaEffects.Spawn(SakuraSurvivor.HealPulse, characterBody.footPosition, radius, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            SakuraMysticalPalm.HoldCooldown(this);

            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("Arms, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    // Held heal: pulses every so often while chakra drains, until released, out of chakra or timed out.
    public class SakuraPalmChannel : BaseSkillState
    {
        public static float radius = 15f;
        public static float healPerSecond = 0.06f;
        public static float chakraPerSecond = 12f;
        public static float maxTime = 10f;
        public static float pulseEvery = 1f;

        private ResourcePool pool;
        private float pulse;

        public override void OnEnter()
        {
            base.OnEnter();
            pool = GetComponent<ResourcePool>();
            PlayCrossfade("Arms, Override", "ChakraCharge", 0.15f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs on every peer each tick, so sprint cannot resume mid-channel.
            if (characterBody) characterBody.isSprinting = false;

            // The timer starts at 0, so the first pulse fires on the first tick. This block sits
            // above the authority check so the server pulses even when it is not the authority.
            pulse -= GetDeltaTime();
            if (pulse <= 0f)
            {
                pulse = pulseEvery;
                // The per-pulse fraction is rate times interval: 0.06 * 1 s gives 6% of full
                // health per pulse.
                SakuraMysticalPalm.HealAround(characterBody, radius, healPerSecond * pulseEvery, true);

                if (NetworkServer.active)
                    VanillaEffects.Spawn(SakuraSurvivor.HealPulse, characterBody.footPosition, radius, true);
            }

            if (!isAuthority) return;

            SakuraMysticalPalm.HoldCooldown(this);

            // At or below 0.5 chakra the channel counts as empty and ends.
            bool starved = pool && pool.current <= 0.5f;
            if (pool && !starved) pool.pendingRateThisTick -= chakraPerSecond;

            if (!SakuraSkillUtil.KeyDown(this, SkillSlot.Special) || starved || fixedAge >= maxTime)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("Arms, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
