/*
 * Runs one swing of a three-hit melee combo, tuned per swing from tables indexed by the clamped
 * swingIndex, with ground and airborne variants. On entry an airborne third swing hands off to
 * SakuraAirDive at once. Other swings set the base attack's damage, force and timing, then choose
 * how the body travels: a lunge toward a distant target, tracking toward an airborne target, or a
 * forward step clamped to stop short of the nearest enemy. FixedUpdate applies that travel through
 * rootMotion before the base tick and caps falling speed while airborne. The dive also uses the
 * static surface test here to decide when it lands.
 */
using RoR2;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    public class SakuraCombo : SakuraMod.Modules.BaseStates.BaseMeleeAttack
    {
        public static float groundPause = 0f;
        public static float airPause = 0f;
        public static float nextHitAt = 0.62f;
        private static readonly float[] AnimTimes = { 0.6f, 0.7f, 0.72f };
        private static readonly float[] AirAnimTimes = { 0.5f, 0.55f };
        private static readonly float[] Clip = { 1.2666667f, 1.3333334f, 1.6666666f };
        private static readonly float[] AirClip = { 1f, 0.8666667f };
        private static readonly float[] Damage = { 3.4f, 3.4f, 6.7f };
        private static readonly float[] StepDist = { 3.4f, 4.5f, 5.4f };
        private const float StepPortion = 0.3f;
        public static float openerRange = 8f, openerMax = 5f;
        public static float lungeRange = 9f, lungeSpeed = 40f, meleeReach = 3f, maxLungeTime = 0.18f;
        public static float airTravel = 1.5f, airFallSpeed = 2.5f;
        public static float airTrackRange = 13f, airTrackAngle = 80f, airTrackSpeed = 26f;
        public static float airTrackLevel = 2.5f, airTrackRise = 1.5f;
        public static float stopGap = 1f;
        /// <summary>
        /// Table index for the swing, clamped so a negative swingIndex uses the first entry and any
        /// index past 2 reuses the finisher's values.
        /// </summary>
        private int Step { get { return Mathf.Clamp(swingIndex, 0, 2); } }
        private int AirStep { get { return Mathf.Clamp(swingIndex, 0, 2); } }
        private float animTime;
        /// <summary>
        /// Step distance for this swing. A negative value means unresolved, and FixedUpdate then
        /// falls back to StepDist[Step].
        /// </summary>
        private float stepDist = -1f;
        private HurtBox airTarget;
        private bool air;
        private HurtBox lungeTarget;
        private float lungeTimer;
        private bool redirected;
        private HurtBox stepTarget;

        // off-ground here means nothing to stand on — neither grounded nor on a wall/roof
        public static bool IsAir(GameObject go)
        {
            return !OnSurface(go);
        }

        /// <summary>
        /// Counts the body as on a surface when its motor is grounded or a SurfaceWalker reports it
        /// is on a wall. A null object is neither, so it counts as airborne.
        /// </summary>
        public static bool OnSurface(GameObject go)
        {
            CharacterMotor m = go ? go.GetComponent<CharacterMotor>() : null;
            if (m && m.isGrounded) return true;
            SurvivorFramework.Movement.SurfaceWalker w = go ? go.GetComponent<SurvivorFramework.Movement.SurfaceWalker>() : null;
            return w && w.onWall;
        }

        // only true while the swing itself is live so the melee hitbox can't connect between swings
        public bool InStrike
        {
            // For example, a first ground swing with duration 0.6 and an end fraction of 0.5 stays
            // live until stopwatch reaches 0.35.
            get { return stopwatch < duration * attackEndPercentTime + 0.05f; }
        }

        public override void OnEnter()
        {
            air = IsAir(gameObject);
            // a 3rd airborne swing doesn't strike — it carries straight into the dive
            if (air && swingIndex >= 2 && isAuthority)
            {
                // The state leaves before base.OnEnter runs, so FixedUpdate checks this flag and
                // does nothing for the rest of the state's life.
                redirected = true;
                outer.SetNextState(new SakuraAirDive());
                return;
            }
            hitboxGroupName = "MeleeGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = Damage[Step];
            procCoefficient = 1f;
            pushForce = (Step == 2) ? 1400f : 400f;
            // Only the finisher adds a knock-up along the aim; earlier swings push with 400 and
            // get no bonus force.
            bonusForce = (Step == 2) ? GetAimRay().direction * 1800f + Vector3.up * 800f : Vector3.zero;
            animTime = air ? AirAnimTimes[AirStep] : AnimTimes[Step];
            float pause = air ? airPause : groundPause;
            baseDuration = animTime + pause;
            // pin the hit window to the physical strike itself (well inside the animation's
            // hit frames) so the lag is always counted from the actual connect, never earlier
            float rate = animTime / baseDuration;
            attackStartPercentTime = 0.25f * rate;
            attackEndPercentTime = 0.5f * rate;
            // chain off the strike, not the animation: the window opens after the blow lands
            earlyExitPercentTime = (!air && Step == 2) ? 1f : nextHitAt * rate;
            hitStopDuration = (Step == 2) ? 0.08f : 0.03f;
            attackRecoil = 0f;
            hitHopVelocity = air ? 8f : 0f;
            muzzleString = "MeleeHitbox";
            playbackRateParam = "Slash.playbackRate";
            base.OnEnter();
            FaceMoveDirection();
            if (air)
            {
                FindAirTarget();
                return;
            }
            // The lunge search runs first, and the opener and step clamp run only when no lunge
            // target was taken. The opener runs only on the first swing and comes before the
            // clamp, so the clamp's cap uses the opener's longer distance.
            StartLunge();
            if (Step == 0 && !lungeTarget) FindOpener();
            if (!lungeTarget) ClampStepToEnemy();
        }

        // swing toward WHERE YOU'RE STEERING, not the camera — aiming away must not turn the character
        private void FaceMoveDirection()
        {
            // Leaves the facing unchanged when move input is shorter than 0.2 (squared 0.04), so a
            // swing without steering keeps its current direction. Otherwise the aim timer is
            // cleared before the character turns.
            if (!isAuthority || !inputBank || !characterDirection || lungeTarget) return;
            Vector3 want = inputBank.moveVector;
            want.y = 0f;
            if (want.sqrMagnitude < 0.04f) return;
            if (characterBody) characterBody.SetAimTimer(0f);
            characterDirection.forward = want.normalized;
        }

        /// <summary>
        /// Searches horizontally along the aim, or along the facing when the aim is vertical. It
        /// takes the nearest enemy in line of sight within 13 units and 80 degrees whose core is at
        /// most 2.5 units above the character's.
        /// </summary>
        private void FindAirTarget()
        {
            if (!isAuthority) return;
            Vector3 core = characterBody.corePosition;
            Vector3 aim = GetAimRay().direction;
            aim.y = 0f;
            if (aim.sqrMagnitude < 0.0001f) aim = characterDirection.forward;
            BullseyeSearch s = new BullseyeSearch();
            s.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            s.filterByLoS = true;
            s.searchOrigin = core;
            s.searchDirection = aim.normalized;
            s.sortMode = BullseyeSearch.SortMode.Distance;
            s.maxDistanceFilter = airTrackRange;
            s.maxAngleFilter = airTrackAngle;
            s.RefreshCandidates();
            s.FilterOutGameObject(gameObject);
            foreach (HurtBox h in s.GetResults())
                if (h && SakuraSkillUtil.Core(h).y <= core.y + airTrackLevel)
                {
                    airTarget = h;
                    return;
                }
        }

        /// <summary>
        /// Shortens this swing's step so it stops short of the nearest enemy ahead. d is the
        /// enemy's forward distance minus its radius and stopGap: a full step of 3.4 with an enemy
        /// 3 units ahead and radius 0.5 gives d = 1.5. An enemy already within reach gives a
        /// negative d, which is clamped to 0.
        /// </summary>
        private void ClampStepToEnemy()
        {
            if (!isAuthority) return;
            float full = stepDist > 0f ? stepDist : StepDist[Step];
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f; fwd.Normalize();
            BullseyeSearch s = new BullseyeSearch();
            s.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            s.filterByLoS = true;
            // lifted to about body-center height — a chest-high origin at zero range sits
            // below the hurtbox and the pick enumeration drops the target
            s.searchOrigin = transform.position + Vector3.up;
            s.searchDirection = fwd;
            s.sortMode = BullseyeSearch.SortMode.Distance;
            s.maxDistanceFilter = full + 4f;
            s.maxAngleFilter = 50f;
            s.RefreshCandidates();
            s.FilterOutGameObject(gameObject);
            foreach (HurtBox h in s.GetResults())
            {
                if (!h) continue;
                Vector3 to = h.transform.position - transform.position;
                to.y = 0f;
                float d = Vector3.Dot(to, fwd) - SakuraSkillUtil.Radius(h) - stopGap;
                stepTarget = h;                    // HOLD the visual advance even when the target is
                stepDist = Mathf.Clamp(d, 0f, full); // already inside this swing's strike range
                return;
            }
        }

        /// <summary>
        /// Stretches the first swing's step toward a nearby enemy. The distance to its edge minus
        /// 1.2 replaces StepDist[0] only when it is longer, capped at openerMax: 7 units away with
        /// radius 0.5 gives 5.3, capped to 5. The character also turns to face the enemy.
        /// </summary>
        private void FindOpener()
        {
            if (!isAuthority) return;
            HurtBox h = SakuraSkillUtil.FindTarget(this, openerRange, 45f);
            if (!h) return;
            float d = Vector3.Distance(transform.position, h.transform.position) - SakuraSkillUtil.Radius(h) - 1.2f;
            if (d > StepDist[0]) stepDist = Mathf.Min(d, openerMax);
            Vector3 face = h.transform.position - transform.position;
            face.y = 0f;
            if (characterDirection && face.sqrMagnitude > 0.0001f) characterDirection.forward = face.normalized;
        }

        /// <summary>
        /// Takes a lunge target only when it lies beyond meleeReach plus its body radius. A target
        /// already in reach leaves lungeTarget null, so the step logic runs instead.
        /// </summary>
        private void StartLunge()
        {
            if (!isAuthority) return;
            HurtBox h = SakuraSkillUtil.FindTarget(this, lungeRange, 30f);
            if (!h) return;
            float r = (h.healthComponent && h.healthComponent.body) ? h.healthComponent.body.radius : 0f;
            if (Vector3.Distance(transform.position, h.transform.position) > meleeReach + r)
            {
                lungeTarget = h;
                lungeTimer = maxLungeTime;
            }
        }

        public override void FixedUpdate()
        {
            if (redirected) return;   // a redirected state has taken over — don't let this one move or swing
            if (isAuthority && characterMotor)
            {
                float dt = GetDeltaTime();
                if (lungeTarget && lungeTimer > 0f)
                {
                    // The timer caps the lunge at maxLungeTime, so at lungeSpeed 40 it covers at
                    // most about 7.2 units. It also ends early once the target is in reach or
                    // dead.
                    lungeTimer -= dt;
                    Vector3 d = lungeTarget.transform.position - transform.position;
                    float rr = (lungeTarget.healthComponent && lungeTarget.healthComponent.body) ? lungeTarget.healthComponent.body.radius : 0f;
                    if (d.magnitude <= meleeReach + rr || !lungeTarget.healthComponent || !lungeTarget.healthComponent.alive)
                    {
                        lungeTimer = 0f;
                    }
                    else
                    {
                        Vector3 n = d.normalized;
                        characterMotor.velocity = Vector3.zero;
                        characterMotor.rootMotion += n * (lungeSpeed * dt);
                        if (characterDirection) characterDirection.forward = new Vector3(n.x, 0f, n.z).normalized;
                    }
                }
                else if (air && airTarget && airTarget.healthComponent && airTarget.healthComponent.alive
                         && stopwatch < duration * 0.7f)
                {
                    // held-line tracking while airborne: fly toward the locked airborne target instead
                    // of riding the step animation in place — close the straight-line gap up to a real melee hit
                    Vector3 to = SakuraSkillUtil.Core(airTarget) - characterBody.corePosition;
                    if (to.y > 0f) to.y = Mathf.Min(to.y, airTrackRise);   // low dash, not a leap at airborne bodies
                    // Stops 1.5 units plus the target's radius away, and each tick's move is
                    // capped by the remaining gap so the character never overshoots.
                    float dist = to.magnitude - (1.5f + SakuraSkillUtil.Radius(airTarget));
                    if (dist > 0f) characterMotor.rootMotion += to.normalized * Mathf.Min(airTrackSpeed * dt, dist);
                    Vector3 face = new Vector3(to.x, 0f, to.z);
                    if (characterDirection && face.sqrMagnitude > 0.0001f) characterDirection.forward = face.normalized;
                }
                else
                {
                    // A resolved stepDist is used when it is positive, or when it is zero and a
                    // step target is held; otherwise the table distance applies.
                    float travel = air ? airTravel
                        : (stepDist >= 0f && (stepDist > 0f || stepTarget)) ? stepDist : StepDist[Step];
                    // Travel is spread evenly over span. Ground swing 2 with duration 0.7 has span
                    // 0.21 and moves 4.5 / 0.21 ≈ 21 units per second until stopwatch passes span.
                    float span = (air ? attackEndPercentTime : StepPortion) * duration;
                    // closed on the locked target: hold still so the hit lands
                    // on the target instead of the resolved step distance alone
                    bool closed = false;
                    if (!air && stepTarget && stepTarget.healthComponent && stepTarget.healthComponent.alive)
                    {
                        Vector3 gap = stepTarget.transform.position - transform.position;
                        gap.y = 0f;
                        closed = gap.magnitude - SakuraSkillUtil.Radius(stepTarget) <= stopGap;
                    }
                    if (stopwatch < span && span > 0f && !closed)
                    {
                        Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
                        fwd.y = 0f; fwd.Normalize();
                        characterMotor.rootMotion += fwd * ((travel / span) * dt);
                    }
                }
                // airborne: cap the fall speed, glide down instead
                if (air && characterMotor.velocity.y < -airFallSpeed)
                    characterMotor.velocity = new Vector3(characterMotor.velocity.x, -airFallSpeed, characterMotor.velocity.z);
            }
            base.FixedUpdate();
        }

        protected override void PlayAttackAnimation()
        {
            // Target playback time shrinks as attack speed grows: attack speed 2 on a 0.6 s swing
            // gives 0.3. The 0.1 floor keeps a zero stat from dividing by zero.
            float scale = animTime / Mathf.Max(0.1f, attackSpeedStat);
            if (air) SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "AirCombo" + (AirStep + 1), AirClip[AirStep], scale, 0.05f);
            else SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "Combo" + (Step + 1), Clip[Step], scale, 0.05f);
        }
    }
}
