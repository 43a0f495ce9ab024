/*
 * Drives a downward dive attack. On entry the aim becomes a dive direction with at least a fixed
 * downward share, the body is stopped and, on the authority, a homing target is picked. After the
 * windup, each fixed tick sets velocity along that direction at a rising speed and bends it toward
 * a live target. Meeting an enemy ends the dive with a blast and an upward bounce; touching a
 * surface or exceeding maxFall ends it with a ground blast. Both endings set landed, after which
 * the state waits endTime and returns to main, with facing locked every frame.
 */
using SakuraMod.Modules;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    public class SakuraAirDive : BaseSkillState
    {
        public static float windup = 0.12f;
        /// <summary>
        /// Speeds are in units per second: the dive starts at speedStart once the windup passes and
        /// gains accel each second, so it reaches speedMax after (65 - 28) / 140 ≈ 0.26 s.
        /// </summary>
        public static float speedStart = 28f, speedMax = 65f, accel = 140f;
        public static float minDown = 0.7f, maxFall = 2.5f;
        public static float landTime = 0.55f, radius = 5f, coef = 6.7f;
        public static float hitReach = 2.2f, airHitTime = 0.35f, bounce = 7f;
        public static float homeRange = 30f, homeAngle = 40f, homeTurn = 120f;
        private HurtBox home;
        private Vector3 dir;
        private bool landed;
        private float landAt;
        private Vector3 facing;
        private float endTime;

        public override void OnEnter()
        {
            base.OnEnter();
            Ray ray = GetAimRay();
            Vector3 flat = new Vector3(ray.direction.x, 0f, ray.direction.z);
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : transform.forward;
            // -y is how far the aim points down. A level aim gives down = max(0.7, 0) = 0.7, so
            // the horizontal share is sqrt(1 - 0.49) ≈ 0.71 and the dive drops at about 44
            // degrees; aiming straight down gives down = 1 and a vertical dive.
            float down = Mathf.Max(minDown, -ray.direction.y);
            dir = (flat * Mathf.Sqrt(Mathf.Max(0f, 1f - down * down)) + Vector3.down * down).normalized;
            Vector3 face = new Vector3(dir.x, 0f, dir.z);
            if (characterDirection && face.sqrMagnitude > 0.0001f) characterDirection.forward = face.normalized;
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "AirDiveStart", 1f, windup + 0.25f, 0.05f);
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;
            if (isAuthority) FindHome(ray);
        }

        private void LockFacing()
        {
            if (!characterDirection) return;
            if (facing.sqrMagnitude < 0.0001f)
            {
                Vector3 f = new Vector3(dir.x, 0f, dir.z);
                facing = f.sqrMagnitude > 0.0001f ? f.normalized : transform.forward;
            }
            characterDirection.forward = facing;
            characterDirection.moveVector = facing;
        }

        public override void Update()
        {
            base.Update();
            LockFacing();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            LockFacing();
            if (!isAuthority || !characterMotor) return;
            if (landed)
            {
                // Only a ground landing zeroes velocity; after HitInAir, endTime is airHitTime, so
                // the upward bounce set there is kept.
                if (endTime == landTime) characterMotor.velocity = Vector3.zero;
                if (fixedAge - landAt >= endTime) outer.SetNextStateToMain();
                return;
            }
            if (fixedAge < windup) return;
            if (fixedAge - GetDeltaTime() < windup) PlayCrossfade("FullBody, Override", "AirDiveLoop", 0.05f);

            if (home && home.healthComponent && home.healthComponent.alive)
            {
                Vector3 want = (SakuraSkillUtil.Core(home) - characterBody.corePosition).normalized;
                // Keeps the steering at least slightly downward, raising y to no more than -0.2
                // before renormalising, so homing can never level the dive out or lift it.
                if (want.y > -0.2f) { want.y = -0.2f; want.Normalize(); }
                dir = Vector3.RotateTowards(dir, want, homeTurn * Mathf.Deg2Rad * GetDeltaTime(), 0f);
                Vector3 flat = new Vector3(dir.x, 0f, dir.z);
                if (flat.sqrMagnitude > 0.0001f) facing = flat.normalized;
            }
            // Speed counts from the end of the windup: 0.1 s into the dive it is 28 + 140 × 0.1 =
            // 42, capped at 65.
            float speed = Mathf.Min(speedMax, speedStart + accel * (fixedAge - windup));
            characterMotor.velocity = dir * speed;

            // Enemy contact is tested before the surface check, so a dive that meets an enemy at
            // ground level ends as an air hit.
            if (EnemyInReach()) { HitInAir(); return; }
            if (characterMotor.isGrounded || SakuraCombo.OnSurface(gameObject) || fixedAge > maxFall) Land();
        }

        /// <summary>
        /// Runs an angle-sorted enemy search in line of sight along the aim ray. It keeps the
        /// hurtbox nearest the aim whose core is less than one unit above the character's core, so
        /// targets overhead are skipped.
        /// </summary>
        private void FindHome(Ray ray)
        {
            BullseyeSearch s = new BullseyeSearch();
            s.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            s.filterByLoS = true;
            s.searchOrigin = ray.origin;
            s.searchDirection = ray.direction;
            s.sortMode = BullseyeSearch.SortMode.Angle;
            s.maxDistanceFilter = homeRange;
            s.maxAngleFilter = homeAngle;
            s.RefreshCandidates();
            s.FilterOutGameObject(gameObject);
            foreach (HurtBox h in s.GetResults())
                if (h && SakuraSkillUtil.Core(h).y < characterBody.corePosition.y + 1f) { home = h; break; }
        }

        private bool EnemyInReach()
        {
            SphereSearch s = new SphereSearch();
            s.origin = characterBody.corePosition + dir * 0.8f;
            s.radius = hitReach;
            s.mask = LayerIndex.entityPrecise.mask;
            s.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
            s.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()))
                .FilterCandidatesByDistinctHurtBoxEntities();
            foreach (HurtBox h in s.GetHurtBoxes())
                if (h && h.healthComponent && h.healthComponent.alive) return true;
            return false;
        }

        /// <summary>
        /// Ends the dive on contact. The blast sits 1.2 units ahead with 0.7 of the landing radius
        /// (3.5) and pushes along the dive, then the body bounces up at bounce units per second.
        /// </summary>
        private void HitInAir()
        {
            landed = true;
            landAt = fixedAge;
            endTime = airHitTime;
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "AirDiveLand", 0.9f, airHitTime + 0.2f, 0.03f);
            Vector3 p = characterBody.corePosition + dir * 1.2f;
            SakuraSkillUtil.Blast(this, p, radius * 0.7f, coef, dir * 1500f,
                SakuraSkillUtil.Stun(DamageTypeCombo.GenericPrimary));
            characterMotor.velocity = Vector3.up * bounce;
        }

        private void Land()
        {
            landed = true;
            landAt = fixedAge;
            endTime = landTime;
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "AirDiveLand", 0.9f, landTime, 0.03f);
            SakuraSkillUtil.Blast(this, transform.position, radius, coef, Vector3.up * 900f,
                SakuraSkillUtil.Stun(DamageTypeCombo.GenericPrimary));
            SurvivorFramework.Effects.VanillaEffects.Spawn(SakuraSurvivor.GroundCrack, transform.position, radius, true);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
