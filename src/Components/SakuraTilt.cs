using RoR2;
using SakuraMod.Survivors.Sakura.SkillStates;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    // Leans the model into a technique's dash: while the Body state is a dashing ISakuraTechnique the
    // model pitches forward about its right axis toward the dash direction, then eases back upright.
    public class SakuraTilt : MonoBehaviour
    {
        public static float maxLean = 25f;
        public static float rate = 150f;   //degrees per second, in and out

        private static bool installed;

        private CharacterBody body;
        private EntityStateMachine bodyMachine;
        public float lean;

        internal static void InstallHooks()
        {
            if (installed) return;
            installed = true;
            // The model is placed from the body's direction first, then turned by the lean about its
            // own right axis, so the lean never builds up from frame to frame.
            On.RoR2.ModelLocator.UpdateModelTransform += (orig, self, deltaTime) =>
            {
                orig(self, deltaTime);
                var tilt = self ? self.GetComponent<SakuraTilt>() : null;
                var model = self ? self.modelTransform : null;
                if (tilt && model && tilt.lean != 0f)
                    model.rotation = model.rotation * Quaternion.AngleAxis(tilt.lean, Vector3.right);
            };
        }

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
        }

        private void Update()
        {
            float target = 0f;
            if (bodyMachine && bodyMachine.state is ISakuraTechnique tech && tech.Dashing)
            {
                Vector3 fwd = body && body.characterDirection ? body.characterDirection.forward : transform.forward;
                fwd = new Vector3(fwd.x, 0f, fwd.z).normalized;
                // The pitch from upright toward the direction seen from the side: level or diving
                // ahead gives the full 25, straight up gives none.
                Vector3 dir = tech.Direction;
                float toward = Mathf.Atan2(Vector3.Dot(dir, fwd), Vector3.Dot(dir, Vector3.up)) * Mathf.Rad2Deg;
                target = Mathf.Clamp(toward, -maxLean, maxLean);
            }
            // At 150 degrees a second the full lean comes in and goes out in about 0.17 s.
            lean = Mathf.MoveTowards(lean, target, rate * Time.deltaTime);
        }
    }
}
