using R2API;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The ninja's smoke puff: an effect prefab with one particle system drawn with the given
    // material. No material, no prefab.
    public static class NinjaSmoke
    {
        public static GameObject Build(Material mat, string name)
        {
            return Prefab(mat, name, 2f, null);
        }

        // Built on a live object, cloned into a prefab, and the live one destroyed.
        internal static GameObject Prefab(Material mat, string name, float seconds, string sound)
        {
            if (!mat) return null;
            var tmp = new GameObject(name);
            var ec = tmp.AddComponent<EffectComponent>();
            ec.applyScale = true;
            ec.soundName = sound;
            tmp.AddComponent<DestroyOnTimer>().duration = seconds;
            AddParticles(tmp, "Particles", mat);
            var prefab = PrefabAPI.InstantiateClone(tmp, name, false);
            Object.Destroy(tmp);
            return prefab;
        }

        // A child named name with a particle system drawn with mat.
        internal static ParticleSystem AddParticles(GameObject parent, string name, Material mat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            var r = go.GetComponent<ParticleSystemRenderer>();
            if (!r) r = go.AddComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            return ps;
        }
    }
}
