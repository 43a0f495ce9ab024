// Stand-in for MMHOOK's On.* hooks (not the real library): each event keeps a list; the method runs every hook, the last added outermost.
using System.Collections.Generic;

namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

        /// <summary>
        /// Hooks run only when the stub's own code calls Run, whereas MMHOOK detours the game
        /// method itself so that every caller reaches the hooks.
        /// </summary>
        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo info, orig_TakeDamage real)
        {
            var cur = real;
            foreach (var h in hooks.ToArray()) { var inner = cur; cur = (s, d) => h(inner, s, d); }
            cur(self, info);
        }
    }

    public static partial class ModelLocator
    {
        public delegate void orig_UpdateModelTransform(global::RoR2.ModelLocator self, float deltaTime);
        public delegate void hook_UpdateModelTransform(orig_UpdateModelTransform orig, global::RoR2.ModelLocator self, float deltaTime);
        static readonly List<hook_UpdateModelTransform> hooks = new List<hook_UpdateModelTransform>();
        public static event hook_UpdateModelTransform UpdateModelTransform { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.ModelLocator self, float deltaTime, orig_UpdateModelTransform real)
        {
            var cur = real;
            foreach (var h in hooks.ToArray()) { var inner = cur; cur = (s, dt) => h(inner, s, dt); }
            cur(self, deltaTime);
        }
    }
}

namespace On.RoR2.UI
{
    public static partial class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);
        static readonly List<hook_Awake> hooks = new List<hook_Awake>();
        public static event hook_Awake Awake { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.UI.HUD self, orig_Awake real)
        {
            var cur = real;
            foreach (var h in hooks.ToArray()) { var inner = cur; cur = s => h(inner, s); }
            cur(self);
        }
    }
}
