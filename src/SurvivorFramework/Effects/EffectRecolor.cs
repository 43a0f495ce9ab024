using UnityEngine;

namespace SurvivorFramework.Effects
{
    // Recolours an effect: particle start colours, lights, and each material's ramp and tint.
    public static class EffectRecolor
    {
        // Meant for a clone: the materials are copied first, so the effect it came from keeps its
        // colours.
        public static void Tint(GameObject go, Color color, Color light, Texture2D ramp)
        {
            if (!go) return;
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.startColor = new ParticleSystem.MinMaxGradient(color);
            }
            foreach (var l in go.GetComponentsInChildren<Light>(true)) l.color = light;
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!mats[i]) continue;
                    var m = new Material(mats[i]);
                    if (ramp && m.HasProperty("_RemapTex")) m.SetTexture("_RemapTex", ramp);
                    if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", color);
                    else if (m.HasProperty("_Color")) m.SetColor("_Color", color);
                    mats[i] = m;
                }
                r.sharedMaterials = mats;
            }
        }

        // A 256x1 ramp from c0 through c1 (at the middle) to c2.
        public static Texture2D MakeRamp(Color c0, Color c1, Color c2, string name)
        {
            var tex = new Texture2D(256, 1);
            tex.name = name;
            tex.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < 256; x++)
            {
                float t = x / 255f * 2f;
                tex.SetPixel(x, 0, t < 1f ? Color.Lerp(c0, c1, t) : Color.Lerp(c1, c2, t - 1f));
            }
            tex.Apply();
            return tex;
        }
    }
}
