using RoR2;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // Speed lines drawn from where a fast move started to where it ended, with its sound.
    public static class NinjaSpeedLines
    {
        public static GameObject Build(Material mat, string name, float seconds, string sound)
        {
            return NinjaSmoke.Prefab(mat, name, seconds, sound);
        }

        // The effect sits at from, faces to, and is scaled by the distance between them.
        public static void Spawn(GameObject prefab, Vector3 from, Vector3 to, bool transmit)
        {
            if (!prefab) return;
            Vector3 d = to - from;
            var data = new EffectData
            {
                origin = from,
                rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d) : Quaternion.identity,
                scale = d.magnitude
            };
            EffectManager.SpawnEffect(prefab, data, transmit);
        }
    }
}
