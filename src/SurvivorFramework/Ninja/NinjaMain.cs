using EntityStates;
using RoR2;
using SurvivorFramework.Animation;
using SurvivorFramework.Movement;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The Body machine's main state for ninjas: double jump, charge-jump (hold jump on the ground,
    // release to jump higher), wall-run, the fall pose, and the body's NinjaBody settings.
    public class NinjaMain : GenericCharacterMain
    {
        public static float chargeJumpTime = 1f;       //seconds to full charge
        public static float chargeJumpMax = 1.8f;      //jump power at full charge
        public static float primarySlow = 0.5f;        //move speed while primarySlowActive holds
        public static float wallSlide = 2f;            //fall speed while clinging without input
        public static float wallKick = 0.6f;           //of jump power, away from the wall

        private NinjaBody ninja;
        private SurfaceWalker walker;
        private EntityStateMachine weapon;
        private Animator anim;
        private bool jumpPressed;
        private bool charging;
        private float chargeTime;
        private bool posed;

        public override void OnEnter()
        {
            base.OnEnter();
            ninja = GetComponent<NinjaBody>();
            walker = GetComponent<SurfaceWalker>();
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            anim = GetModelAnimator();
        }

        public override void Update()
        {
            base.Update();
            // Latched here so a press between two ticks is not lost.
            if (inputBank && inputBank.jump.justPressed) jumpPressed = true;
        }

        protected override void HandleMovements()
        {
            if (ninja && ninja.settings.primarySlowActive != null && weapon && weapon.state != null &&
                ninja.settings.primarySlowActive(weapon.state))
                moveVector *= primarySlow;
            base.HandleMovements();
        }

        // Jumps are handled in FixedUpdate below.
        protected override void ProcessJump() { }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            bool pressed = jumpPressed;
            jumpPressed = false;
            if (!isAuthority || !characterMotor || !characterBody) return;

            bool grounded = characterMotor.isGrounded;
            bool held = inputBank && inputBank.jump.down;
            if (walker && walker.onWall && WallFree())
            {
                charging = false;
                if (pressed && !grounded)
                    walker.Release(walker.surfaceNormal * characterBody.jumpPower * wallKick + Vector3.up * characterBody.jumpPower);
                else
                {
                    // On the ground this is moving into a wall, which starts the run up it.
                    if (grounded) characterMotor.Motor.ForceUnground(0.1f);
                    WallRun();
                }
            }
            else if (grounded)
            {
                if (pressed && !charging)
                {
                    charging = true;
                    chargeTime = 0f;
                    Pose(NinjaPoses.ChargeJump);
                }
                if (charging)
                {
                    chargeTime += GetDeltaTime();
                    if (!held) Jump(Mathf.Lerp(1f, chargeJumpMax, chargeTime / chargeJumpTime));
                }
                else if (posed)
                {
                    posed = false;
                    Pose(NinjaPoses.Empty);
                }
            }
            else
            {
                // Walking off a ledge while charging drops the charge.
                charging = false;
                if (pressed && characterMotor.jumpCount < characterBody.maxJumpCount)
                {
                    if (ninja && ninja.settings.airJump != null)
                    {
                        characterMotor.jumpCount++;
                        ninja.settings.airJump(this);
                    }
                    else Jump(1f);
                }
            }

            if (ninja && ninja.fallPoseRequested)
            {
                ninja.fallPoseRequested = false;
                if (!grounded) Pose(NinjaPoses.Fall);
            }
        }

        private void Jump(float power)
        {
            charging = false;
            characterMotor.Motor.ForceUnground(0.1f);
            Vector3 v = characterMotor.velocity;
            v.y = characterBody.jumpPower * power;
            characterMotor.velocity = v;
            characterMotor.jumpCount++;
            Pose(NinjaPoses.Jump);
        }

        // Up the wall as far as the input points into it, along it as far as it points sideways,
        // with no gravity; without input she slides down slowly.
        private void WallRun()
        {
            Vector3 move = moveVector;
            move.y = 0f;
            float speed = characterBody.moveSpeed;
            if (move.sqrMagnitude > 0.01f)
            {
                float into = Mathf.Max(0f, Vector3.Dot(move.normalized, -walker.surfaceNormal));
                characterMotor.velocity = walker.SurfaceVelocity(move, speed) + Vector3.up * speed * into;
            }
            else
                characterMotor.velocity = new Vector3(0f, Mathf.Max(characterMotor.velocity.y, -wallSlide), 0f);
        }

        // The wall-run gives way to any skill on Weapon but a primary swing.
        private bool WallFree()
        {
            if (!weapon || weapon.IsInMainState()) return true;
            return ninja && ninja.settings.isPrimaryAttack != null && ninja.settings.isPrimaryAttack(weapon.state);
        }

        private void Pose(string state)
        {
            if (ninja && ninja.settings.ownsFullBody != null &&
                (ninja.settings.ownsFullBody(outer.state) || (weapon && weapon.state != null && ninja.settings.ownsFullBody(weapon.state))))
                return;
            posed = state != NinjaPoses.Empty;
            NinjaPoses.Play(anim, NinjaPoses.FullBody, state);
        }
    }
}
