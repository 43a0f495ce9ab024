/*
 * Draws pink petal particles, either as a trail under a transform or as a one-off burst at a world
 * point. Both paths go through Make, which builds a particle system on one shared material that
 * Mat creates on first use by painting a 32x32 petal texture. The public entry points catch
 * exceptions, log a warning and return null or nothing, so a missing FX material turns petals off
 * without breaking the caller. StopTrail detaches a trail so its petals can finish before it is
 * destroyed.
 */
using System;
using RoR2;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    public static class SakuraPetals
    {
        /// <summary>
        /// Shared by every petal system and built on first use by Mat.
        /// </summary>
        private static Material mat;

        /// <summary>
        /// The material is built once and cached. If FxDotMaterial is missing, this returns null
        /// before drawing anything.
        /// </summary>
        private static Material Mat()
        {
            if (mat) return mat;
            // Nothing is cached on this path, so a later call tries again once the base material
            // exists.
            if (!SakuraSurvivor.FxDotMaterial) return null;
            //a slim petal on alpha, drawn at runtime
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // u spans -1 to 1 across the width and v spans 0 to 1 up the height, both
                    // sampled at pixel centres. For example, x = 0 gives u = 0.5/32*2-1, about
                    // -0.97.
                    float u = ((x + 0.5f) / 32f) * 2f - 1f;
                    float v = (y + 0.5f) / 32f;
                    // The petal's half-width at height v is zero at both ends and widest a little
                    // above the middle. At v = 0.5 it is sin(pi/2)*0.55*0.8 = 0.44.
                    float half = Mathf.Sin(v * Mathf.PI) * 0.55f * (0.6f + 0.4f * v);
                    // Alpha rises from 0 at the edge to 1 within 1/8 of a unit inside it, so at v
                    // = 0.5 and |u| = 0.4 it is (0.44-0.4)*8 = 0.32. A notch where v > 0.88 and
                    // |u| < 0.12 is cut out of the tip.
                    float a = Mathf.Abs(u) < half && !(v > 0.88f && Mathf.Abs(u) < 0.12f)
                        ? Mathf.Clamp01((half - Mathf.Abs(u)) * 8f) : 0f;
                    // Colour runs from deeper pink at the base to near white at the tip.
                    var c = Color.Lerp(new Color(1f, 0.62f, 0.78f), new Color(1f, 0.92f, 0.96f), v);
                    c.a = a;
                    tex.SetPixel(x, y, c);
                }
            // SetPixel changes reach the texture only after Apply.
            tex.Apply();
            mat = new Material(SakuraSurvivor.FxDotMaterial) { mainTexture = tex, mainTextureScale = Vector2.one, mainTextureOffset = Vector2.zero };
            // The tint is set to white so the texture's own colours show, and only where the
            // shader has the property.
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", Color.white);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);
            return mat;
        }

        private static ParticleSystem Make(string name, Transform parent, Vector3 pos)
        {
            var m = Mat();
            // Thrown here and caught by Trail or Burst, which log it.
            if (!m) throw new Exception("no FX material for petals");
            var go = new GameObject(name);
            // A parented system sits at the parent's origin. An unparented one is placed at pos in
            // world space.
            if (parent) go.transform.SetParent(parent, false);
            else go.transform.position = pos;
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared before any settings change, so nothing is emitted
            // with default values.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = m;
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;

            var main = ps.main;
            // World simulation leaves emitted petals behind as the parent moves, which is what
            // makes the trail a wake.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.9f, 1.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.28f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.gravityModifier = 0.15f;
            main.maxParticles = 300;

            //billboarded petals need an even tumble at their own rate, not whatever
            //angular velocity each one was born with
            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            rot.z = new ParticleSystem.MinMaxCurve(-4f, 4f);

            //the eddy: each petal following its own path makes the air look like something
            //is moving through it
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.8f;
            noise.frequency = 0.6f;

            //fade in quick, out slow
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[]
                {
                    new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
                    new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f)
                });
            col.color = grad;
            return ps;
        }

        //The wake behind the body.
        public static ParticleSystem Trail(Transform parent)
        {
            try { return TrailInner(parent); }
            catch (Exception e) { Log.Warning("Sakura petals: " + e.Message); return null; }
        }

        private static ParticleSystem TrailInner(Transform parent)
        {
            var ps = Make("SakuraPetalTrail", parent, Vector3.zero);
            // Make leaves the system at the parent's origin, so it is lifted one unit.
            ps.transform.localPosition = new Vector3(0f, 1f, 0f);
            var emission = ps.emission;
            emission.rateOverTime = 40f;
            // Adds 4 petals per unit moved on top of the 40 emitted each second.
            emission.rateOverDistance = new ParticleSystem.MinMaxCurve(4f);
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.6f;
            var main = ps.main;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 2f);
            ps.Play();
            return ps;
        }

        public static void StopTrail(ref ParticleSystem ps)
        {
            if (!ps) return;
            // Detaching while keeping the world position stops the petals already in flight from
            // vanishing with the parent.
            ps.transform.SetParent(null, true);
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            // The 2 s delay outlasts the trail's longest lifetime of 1.6 s, so every petal fades
            // out first. Nulling the caller's reference makes a second call do nothing.
            UnityEngine.Object.Destroy(ps.gameObject, 2f);
            ps = null;
        }

        //A one-off burst at a point.
        public static void Burst(Vector3 pos, float radius, int count = 90)
        {
            try { BurstInner(pos, radius, count); }
            catch (Exception e) { Log.Warning("Sakura petals: " + e.Message); }
        }

        private static void BurstInner(Vector3 pos, float radius, int count)
        {
            var ps = Make("SakuraPetalBurst", null, pos);
            var emission = ps.emission;
            // No continuous emission; Emit spawns every petal at once.
            emission.rateOverTime = 0f;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.5f;
            var main = ps.main;
            // Launch speed scales with radius; radius 5 gives 4 to 9 units per second.
            main.startSpeed = new ParticleSystem.MinMaxCurve(radius * 0.8f, radius * 1.8f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.2f);
            //let them slow rather than dying mid-flight where you can see them die
            var vel = ps.limitVelocityOverLifetime;
            vel.enabled = true;
            // Instead of a hard clamp, dampen removes part of any speed above 2 each frame, so
            // fast petals ease down.
            vel.dampen = 0.12f;
            vel.limit = 2f;
            ps.Emit(count);
            // 3 s outlasts the longest lifetime of 2.2 s, so every petal finishes before the
            // object is destroyed.
            UnityEngine.Object.Destroy(ps.gameObject, 3f);
        }
    }
}
