using System.Collections.Generic;
using UnityEngine;

namespace SurvivorFramework.Mastery
{
    // Levels per form. The one rule: the active form, once unlocked, gains a level for every
    // secondsPerLevel spent in it, up to maxLevel. A form that is not unlocked counts as level 0.
    public class MasteryTracker : MonoBehaviour
    {
        public static float secondsPerLevel = 20f;
        public static int maxLevel = 20;

        private Dictionary<int, int> levels;
        private Dictionary<int, float> time;
        private int active;

        public int totalMastery
        {
            get
            {
                int sum = 0;
                foreach (int l in levels.Values) sum += l;
                return sum;
            }
        }

        private void Awake()
        {
            // Made here rather than at construction, so a body copied from the prefab has its own.
            levels = new Dictionary<int, int>();
            time = new Dictionary<int, float>();
        }

        public void Unlock(int form, int level) => levels[form] = Mathf.Clamp(level, 1, maxLevel);

        public bool IsUnlocked(int form) => levels.ContainsKey(form);

        public int GetLevel(int form) => levels.TryGetValue(form, out int l) ? l : 0;

        public void SetActiveForm(int form) => active = form;

        private void FixedUpdate()
        {
            if (!levels.TryGetValue(active, out int level) || level >= maxLevel) return;
            time.TryGetValue(active, out float t);
            t += Time.fixedDeltaTime;
            if (t >= secondsPerLevel)
            {
                t -= secondsPerLevel;
                levels[active] = level + 1;
            }
            time[active] = t;
        }
    }
}
