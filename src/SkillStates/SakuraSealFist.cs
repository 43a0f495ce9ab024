/*
 * Dashes along the aim ray after a still windup, then ends in one launching blast and a short
 * slow-down. OnEnter fixes the direction and the dash time, and grants invincibility for the
 * windup plus the dash. On the authority, FixedUpdate holds still through the windup and then
 * drives the motor each tick. It calls Punch once an enemy is within reach ahead, a downward dive
 * touches ground, or the dash time runs out. The serialized sealed_ flag switches radius, damage,
 * knockback, effect, petals and the exit heal.
 */
using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Effects;
using SurvivorFramework.Mastery;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Dash fist. Snaps straight along the camera, then unleashes one explosive, launching burst
    // where it stops: on reaching an enemy, on hitting the ground in a downward dive, or at full
    // range. The sealed version hits harder and wider, trails petals and heals allies on the way out.
    public class SakuraSealFist : BaseState, ISakuraTechnique
    {
        /// <summary>
        /// Seconds held in place before the dash. OnExit also compares against it to decide whether
        /// the petal burst and heal happen.
        /// </summary>
        public static float windup = 0.35f;
        public static float dashSpeed = 42f;
        public static float range = 28f;
        public static float punchTime = 0.42f;

        /// <summary>
        /// Sealed blast size and damage. radius also sizes the exit petal burst and the ally heal.
        /// </summary>
        public static float radius = 18f, coef = 16f;
        /// <summary>
        /// Each mastery level above 1 adds this fraction of coef, so level 3 gives 16 × 1.2 = 19.2.
        /// </summary>
        public static float coefPerMastery = 0.1f;
        public static float allyHeal = 0.12f;
        public static float reach = 2.2f;

        public static float baseRadius = 6f, baseCoef = 8f;

        // Empowered version; sent across the network with the state.
        public bool sealed_;

        private Vector3 dir;
        private float dashFor;
        private bool punched;
        private float punchAt;
        private SakuraFistGlow glow;
        private ParticleSystem petals;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(sealed_);
        }

        /// <summary>
        /// Must read in the same order OnSerialize writes: base data first, then sealed_.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            sealed_ = reader.ReadBoolean();
        }

        private float Radius => sealed_ ? radius : baseRadius;

        /// <summary>
        /// True from the end of windup until the punch, with 0.1 s of slack past the planned dash.
        /// With the defaults that is about 0.35 + 0.67 + 0.1 ≈ 1.12 s.
        /// </summary>
        public bool Dashing => fixedAge >= windup && !punched && fixedAge < windup + dashFor + 0.1f;
        public Vector3 Direction => dir;

        public override void OnEnter()
        {
            base.OnEnter();

            Ray aim = GetAimRay();
            dir = aim.direction.normalized;

            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (characterDirection && flat.sqrMagnitude > 0.0001f) characterDirection.forward = flat.normalized;

            // Time to cover range at dashSpeed: 28 / 42 ≈ 0.67 s.
            dashFor = range / dashSpeed;
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "SealFistStart", 0.5f, windup, 0.05f);

            glow = SakuraFistGlow.Attach(this);
            if (glow) glow.charge = sealed_ ? 1f : 0.5f;
            if (sealed_) petals = SakuraPetals.Trail(transform);

            // The buff covers the windup and the planned dash only, not the slow-down after the
            // punch.
            if (NetworkServer.active && characterBody)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, windup + dashFor);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            // Bleeds off instead of stopping dead where it lands.
            if (punched)
            {
                // Speed starts at 15% of dashSpeed (6.3 units/s) and falls linearly to zero over
                // punchTime, after which the state ends.
                characterMotor.velocity = dir * dashSpeed * Mathf.Lerp(0.15f, 0f, (fixedAge - punchAt) / punchTime);
                if (fixedAge - punchAt >= punchTime) outer.SetNextStateToMain();
                return;
            }

            if (fixedAge < windup) { characterMotor.velocity = Vector3.zero; return; }

            // First frame of the dash: switch to the loop, and leave the ground if aimed upward.
            if (fixedAge - GetDeltaTime() < windup)
            {
                PlayCrossfade("FullBody, Override", "SealFistLoop", 0.05f);
                if (dir.y > 0.05f) characterMotor.Motor.ForceUnground(0.1f);
            }

            characterMotor.velocity = dir * dashSpeed;

            // Body follows the drive.
            if (characterDirection)
            {
                Vector3 faceDir = new Vector3(dir.x, 0f, dir.z).normalized;
                characterDirection.forward = faceDir;
                characterDirection.moveVector = faceDir;
            }

            // A dive counts only when aimed clearly downward and at least 0.05 s into the dash, so
            // being grounded at the dash's first tick does not end it at once.
            bool diving = dir.y < -0.2f && fixedAge > windup + 0.05f && characterMotor.isGrounded;
            if (EnemyAhead() || diving || fixedAge >= windup + dashFor) Punch();
        }

        private bool EnemyAhead()
        {
            // Probe sphere of radius reach, centered 1.2 units ahead of the core along the dash,
            // so the punch fires just before contact.
            SphereSearch search = new SphereSearch
            {
                origin = characterBody.corePosition + dir * 1.2f,
                radius = reach,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            };
            // Keeps only hurt boxes on enemy teams, one per entity. Any living one ends the dash.
            search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam())).FilterCandidatesByDistinctHurtBoxEntities();
            foreach (HurtBox hb in search.GetHurtBoxes())
                if (hb && hb.healthComponent && hb.healthComponent.alive) return true;
            return false;
        }

        private void Punch()
        {
            punched = true;
            punchAt = fixedAge;
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "SealFistEnd", 1.2666667f, 0.75f, 0.03f);

            Vector3 pos = characterBody.corePosition + dir * 2f;
            MasteryTracker mastery = GetComponent<MasteryTracker>();
            // Mastery level for slot 1, floored at 1. Without a tracker it is 1.
            int level = mastery ? Mathf.Max(1, mastery.GetLevel(1)) : 1;
            float sealedCoef = coef * (1f + coefPerMastery * (level - 1));
            float hit = sealed_ ? sealedCoef : baseCoef;
            // Knockback pushes along the dash and upward. The sealed version pushes along dir with
            // 3000 instead of 1800.
            SakuraSkillUtil.Blast(this, pos, Radius, hit, dir * (sealed_ ? 3000f : 1800f) + Vector3.up * 1200f, SakuraSkillUtil.Stun(DamageTypeCombo.GenericSpecial));

            VanillaEffects.Spawn(sealed_ ? SakuraSurvivor.FistBlast : SakuraSurvivor.GroundCrack, pos, Radius, true);
        }

        public override void OnExit()
        {
            SakuraFistGlow.Remove(ref glow);
            SakuraPetals.StopTrail(ref petals);

            // The petal burst and heal run only if the dash began, so a cast cut off during the
            // windup gives neither.
            if (sealed_ && fixedAge >= windup && characterBody)
                SakuraPetals.Burst(characterBody.corePosition + dir * 2f, radius, 140);

            // Sealed: heal the allies around the caster on the way out.
            if (sealed_ && NetworkServer.active && fixedAge >= windup)
                SakuraMysticalPalm.HealAround(characterBody, radius, allyHeal, false);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
