using R2API;
using RoR2;
using SakuraMod.Modules;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    // Sakura's own impact effects, built once from the dot and glow materials. Each one is scaled by
    // SakuraFxDriver from its EffectData scale: systems under "Ground" follow the ground, "D_" ones
    // keep their size, "F_" ones only grow in size, the rest grow in size, speed, radius and count.
    public static class SakuraFx
    {
        public static GameObject Crater, CraterPink, Heal, Fissure, SealBurst;

        static Material dot, glow;

        public static void Init(Material fxDot, Material glowMat)
        {
            // Without the dot material nothing is built and the vanilla picks stay. A second call
            // keeps the first build.
            if (!fxDot || Crater) return;
            dot = fxDot;
            glow = glowMat ? glowMat : fxDot;
            Crater = BuildCrater("SakuraCrater", new Color(0.7f, 0.6f, 0.5f), new Color(1f, 0.9f, 0.75f));
            CraterPink = BuildCrater("SakuraCraterPink", SakuraSeal.SealPink, new Color(1f, 0.8f, 0.92f));
            Heal = BuildHeal();
            Fissure = BuildFissure();
            SealBurst = BuildSealBurst();
        }

        // A dust ring and a crack on the ground, a flash that keeps its size. Spawned at the blast
        // radius: radius 6 spreads the ring to 6 m and the crack to 13 m across.
        static GameObject BuildCrater(string name, Color dust, Color flash)
        {
            var go = Begin(name, 1.5f, 4f, flash, false);
            var ground = Child(go.transform, "Ground");
            Sys(ground, "Dust", dot, dust, 0.8f, 3f, 30, 1f, 0.9f);
            Sys(ground, "F_Crack", dot, Color.Lerp(dust, Color.black, 0.6f), 2.2f, 0f, 1, 0f, 2.5f, true);
            Sys(go.transform, "D_Flash", glow, flash, 3f, 0f, 1, 0f, 0.15f);
            return Finish(go, name);
        }

        // A green and white ring at the feet that rises as it spreads.
        static GameObject BuildHeal()
        {
            var go = Begin("SakuraHeal", 1f, 2f, new Color(0.55f, 1f, 0.65f), false);
            Rise(Sys(go.transform, "Ring", dot, new Color(0.55f, 1f, 0.65f), 0.35f, 0.5f, 40, 1f, 1.2f), 0.08f);
            Rise(Sys(go.transform, "Motes", dot, new Color(0.9f, 1f, 0.92f), 0.2f, 0.2f, 20, 0.8f, 1.5f), 0.12f);
            return Finish(go, "SakuraHeal");
        }

        // A small crack with a puff of dust, shown only where there is ground.
        static GameObject BuildFissure()
        {
            var go = Begin("SakuraFissure", 1f, 1.5f, new Color(1f, 0.9f, 0.75f), true);
            var ground = Child(go.transform, "Ground");
            Sys(ground, "F_Crack", dot, new Color(0.28f, 0.24f, 0.2f), 1.5f, 0f, 1, 0f, 2.5f, true);
            Sys(ground, "Dust", dot, new Color(0.7f, 0.6f, 0.5f), 0.5f, 1.5f, 10, 0.6f, 0.7f);
            return Finish(go, "SakuraFissure");
        }

        // The seal opening: a pink flash and a ring thrown out from the feet.
        static GameObject BuildSealBurst()
        {
            var go = Begin("SakuraSealBurst", 6f, 5f, SakuraSeal.SealPink, false);
            Sys(go.transform, "D_Flash", glow, SakuraSeal.SealPink, 5f, 0f, 1, 0f, 0.25f);
            Sys(go.transform, "Ring", dot, SakuraSeal.SealPink, 0.5f, 8f, 40, 0.5f, 0.5f);
            return Finish(go, "SakuraSealBurst");
        }

        static GameObject Begin(string name, float lightRange, float lightIntensity, Color lightColor, bool groundOnly)
        {
            var go = new GameObject(name);
            go.AddComponent<EffectComponent>();
            // the driver reads this for the decal fade; every system is gone before it ends
            go.AddComponent<DestroyOnTimer>().duration = 3f;
            var lamp = go.AddComponent<Light>();
            lamp.color = lightColor;
            lamp.range = lightRange;
            lamp.intensity = 0f;
            var driver = go.AddComponent<SakuraFxDriver>();
            driver.lightRange = lightRange;
            driver.lightIntensity = lightIntensity;
            driver.groundOnly = groundOnly;
            return go;
        }

        static GameObject Finish(GameObject tmp, string name)
        {
            var prefab = PrefabAPI.InstantiateClone(tmp, name, false);
            UnityEngine.Object.Destroy(tmp);
            Content.CreateAndAddEffectDef(prefab);
            return prefab;
        }

        static Transform Child(Transform parent, string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }

        // One burst of count particles from a flat circle of the given radius, or from a point when it
        // is 0. Flat ones lie on the ground instead of facing the camera.
        static ParticleSystem Sys(Transform parent, string name, Material mat, Color color, float size, float speed, int count,
            float radius, float life, bool flat = false)
        {
            var t = Child(parent, name);
            // the circle lies in the local XY plane; turned -90 about X it lies on the ground
            if (radius > 0f) t.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            var ps = t.gameObject.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.duration = life;
            main.startLifetime = life;
            main.startSize = size;
            main.startSpeed = speed;
            main.startColor = color;
            // room for the driver's burst of up to three times the count
            main.maxParticles = count * 3;
            var em = ps.emission;
            em.rateOverTime = 0f;
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = radius > 0f ? ParticleSystemShapeType.Circle : ParticleSystemShapeType.Sphere;
            shape.radius = Mathf.Max(0.01f, radius);
            var r = t.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = Tint(mat, color);
            r.renderMode = flat ? ParticleSystemRenderMode.HorizontalBillboard : ParticleSystemRenderMode.Billboard;
            return ps;
        }

        // Negative gravity: the particles float up.
        static void Rise(ParticleSystem ps, float amount)
        {
            var main = ps.main;
            main.gravityModifier = -amount;
        }

        static Material Tint(Material src, Color c)
        {
            var m = new Material(src);
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", c);
            if (m.HasProperty("_Color")) m.SetColor("_Color", c);
            return m;
        }
    }
}
