using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    // Scales an effect by its EffectData scale: the particle systems, the light, the decal and the
    // crack all stay matched to the size of the effect.
    // The "fixed" systems (names starting with D_ or listed in fixedNames) keep their size.
    // The others grow: size and speed by the square root of the scale, the burst count by up to three times.
    public class SakuraFxDriver : MonoBehaviour
    {
        /// <summary>
        /// lightFade is the seconds the lamp takes to fade from lightIntensity to zero. Update
        /// floors it at 0.05 s.
        /// </summary>
        public float lightRange, lightIntensity, lightFade = 0.3f;
        public bool groundOnly;
        public float groundBelow = 2f;
        public string[] fixedNames = Array.Empty<string>();

        private ParticleSystem[] systems;
        private float[] baseSize, baseSpeed, baseRadius;
        private short[] baseCount;
        private bool[] onGround;
        private Transform ground, decal;
        private Component decalComp;
        private FieldInfo decalFade;
        private Light lamp;
        private float s = 1f, life = 3f;
        bool ready, hasGround;
        float t;

        void Awake()
        {
            ground = transform.Find("Ground");
            decal = transform.Find("G_Decal");
            if (decal)
                foreach (var c in decal.GetComponents<Component>())
                    if (c && c.GetType().Name == "Decal")
                    {
                        decalComp = c;
                        // The decal type is matched by its name and its Fade field is found by
                        // reflection. If there is no such field, decalFade stays null and the fade
                        // is never written.
                        decalFade = c.GetType().GetField("Fade");
                    }
            systems = GetComponentsInChildren<ParticleSystem>(true);
            int n = systems.Length;
            baseSize = new float[n]; baseSpeed = new float[n]; baseRadius = new float[n];
            baseCount = new short[n]; onGround = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var main = systems[i].main;
                baseSize[i] = main.startSizeMultiplier;
                baseSpeed[i] = main.startSpeedMultiplier;
                baseRadius[i] = systems[i].shape.radius;
                var em = systems[i].emission;
                // an absent burst has count 0, and baseCount <= 0 never scales it.
                baseCount[i] = em.burstCount > 0 ? (short)em.GetBurst(0).count.constant : (short)0;
                // on the ground: scorch, cracks and embers. Only show them when the ground is there.
                onGround[i] = ground && systems[i].transform.IsChildOf(ground);
            }
            lamp = GetComponentInChildren<Light>(true);
            var dt = GetComponent<DestroyOnTimer>();
            if (dt) life = dt.duration;
        }

        /// <summary>
        /// Placement waits for the first Update after enabling. Enabling the same object again
        /// re-reads the scale and the ground.
        /// </summary>
        void OnEnable() { ready = false; t = 0; }

        // Where the ground is: one raycast around the effect's spawn.
        public static bool FindGround(Vector3 at, float below, out RaycastHit hit)
            => Physics.Raycast(at + Vector3.up * 3f, Vector3.down, out hit, 3f + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

        /// <summary>
        /// Runs once per enable. It reads the scale, places the ground plane and decal, then
        /// restarts every particle system at its new size.
        /// </summary>
        void Init()
        {
            ready = true;
            var fx = GetComponent<EffectComponent>();
            // A missing or non-positive scale counts as 1.
            s = fx && fx.effectData != null && fx.effectData.scale > 0 ? fx.effectData.scale : 1f;
            float grow = Mathf.Sqrt(s);
            // With s = 4, grow = 2 and count = 2. With s = 16, grow = 4 and count clamps to 3.
            // With s = 0.25, grow = 0.5 and count = 1, so bursts never shrink below their base.
            float count = Mathf.Clamp(grow, 1f, 3f);
            // The ray starts 3 above the effect and hits ground from 3 above down to groundBelow
            // under it. With the default of 2 it is 5 long.
            hasGround = FindGround(transform.position, groundBelow, out RaycastHit hit);
            // the ground plane follows the ground; without one it stays at the effect's position
            if (ground)
                if (hasGround)
                {
                    // The plane is lifted 0.03 along the normal so it sits just above the surface,
                    // not inside it.
                    ground.position = hit.point + hit.normal * 0.03f;
                    ground.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
                }
                else
                {
                    ground.localPosition = Vector3.zero;
                    ground.localRotation = Quaternion.identity;
                }
            // Ground systems play when ground was found, or always when groundOnly is off.
            bool onG = hasGround || !groundOnly;
            if (decal)
            {
                decal.gameObject.SetActive(hasGround);
                if (hasGround)
                {
                    decal.position = hit.point;
                    decal.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal) * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up);
                    // At s = 1 the scale is (2.3, 2, 2.3). At s = 5 it is (11.5, 3, 11.5). The
                    // depth is never below 2.
                    decal.localScale = new Vector3(2.3f * s, Mathf.Max(2f, s * 0.6f), 2.3f * s);
                    SetDecalFade(1);
                }
            }
            for (int i = 0; i < systems.Length; i++)
            {
                var ps = systems[i];
                if (!ps) continue;
                string nm = ps.gameObject.name;
                // on the ground but no ground found: clear and stop.
                if (onGround[i] && !onG)
                {
                    ps.Clear(true);
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    continue;
                }
                // The decal covers the cracks when there is ground under it.
                if (nm == "F_Crack" && decal && hasGround) { ps.Clear(true); continue; }
                bool isFixed = nm.StartsWith("D_") || Array.IndexOf(fixedNames, nm) >= 0;
                var main = ps.main;
                var shape = ps.shape;
                if (!isFixed)
                {
                    if (nm.StartsWith("F_"))
                    {
                        // duplicates with little particles: bigger, but without piling dozens of them on top.
                        main.startSizeMultiplier = baseSize[i] * s;
                    }
                    else
                    {
                        main.startSizeMultiplier = baseSize[i] * grow;
                        main.startSpeedMultiplier = baseSpeed[i] * grow;
                        shape.radius = baseRadius[i] * s;
                        if (baseCount[i] > 0)
                        {
                            var em = ps.emission;
                            var b = em.GetBurst(0);
                            // The scaled burst never exceeds maxParticles. A base of 10 with count
                            // 2.5 gives 25.
                            b.count = Mathf.Min(main.maxParticles, Mathf.RoundToInt(baseCount[i] * count));
                            em.SetBurst(0, b);
                        }
                    }
                }
                // Clearing first drops particles emitted before the rescale. Play(false) starts
                // only this system, because its children are handled in their own pass of the
                // loop.
                ps.Clear(true);
                ps.Play(false);
            }
            if (lamp)
            {
                // The range never drops below lightRange, even for effects smaller than 1.
                lamp.range = lightRange * Mathf.Max(1f, s);
                lamp.intensity = lightIntensity;
            }
        }

        void SetDecalFade(float f)
        {
            if (decalComp && decalFade != null)
                try { decalFade.SetValue(decalComp, f); } catch { decalFade = null; }
        }

        void Update()
        {
            if (!ready) Init();
            t += Time.deltaTime;
            // A linear fade over lightFade seconds. With 0.3, intensity is half at 0.15 s and zero
            // from 0.3 s.
            if (lamp) lamp.intensity = lightIntensity * Mathf.Clamp01(1f - t / Mathf.Max(0.05f, lightFade));
            // With life = 3, the decal stays fully visible until 1.6 s and reaches zero at 2.8 s,
            // 0.2 s before the timer ends.
            if (decal && hasGround) SetDecalFade(Mathf.Clamp01((life - 0.2f - t) / 1.2f));
        }
    }
}
