using System;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The chakra aura: flames, a glow and a body shell around the model while the body charges
    // chakra or while passive() holds (e.g. an open form). Built once, under the model, the first
    // time it shows; SetColors recolours it (chakra blue until then).
    public class NinjaChakraAura : MonoBehaviour
    {
        public Func<bool> passive;
        public Material flameMat, glowMat, bodyMat;
        public bool shown { get; private set; }

        private Color core = new Color(0.62f, 0.88f, 1f), mid = new Color(0.35f, 0.65f, 1f), edge = new Color(0.18f, 0.45f, 1f);
        private NinjaChakra chakra;
        private GameObject aura;
        private ParticleSystem flame, glow, shell;
        private Light lamp;

        public void SetColors(Color core, Color mid, Color edge)
        {
            this.core = core;
            this.mid = mid;
            this.edge = edge;
            if (aura) Apply();
        }

        private void Update()
        {
            // Looked up until found, as the chakra component may be added after this one.
            if (!chakra) chakra = GetComponent<NinjaChakra>();
            bool on = (chakra && chakra.isCharging) || (passive != null && passive());
            if (on && !aura) Build();
            if (aura && aura.activeSelf != on) aura.SetActive(on);
            shown = on;
        }

        private void Build()
        {
            var ml = GetComponent<ModelLocator>();
            aura = new GameObject("ChakraAura");
            aura.transform.SetParent(ml && ml.modelTransform ? ml.modelTransform : transform, false);
            // Around the chest rather than at the feet.
            aura.transform.localPosition = Vector3.up;
            flame = NinjaSmoke.AddParticles(aura, "Flame", flameMat);
            glow = NinjaSmoke.AddParticles(aura, "Glow", glowMat);
            shell = NinjaSmoke.AddParticles(aura, "Body", bodyMat);
            lamp = aura.AddComponent<Light>();
            lamp.range = 4f;
            Apply();
        }

        // Flames run from mid to edge; the glow and the light take the core colour, the shell mid.
        private void Apply()
        {
            var m = flame.main;
            m.startColor = new ParticleSystem.MinMaxGradient(mid, edge);
            m = glow.main;
            m.startColor = new ParticleSystem.MinMaxGradient(core);
            m = shell.main;
            m.startColor = new ParticleSystem.MinMaxGradient(mid);
            lamp.color = core;
        }
    }
}
