/*
 * Builds two glowing points on the first wall contact. After that, every frame after animation, it
 * shows or hides them to match SurfaceWalker's onWall flag and moves them to the current sole
 * positions. Build finds the head, feet and sole bones once and creates one child object per foot
 * that carries particles and a Light. LateUpdate and SolePoint reuse those results from then on.
 */
using System.Collections.Generic;
using RoR2;
using SurvivorFramework.Movement;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // Lights the soles while the body runs on a wall. The bones are found in the model by name;
    // each sole is every bone whose name starts with one of its prefixes (foot and toes). The glow
    // sits at the middle of the sole, a little past it, away from the head.
    public class NinjaWallFeetGlow : MonoBehaviour
    {
        /// <summary>
        /// This is the distance in world units that the glow is pushed past the sole. It is static,
        /// so it applies to every instance.
        /// </summary>
        public static float outset = 0.05f;

        public string headBone, footL, toeL, footR, toeR;
        public string[] solePrefixL, solePrefixR;
        public Material glowMaterial;
        public bool lit { get; private set; }

        private SurfaceWalker walker;
        private Transform head;
        private List<Transform>[] soles;
        private GameObject[] glows;

        private void Awake()
        {
            walker = GetComponent<SurfaceWalker>();
        }

        private void LateUpdate()
        {
            // Without a SurfaceWalker the glow never turns on.
            bool on = walker && walker.onWall;
            // The glows are built lazily on the first frame on a wall, and only once, so bones
            // missing at that moment are never searched for again.
            if (on && glows == null) Build();
            lit = on && glows != null;
            if (glows == null) return;
            for (int i = 0; i < 2; i++)
            {
                if (!glows[i]) continue;
                if (glows[i].activeSelf != lit) glows[i].SetActive(lit);
                // The position is updated only while lit. LateUpdate runs after animation, so the
                // bones are read in this frame's posed positions.
                if (lit) glows[i].transform.position = SolePoint(soles[i], glows[i].transform.parent.position);
            }
        }

        private Vector3 SolePoint(List<Transform> bones, Vector3 fallback)
        {
            Vector3 sum = Vector3.zero;
            int n = 0;
            foreach (var b in bones) if (b) { sum += b.position; n++; }
            // With no live sole bones, the point falls back to the glow's parent, which is the
            // foot bone or the model root.
            Vector3 p = n > 0 ? sum / n : fallback;
            // Example: a head at (0,1.6,0) and a sole middle at (0,0,0) put the glow at
            // (0,-0.05,0).
            return head ? p + (p - head.position).normalized * outset : p;
        }

        private void Build()
        {
            var ml = GetComponent<ModelLocator>();
            Transform model = ml && ml.modelTransform ? ml.modelTransform : transform;
            head = Find(model, headBone);
            soles = new[] { Sole(model, solePrefixL), Sole(model, solePrefixR) };
            Transform[] feet = { Find(model, footL), Find(model, footR) };
            glows = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                var g = new GameObject(i == 0 ? "WallFeetGlowL" : "WallFeetGlowR");
                // If the foot bone is missing, the glow is parented to the model instead.
                g.transform.SetParent(feet[i] ? feet[i] : model, false);
                NinjaSmoke.AddParticles(g, "Glow", glowMaterial);
                var l = g.AddComponent<Light>();
                l.range = 1.5f;
                glows[i] = g;
            }
        }

        // Bones matching the prefixes.
        private static List<Transform> Sole(Transform model, string[] prefixes)
        {
            var list = new List<Transform>();
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                foreach (string p in prefixes)
                    if (!string.IsNullOrEmpty(p) && t.name.StartsWith(p)) { list.Add(t); break; }
            return list;
        }

        private static Transform Find(Transform root, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Inactive children are included, and the first match in hierarchy order wins if names
            // repeat.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }
    }
}
