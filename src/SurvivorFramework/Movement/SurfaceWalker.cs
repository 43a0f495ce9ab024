using RoR2;
using UnityEngine;

namespace SurvivorFramework.Movement
{
    // Finds a wall beside the body with raycasts at chest height and keeps the body on it:
    // NinjaMain runs along and up it, a dash slides along it, a kick-off leaves it.
    public class SurfaceWalker : MonoBehaviour
    {
        public static float reach = 0.6f;          //past the body's radius
        public static float releaseTime = 0.3f;    //no sticking again right after a kick-off

        public bool onWall { get; private set; }
        public Vector3 surfaceNormal { get; private set; }

        private CharacterBody body;
        private CharacterMotor motor;
        private Vector3 dashVelocity;
        private float dashTime;
        private float releaseTimer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
        }

        private void FixedUpdate()
        {
            bool was = onWall;
            onWall = false;
            if (releaseTimer > 0f) { releaseTimer -= Time.fixedDeltaTime; return; }
            if (!motor) return;
            Vector3 move = motor.moveDirection;
            move.y = 0f;
            bool grounded = motor.isGrounded;
            // On the ground only moving into a wall counts; in the air any wall beside the body does.
            if (grounded && move.sqrMagnitude < 0.01f) return;
            Vector3 fwd = transform.forward;
            fwd.y = 0f;
            fwd = fwd.sqrMagnitude > 0.001f ? fwd.normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            // The wall already held first, then the move direction, then the four sides.
            if (was && Check(-surfaceNormal, grounded, move)) return;
            if (move.sqrMagnitude > 0.01f && Check(move.normalized, grounded, move)) return;
            if (grounded) return;
            if (Check(fwd, false, move) || Check(-fwd, false, move) || Check(right, false, move)) return;
            Check(-right, false, move);
        }

        private bool Check(Vector3 dir, bool grounded, Vector3 move)
        {
            Vector3 origin = body ? body.corePosition : transform.position;
            float dist = (body ? body.radius : 0.5f) + reach;
            if (!Physics.Raycast(origin, dir, out RaycastHit hit, dist)) return false;
            // Only steep faces are walls, and never the body's own colliders.
            if (Mathf.Abs(hit.normal.y) > 0.5f || (hit.collider && hit.collider.transform.IsChildOf(transform))) return false;
            if (grounded && Vector3.Dot(move.normalized, -hit.normal) < 0.5f) return false;
            onWall = true;
            surfaceNormal = hit.normal;
            return true;
        }

        // The input on the wall plane at the given speed; zero when it points only into or away
        // from the wall.
        public Vector3 SurfaceVelocity(Vector3 input, float speed)
        {
            Vector3 along = Vector3.ProjectOnPlane(input, surfaceNormal);
            along.y = 0f;
            if (along.sqrMagnitude < 0.09f * Mathf.Max(0.01f, input.sqrMagnitude)) return Vector3.zero;
            return along.normalized * speed;
        }

        public void Dash(Vector3 velocity, float time)
        {
            dashVelocity = velocity;
            dashTime = time;
            if (motor) motor.velocity = velocity;
        }

        // Holds the dash velocity each tick; gravity never builds up while it lasts.
        public void Tick(float dt)
        {
            if (dashTime <= 0f || !motor) return;
            dashTime -= dt;
            motor.velocity = dashVelocity;
        }

        // The body stays on the wall, at rest.
        public void EndDash()
        {
            dashTime = 0f;
            if (motor && onWall) motor.velocity = Vector3.zero;
        }

        // Kick off: leave the wall with this velocity.
        public void Release(Vector3 velocity)
        {
            onWall = false;
            dashTime = 0f;
            releaseTimer = releaseTime;
            if (!motor) return;
            motor.Motor.ForceUnground(0.1f);
            motor.velocity = velocity;
        }
    }
}
