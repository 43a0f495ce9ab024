// Stand-in for RoR2's CharacterMotor/CharacterDirection and KinematicCharacterController (not the real game): a body is an
// upright box (capsuleRadius, capsuleHeight, centred on its transform) moved by velocity and rootMotion each FixedUpdate,
// with gravity, the y = 0 ground plane and the live BoxColliders of the world and other living bodies; fall damage on hard landings.
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using UnityEngine;

namespace KinematicCharacterController
{
    public partial class BaseCharacterController : MonoBehaviour
    {
        private KinematicCharacterMotor motor;

        public KinematicCharacterMotor Motor
        {
            get
            {
                if (!motor) motor = GetComponent<KinematicCharacterMotor>();
                if (!motor) motor = gameObject.AddComponent<KinematicCharacterMotor>();
                return motor;
            }
            set => motor = value;
        }
    }

    public partial class KinematicCharacterMotor : MonoBehaviour
    {
        // Seconds left during which the body cannot ground.
        public float mustUngroundTime;

        public Vector3 TransientPosition => transform.position;

        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTime = Mathf.Max(mustUngroundTime, time);
            RoR2.CharacterMotor m = GetComponent<RoR2.CharacterMotor>();
            if (m) m.isGrounded = false;
        }

        /// <summary>
        /// bypassInterpolation is ignored here and the transform just jumps to the position. The
        /// real KinematicCharacterMotor uses that flag to decide whether the move skips its
        /// interpolation.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}

namespace RoR2
{
    public partial class CharacterMotor : BaseCharacterController
    {
        public static float fallDamageSpeed = 38f;

        public Vector3 velocity, rootMotion, moveDirection;
        public bool isGrounded { get; set; }
        public int jumpCount;
        public float mass = 100f;
        public bool useGravity = true;
        public float gravityScale = 1f;
        public float airControl = 0.25f;
        public float capsuleHeight = 1.8f, capsuleRadius = 0.5f;

        private CharacterBody body;
        private EntityStateMachine bodyMachine;

        private CharacterBody Body => body ? body : (body = GetComponent<CharacterBody>());

        /// <summary>
        /// The sprint multiplier is applied here on read. In RoR2 the body's moveSpeed already
        /// includes it after stat recalculation.
        /// </summary>
        public float walkSpeed => Body ? Body.moveSpeed * (Body.isSprinting ? Body.sprintingSpeedMultiplier : 1f) : 0f;

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            KinematicCharacterMotor kcm = Motor;
            if (kcm.mustUngroundTime > 0f) kcm.mustUngroundTime -= dt;
            if (!bodyMachine) bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");

            // Steering toward moveDirection only in the main state; skill states drive velocity themselves.
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            float accel = Body ? Body.acceleration : 80f;
            if (!bodyMachine || bodyMachine.state is GenericCharacterMain)
            {
                Vector3 want = Vector3.ClampMagnitude(new Vector3(moveDirection.x, 0f, moveDirection.z), 1f) * walkSpeed;
                flat = Vector3.MoveTowards(flat, want, accel * (isGrounded ? 1f : airControl) * dt);
            }
            else if (isGrounded) flat = Vector3.MoveTowards(flat, Vector3.zero, accel * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (useGravity && !isGrounded) velocity.y += Physics.gravity.y * gravityScale * dt;

            float fallSpeed = -velocity.y;
            Vector3 move = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            int steps = Mathf.Max(1, Mathf.CeilToInt(move.magnitude / 0.25f));
            Vector3 pos = transform.position;
            float floor = float.NegativeInfinity;
            var boxes = StandIn.Engine.FindAll<BoxCollider>();
            var bodies = StandIn.Engine.FindAll<CharacterMotor>();
            for (int i = 0; i < steps; i++)
            {
                pos += move / steps;
                floor = Resolve(ref pos, boxes, bodies);
            }

            bool was = isGrounded;
            isGrounded = kcm.mustUngroundTime <= 0f && floor > float.NegativeInfinity && velocity.y <= 0f;
            if (isGrounded) pos.y = floor + capsuleHeight * 0.5f;
            transform.position = pos;
            if (!isGrounded) return;
            velocity.y = 0f;
            if (!was) Land(fallSpeed);
        }

        // Pushes the body box out of the ground and boxes along the smallest axis; returns the height of the surface
        // under the feet (within 2 cm), or -infinity.
        private float Resolve(ref Vector3 pos, List<BoxCollider> boxes, List<CharacterMotor> bodies)
        {
            float half = capsuleHeight * 0.5f, r = capsuleRadius;
            if (pos.y - half < 0f)
            {
                pos.y = half;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            float floor = pos.y - half <= 0.02f ? 0f : float.NegativeInfinity;
            foreach (BoxCollider c in boxes)
            {
                if (!c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy || c.transform.root.GetComponent<CharacterBody>()) continue;
                Bounds b = c.bounds;
                Vector3 lo = pos - new Vector3(r, half, r), hi = pos + new Vector3(r, half, r);
                float up = b.max.y - lo.y, down = hi.y - b.min.y;
                float px = b.max.x - lo.x, nx = hi.x - b.min.x, pz = b.max.z - lo.z, nz = hi.z - b.min.z;
                if (px <= 0f || nx <= 0f || pz <= 0f || nz <= 0f) continue;
                if (up <= 0f || down <= 0f)
                {
                    if (up <= 0f && up > -0.02f) floor = Mathf.Max(floor, b.max.y);
                    continue;
                }
                float m = Mathf.Min(up, down, px, nx, pz, nz);
                if (m == up) { pos.y += up; if (velocity.y < 0f) velocity.y = 0f; floor = Mathf.Max(floor, b.max.y); }
                else if (m == down) { pos.y -= down; if (velocity.y > 0f) velocity.y = 0f; }
                else if (m == px) { pos.x += px; if (velocity.x < 0f) velocity.x = 0f; }
                else if (m == nx) { pos.x -= nx; if (velocity.x > 0f) velocity.x = 0f; }
                else if (m == pz) { pos.z += pz; if (velocity.z < 0f) velocity.z = 0f; }
                else { pos.z -= nz; if (velocity.z > 0f) velocity.z = 0f; }
            }
            // Living bodies block each other sideways.
            foreach (CharacterMotor o in bodies)
            {
                if (o == this || !Alive(o) || !Alive(this) || Mathf.Abs(o.transform.position.y - pos.y) >= half + o.capsuleHeight * 0.5f) continue;
                Vector3 d = pos - o.transform.position;
                d.y = 0f;
                float gap = r + o.capsuleRadius - d.magnitude;
                if (gap > 0f && d.sqrMagnitude > 1e-6f) pos += d.normalized * gap;
            }
            return floor;
        }

        private static bool Alive(CharacterMotor m) => m.Body && m.Body.healthComponent && m.Body.healthComponent.alive;

        private void Land(float fallSpeed)
        {
            jumpCount = 0;
            CharacterBody b = Body;
            if (!b || fallSpeed <= fallDamageSpeed || (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            HealthComponent hc = b.healthComponent;
            if (!hc || !hc.alive) return;
            // Fall damage here carries only DamageType.FallDamage, so a hard enough landing can
            // kill. In RoR2, fall damage is also NonLethal unless the Frailty artifact is on.
            hc.TakeDamage(new DamageInfo
            {
                damage = hc.fullHealth * Mathf.Min(1f, (fallSpeed - fallDamageSpeed) / 60f),
                position = transform.position,
                procCoefficient = 0f,
                damageType = DamageType.FallDamage,
            });
        }
    }

    // Turns the body (or targetTransform) about y: at once when forward is set, toward moveVector at turnSpeed each Update.
    public partial class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 720f;
        private float yaw;
        private bool hasYaw;

        private Transform Target => targetTransform ? targetTransform : transform;

        public Vector3 forward
        {
            get { Init(); return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
            set
            {
                if (value.x * value.x + value.z * value.z < 1e-8f) return;
                yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                hasYaw = true;
                Target.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }

        private void Awake() => hasYaw = false;

        private void Init()
        {
            if (hasYaw) return;
            Vector3 f = Target.forward;
            yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            hasYaw = true;
        }

        private void Update()
        {
            Init();
            if (moveVector.x * moveVector.x + moveVector.z * moveVector.z > 1e-4f)
                yaw = Mathf.MoveTowardsAngle(yaw, Mathf.Atan2(moveVector.x, moveVector.z) * Mathf.Rad2Deg, turnSpeed * Time.deltaTime);
            Target.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }
}
