// Stand-in for R2API's PrefabAPI, RecalculateStatsAPI and LanguageAPI (not the real library).
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static partial class PrefabAPI
    {
        // A deep copy of the object flagged prefab, made while the source is inactive so the copy never wakes.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored in this stub, whereas in R2API a true value also
            // registers the clone for networking.
            bool was = g.activeSelf;
            g.SetActive(false);
            var clone = Object.Instantiate(g);
            g.SetActive(was);
            clone.name = nameToSet;
            StandIn.Engine.MarkPrefab(clone);
            clone.SetActive(was);
            return clone;
        }

        /// <summary>
        /// Empty in this stub, unlike R2API, which registers the prefab for networking.
        /// </summary>
        public static void RegisterNetworkPrefab(GameObject g) { }
    }

    public static partial class RecalculateStatsAPI
    {
        public partial class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseRegenAdd, regenMultAdd;
            public float baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd, baseDamageAdd, damageMultAdd;
            public float baseAttackSpeedAdd, attackSpeedMultAdd, attackSpeedReductionMultAdd, critAdd;
            public float armorAdd, armorMultAdd, baseJumpPowerAdd, jumpPowerMultAdd;
            public int jumpCountAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }

    public static partial class LanguageAPI
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => tokens[key] = value;
    }
}
