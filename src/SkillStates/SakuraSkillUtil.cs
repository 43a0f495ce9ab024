/*
 * Static helpers shared by Sakura's skill states: area blasts, a sphere launcher that sends each
 * distinct living enemy through HitOne, and a static table of knock marks with expiry times. Mark
 * writes to that table, IsKnocked reads it, and FindKnocked both reads it and prunes it. There are
 * also aim and target searches, fitting an animation's speed to a move's length, a teleport, and
 * input and state queries. SakuraSubstitution plays a short sign, arms the substitution controller
 * and goes back to the main state once signSeconds have passed.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.UI;
using SurvivorFramework.Animation;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Shared combat helpers for Sakura's skill states.
    internal static class SakuraSkillUtil
    {
        /// <summary>
        /// Damage is the damage stat times coef with no falloff. Every blast gets a fixed base push
        /// of 600 plus bonusForce, and crit is rolled once per call.
        /// </summary>
        public static void Blast(BaseState s, Vector3 pos, float radius, float coef, Vector3 bonusForce, DamageTypeCombo type)
        {
            new BlastAttack
            {
                attacker = s.gameObject,
                inflictor = s.gameObject,
                teamIndex = s.GetTeam(),
                position = pos,
                radius = radius,
                baseDamage = s.damageStat * coef,
                baseForce = 600f,
                bonusForce = bonusForce,
                crit = s.RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        // adds a one second stun to the hit
        public static DamageTypeCombo Stun(DamageTypeCombo t) { t.damageType |= DamageType.Stun1s; return t; }

        // physics mass so launch strength scales with size
        public static float Mass(HealthComponent hc)
        {
            CharacterBody b = hc ? hc.body : null;
            if (b && b.characterMotor) return b.characterMotor.mass;
            if (b && b.rigidbody) return b.rigidbody.mass;
            // 100 is used when the target has no body, motor or rigidbody.
            return 100f;
        }

        // ---------------------------------------------------------- launcher

        // Hit everyone in a sphere and give each the same hit a direct press gives.
        public static List<HealthComponent> Launch(BaseState s, Vector3 center, float radius,
            float coef, Vector3 velocityChange, DamageTypeCombo type)
        {
            // Returns the enemies actually hit, so the caller can mark or track them.
            List<HealthComponent> hit = new List<HealthComponent>();
            SphereSearch search = new SphereSearch
            {
                origin = center,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
            };
            search.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(s.GetTeam()))
                .FilterCandidatesByDistinctHurtBoxEntities();
            foreach (HurtBox hb in search.GetHurtBoxes())
            {
                HealthComponent hc = hb ? hb.healthComponent : null;
                // Dead targets are skipped, and the list stops an entity from being hit twice.
                if (!hc || !hc.alive || hit.Contains(hc)) continue;
                hit.Add(hc);
                HitOne(s, hb, coef, velocityChange, type);
            }
            return hit;
        }

        // a small blast on one target, pushed by velocityChange scaled by its mass
        public static void HitOne(BaseState s, HurtBox hb, float coef, Vector3 velocityChange, DamageTypeCombo type, float bonusDamage = 0f)
        {
            if (!hb || !hb.healthComponent)
                return;
            // A 0.5-radius blast centred on the hurtbox, so anything else within that distance of
            // it can be caught too.
            new BlastAttack
            {
                attacker = s.gameObject,
                inflictor = s.gameObject,
                teamIndex = s.GetTeam(),
                position = hb.transform.position,
                radius = 0.5f,
                baseDamage = s.damageStat * coef + bonusDamage,
                baseForce = 0f,
                bonusForce = velocityChange * Mass(hb.healthComponent),
                canRejectForce = false,
                crit = s.RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        // shared by every move
        private static readonly Dictionary<HealthComponent, float> marks = new Dictionary<HealthComponent, float>();

        public static void Mark(HealthComponent hc, float seconds)
        {
            // Overwrites any earlier mark: at Time.time 10 with seconds 2, the mark lasts until
            // 12, even if the old one ran longer.
            if (hc) marks[hc] = Time.time + seconds;
        }

        public static void Unmark(HealthComponent hc)
        {
            if (hc) marks.Remove(hc);
        }

        public static bool IsKnocked(HealthComponent hc)
        {
            return hc && hc.alive && marks.TryGetValue(hc, out float until) && Time.time < until;
        }

        // The nearest marked living target within range. Clears any mark that has run out
        // or whose target died.
        public static HurtBox FindKnocked(BaseState s, float range)
        {
            HurtBox best = null;
            // Starting at range means only targets strictly closer than range can win.
            float bd = range;
            Vector3 from = s.characterBody ? s.characterBody.corePosition : s.transform.position;
            // Stale keys are gathered here and removed after the loop, since a Dictionary cannot
            // be changed while it is enumerated.
            List<HealthComponent> dead = new List<HealthComponent>();
            foreach (KeyValuePair<HealthComponent, float> kv in marks)
            {
                HealthComponent hc = kv.Key;
                if (!hc || !hc.alive || Time.time >= kv.Value) { dead.Add(hc); continue; }
                // Live marks with no body or main hurtbox are kept but cannot be chosen.
                if (!hc.body || !hc.body.mainHurtBox) continue;
                float d = Vector3.Distance(from, hc.body.corePosition);
                if (d < bd) { bd = d; best = hc.body.mainHurtBox; }
            }
            foreach (HealthComponent hc in dead) marks.Remove(hc);
            return best;
        }

        // ------------------------------------------------------------- aim

        // The enemy in view best matching the aim by distance and angle, or null when there
        // is none.
        public static HurtBox FindTarget(BaseState s, float range, float angle)
        {
            Ray ray = s.GetAimRay();
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(s.GetTeam()),
                filterByLoS = true,
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = range,
                maxAngleFilter = angle,
            };
            search.RefreshCandidates();
            // Keeps Sakura herself out of the results.
            search.FilterOutGameObject(s.gameObject);
            // The DistanceAndAngle sort puts the best match first; with no results this is null.
            return System.Linq.Enumerable.FirstOrDefault(search.GetResults());
        }

        // Length set per move so the animation finishes at the same instant the move's own
        // damage and cooldown do.
        public static void PlayFitted(BaseState s, string layer, string state, float clipSeconds, float duration, float fade)
        {
            Animator anim = s.GetModelAnimator();
            if (!anim) return;
            int layerIndex = anim.GetLayerIndex(layer);
            // A missing layer gives -1, and then nothing is played.
            if (layerIndex < 0) return;
            // Rate is clip length over duration, with duration floored at 0.05 s: a clip of 1/30 s
            // over 0.30 s plays at about 0.111.
            anim.SetFloat("Slash.playbackRate", clipSeconds / Mathf.Max(0.05f, duration));
            anim.CrossFadeInFixedTime(state, fade, layerIndex, 0f);
        }

        // Teleports the body so its core lands on the given point, stops it there and draws
        // speed lines from where it was.
        public static void Blink(BaseState s, Vector3 core)
        {
            CharacterBody body = s.characterBody;
            CharacterMotor motor = s.characterMotor;
            if (!body || !motor) return;
            Vector3 from = body.corePosition;
            // The move is taken as an offset because the body's transform and its core are at
            // different points; adding the offset keeps that gap.
            Vector3 delta = core - from;
            motor.Motor.SetPosition(body.transform.position + delta, true);
            // Zeroing the velocity stops the body at the target instead of letting it keep its old
            // momentum.
            motor.velocity = Vector3.zero;
            SurvivorFramework.Ninja.NinjaSpeedLines.Spawn(
                SakuraSurvivor.SpeedLines, from, core, true);
        }

        // ---------------------------------------------------------- state

        // True while the Weapon2 machine is in Mystical Palm, Palm Channel or its burst.
        public static bool Healing(GameObject go)
        {
            // Returns false when the object is null or has no state machine named "Weapon2".
            EntityStateMachine w = go ? EntityStateMachine.FindByCustomName(go, "Weapon2") : null;
            EntityStates.EntityState cur = w ? w.state : null;
            return cur is SakuraMysticalPalm || cur is SakuraPalmChannel || cur is SakuraPalmBurst;
        }

        public static bool KeyDown(BaseState s, SkillSlot slot)
        {
            InputBankTest bank = s.inputBank;
            if (!bank) return false;
            // Slots other than the four skill buttons always give false.
            switch (slot)
            {
                case SkillSlot.Primary:   return bank.skill1.down;
                case SkillSlot.Secondary: return bank.skill2.down;
                case SkillSlot.Utility:   return bank.skill3.down;
                case SkillSlot.Special:   return bank.skill4.down;
            }
            return false;
        }

        public static float Radius(HurtBox h)
        {
            if (!h || !h.healthComponent || !h.healthComponent.body) return 0f;
            return h.healthComponent.body.radius;
        }

        // chest height where it exists, otherwise the hit position is all there is
        public static Vector3 Core(HurtBox h)
        {
            // Falls back to the hurtbox position, or to the zero vector when the hurtbox itself is
            // missing.
            if (!h || !h.healthComponent || !h.healthComponent.body)
                return h ? h.transform.position : Vector3.zero;
            return h.healthComponent.body.corePosition;
        }
    }

    // "Substitution" (Utility): plays a short sign and arms the substitution controller,
    // then goes back to neutral.
    public class SakuraSubstitution : BaseSkillState
    {
        /// <summary>
        /// Sets both the sign's animation length and how long the state lasts.
        /// </summary>
        public static float signSeconds = 0.30f;

        public override void OnEnter()
        {
            base.OnEnter();
            // A 1/30 s clip is stretched to fill the 0.30 s sign.
            SakuraSkillUtil.PlayFitted(this, "Arms, Override", "ChakraCharge", 1f / 30f, signSeconds, 0.05f);

            SurvivorFramework.Defense.SubstitutionController arm = GetComponent<SurvivorFramework.Defense.SubstitutionController>();
            if (arm)
            {
                // Only the authority sets which skill's cooldown the controller uses (the utility
                // slot), but Arm runs on every instance.
                if (isAuthority && skillLocator) arm.cooldownSkill = skillLocator.utility;
                arm.Arm();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= signSeconds)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Fading the override layer to BufferEmpty clears the sign pose when the state ends,
            // however it ends.
            PlayCrossfade("Arms, Override", "BufferEmpty", 0.1f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // While this state runs, only an interrupt of Skill priority or higher can cut it
            // short.
            return InterruptPriority.Skill;
        }
    }
}
