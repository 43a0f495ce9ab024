using UnityEngine;

namespace SurvivorFramework.Resources
{
    // The body's chakra. It regenerates every tick; states add a rate for one tick through
    // pendingRateThisTick (charging adds, a channel drains), and skills pay costs from it.
    public class ResourcePool : MonoBehaviour
    {
        public static float defaultMax = 100f;
        public static float defaultRegen = 5f;     //per second

        public float usableMax = defaultMax;
        public float regen = defaultRegen;
        public float current = defaultMax;
        // Added to the rate for the next tick only, then cleared. Negative drains.
        public float pendingRateThisTick;

        public bool CanAfford(float cost) => current >= cost;

        public bool TrySpend(float cost)
        {
            if (!CanAfford(cost)) return false;
            current -= cost;
            return true;
        }

        private void FixedUpdate()
        {
            float rate = regen + pendingRateThisTick;
            pendingRateThisTick = 0f;
            current = Mathf.Clamp(current + rate * Time.fixedDeltaTime, 0f, usableMax);
        }
    }
}
