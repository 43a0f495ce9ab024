using System.Collections.Generic;
using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Effects;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // The charge spends here as distance, blast size and power. Released from the ground the fist
    // leaps at the cursor over an arc and drives down onto the point where it lands; released already
    // in the air there is no leap, it rises for a moment and then dives at the aimed point.
    // On landing it bursts and cracks the ground around the foot.
    public class SakuraHeavenlyFoot : BaseSkillState
    {
        public static float rangeMin = 14f;
        public static float rangeMax = 36f;
        public static float minDist = 7f;
        public static float maxRise = 5f;
        public static float gravity = 55f;
        public static float minFlight = 0.5f;
        public static float maxFlight = 1f;

        public static float diveSpeed = 50f;
        public static float maxTime = 3f;

        public static float radiusMin = 6f, radiusMax = 18f;
        public static float coefMin = 6f, coefMax = 12f;

        // Hold the landing for its whole pose before handing control back.
        public static float landTime = 0.5f;

        // Cracks through the rock around the foot, in lines radiating out from the forward direction.
        // The number of lines and of cracks along each grows with the charge.
        public static float crackCoef = 3f;
        public static float crackRadius = 3.5f;
        public static float crackStep = 3f;
        public static int crackCount = 3;
        public static int crackLinesMin = 4;
        public static int crackLinesMax = 8;

        public float charge;

        private bool landed;
        private bool air;
        private float landAt;
        private float flight;

        private Vector3 start;
        private Vector3 hVel;
        private float vy0;

        private Vector3 target;
        private SakuraFistGlow glow;

        public override void OnEnter()
        {
            base.OnEnter();
            air = !SakuraCombo.OnSurface(gameObject);

            glow = SakuraFistGlow.Attach(this);
            if (glow) glow.charge = charge;

            if (!isAuthority) return;

            start = transform.position;
            // Range grows with charge: 14 m at charge 0, 25 m at 0.5, 36 m at 1.
            target = AimPoint(Mathf.Lerp(rangeMin, rangeMax, charge));

            Vector3 toT = target - start;
            toT.y = 0f;
            // A target nearer than minDist is pushed out to minDist along the flat look direction
            // and snapped to the floor, so the leap never ends at the feet.
            if (toT.magnitude < minDist)
            {
                Vector3 look = GetAimRay().direction;
                look.y = 0f;
                // Looking straight up or down leaves no flat direction, so the body's forward is
                // used instead.
                Vector3 lookF = look.sqrMagnitude > 0.0001f ? look.normalized : transform.forward;
                target = Ground(start + lookF * minDist);
            }

            // From the ground the fist can still climb a little, so the landing is not flat with your
            // feet. Airborne there is no leap to climb, so the landing can be anywhere you were
            // looking, above or below, as long as it is under you.
            target.y = air ? Mathf.Min(target.y, start.y - 1f) : Mathf.Min(target.y, start.y + maxRise);

            Vector3 delta = target - start;
            Vector3 horizontal = new Vector3(delta.x, 0f, delta.z);

            if (characterDirection && horizontal.sqrMagnitude > 0.0001f)
                characterDirection.forward = horizontal.normalized;

            // Flight time is horizontal distance over 22, kept within 0.5 to 1 s. For example, 11
            // m takes 0.5 s, and 30 m would be 1.36 s but is held to 1 s.
            flight = Mathf.Clamp(horizontal.magnitude / 22f, minFlight, maxFlight);
            hVel = horizontal / flight;
            // Picks the launch speed so that vy0*t - gravity*t*t/2 equals delta.y at t = flight.
            // For example, a level target with a 1 s flight gives vy0 = 27.5.
            vy0 = (delta.y + 0.5f * gravity * flight * flight) / flight;

            // Lets the motor leave the ground so the first upward velocity is not cancelled by
            // ground snapping.
            if (characterMotor) characterMotor.Motor.ForceUnground(0.1f);

            // The start pose lasts a fixed 0.25 s in the air, or half the flight when leaping from
            // the ground.
            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "HeavenlyStart", 0.6333333f,
                air ? 0.25f : flight * 0.5f, 0.05f);
        }

        private static Vector3 Ground(Vector3 p)
        {
            // Searches from 10 m above p to 50 m below it. With no floor in that span, p comes
            // back unchanged.
            if (Physics.Raycast(p + Vector3.up * 10f, Vector3.down, out RaycastHit hit,
                60f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;

            return p;
        }

        // Where the cursor is looking, clamped to the range for this charge. A surface takes
        // precedence over the flat ground plane, so aiming at a ceiling or a wall lands on it.
        // The second cast starts above the point on the plane rather than above the player, so
        // looking downhill still finds the floor.
        private Vector3 AimPoint(float range)
        {
            Ray aim = GetAimRay();

            // The cast reaches range + 10, but a hit only counts if it is within range of the
            // player rather than the camera. Farther hits fall through to the plane point.
            if (Physics.Raycast(aim, out RaycastHit hit, range + 10f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Vector3.Distance(transform.position, hit.point) <= range)
                return hit.point;

            Vector3 look = aim.direction;
            look.y = 0f;
            Vector3 flat = look.sqrMagnitude > 0.0001f ? look.normalized : transform.forward;

            Vector3 onPlane = transform.position + flat * range;

            // Searches from 20 m above the plane point down to 60 m below it.
            if (Physics.Raycast(onPlane + Vector3.up * 20f, Vector3.down, out RaycastHit floor,
                80f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return floor.point;

            return onPlane;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            // After landing the body is pinned in place until landTime has passed since the
            // impact.
            if (landed)
            {
                characterMotor.velocity = Vector3.zero;
                if (fixedAge - landAt >= landTime) outer.SetNextStateToMain();
                return;
            }

            // Airborne: a short rise, then a dive at the target that always heads at least somewhat
            // downward. From the ground: the arc worked out on entry, then straight down.
            if (air)
            {
                // For the first 0.2 s the body rises slowly at 3 m/s before the dive.
                if (fixedAge < 0.2f)
                {
                    characterMotor.velocity = Vector3.up * 3f;
                    return;
                }

                // True only on the first tick past 0.2 s, so the loop animation starts once.
                if (fixedAge - GetDeltaTime() < 0.2f)
                    PlayCrossfade("FullBody, Override", "HeavenlyLoop", 0.05f);

                Vector3 toTarget = target - transform.position;
                // Within 1 m of the target the direction would be unstable, so the dive goes
                // straight down.
                Vector3 dir = toTarget.sqrMagnitude > 1f ? toTarget.normalized : Vector3.down;
                // Forces at least a -0.3 downward component before normalizing. A level target
                // then gives a dive of about 17 degrees below horizontal.
                if (dir.y > -0.3f) { dir.y = -0.3f; dir.Normalize(); }
                characterMotor.velocity = dir * diveSpeed;
            }
            else
            {
                float t = fixedAge;
                // The arc runs 0.05 s past its planned time, then falls straight down at diveSpeed
                // until the ground is touched.
                if (t < flight + 0.05f)
                    characterMotor.velocity = hVel + Vector3.up * (vy0 - gravity * t);
                else
                    characterMotor.velocity = new Vector3(0f, -diveSpeed, 0f);

                // True only on the tick that crosses 45% of the flight, so the loop plays once.
                if (t >= flight * 0.45f && t - GetDeltaTime() < flight * 0.45f)
                    PlayCrossfade("FullBody, Override", "HeavenlyLoop", 0.05f);
            }

            // The 0.25 s gate stops the grounded flag at takeoff from ending the move at once.
            // maxTime forces a landing if the ground is never reached.
            if ((fixedAge > 0.25f && characterMotor.isGrounded) || fixedAge > maxTime) Land();
        }

        private void Land()
        {
            landed = true;
            landAt = fixedAge;
            SakuraFistGlow.Remove(ref glow);

            SakuraSkillUtil.PlayFitted(this, "FullBody, Override", "HeavenlyLand", 1f, landTime, 0.03f);

            // The main burst under the foot, then the crack lines radiating out from it.
            float radius = Mathf.Lerp(radiusMin, radiusMax, charge);
            float coef = Mathf.Lerp(coefMin, coefMax, charge);
            Vector3 pos = transform.position;
            DamageTypeCombo fist = SakuraSkillUtil.Stun(DamageTypeCombo.GenericSecondary);
            SakuraSkillUtil.Blast(this, pos, radius, coef, Vector3.up * 1400f, fist);
            VanillaEffects.Spawn(SakuraSurvivor.GroundCrack, pos, radius, true);

            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f;
            fwd.Normalize();

            // Line count runs 4 at charge 0, 6 at 0.5 and 8 at 1. Cracks per line run 3 to 5.
            int lines = Mathf.RoundToInt(Mathf.Lerp(crackLinesMin, crackLinesMax, charge));
            int cracks = crackCount + Mathf.RoundToInt(charge * 2f);

            for (int i = 0; i < lines; i++)
            {
                // Lines are spaced evenly and the first one points forward. For example, 6 lines
                // sit 60 degrees apart.
                Vector3 outward = Quaternion.AngleAxis(360f * i / lines, Vector3.up) * fwd;

                for (int k = 1; k <= cracks; k++)
                {
                    // Cracks begin just inside the main blast, at 0.6 of its radius, then step out
                    // 3 m each. At full charge: 13.8 m, 16.8 m and so on up to 25.8 m.
                    Vector3 p = pos + outward * (radius * 0.6f + crackStep * k);
                    SakuraSkillUtil.Blast(this, p, crackRadius, crackCoef, Vector3.up * 700f, fist);
                    // Falls back to the plain ground crack when the fissure effect is not loaded.
                    VanillaEffects.Spawn(SakuraFx.Fissure ? SakuraFx.Fissure : SakuraSurvivor.GroundCrack,
                        p, crackRadius, true);
                }
            }
        }

        public override void OnExit()
        {
            SakuraFistGlow.Remove(ref glow);
            base.OnExit();
        }

        /// <summary>
        /// Death priority means no other skill can cut the leap or the landing short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
