using EntityStates;
using SurvivorFramework.Effects;

namespace SurvivorFramework.Ninja
{
    // Spawn state: a puff of smoke at the body, then NinjaMain.
    public class NinjaSpawnSmoke : BaseState
    {
        public static float duration = 0.5f;
        private bool smoked;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // On the first tick rather than OnEnter, so the body's components have all woken.
            if (!smoked)
            {
                smoked = true;
                NinjaBody nb = GetComponent<NinjaBody>();
                if (nb && characterBody) VanillaEffects.Spawn(nb.settings.spawnSmoke, characterBody.footPosition, 1f, false);
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
