using RoR2;
using UnityEngine;

namespace SurvivorFramework.Effects
{
    // The game's own effects, looked up by path with fallbacks, and spawned only when found.
    public static class VanillaEffects
    {
        // The first path that loads wins. With none, a warning names the label and null comes back.
        public static GameObject Find(string label, params string[] paths)
        {
            foreach (string p in paths)
            {
                var go = LegacyResourcesAPI.Load<GameObject>(p);
                if (go) return go;
            }
            Debug.LogWarning(label + ": none of the effects loaded (" + string.Join(", ", paths) + ")");
            return null;
        }

        // A null prefab spawns nothing.
        public static void Spawn(GameObject prefab, Vector3 position, float scale, bool transmit)
        {
            if (!prefab) return;
            EffectManager.SpawnEffect(prefab, new EffectData { origin = position, scale = scale }, transmit);
        }
    }
}
