using EntityStates;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.SkillStates
{
    // Sakura's death: fires the Death clip on the full-body override layer directly (fixed-time crossfade)
    // and keeps the body from being destroyed automatically.
    public class SakuraDeath : GenericCharacterDeath
    {
        /// <summary>
        /// The body stays after death instead of being destroyed automatically.
        /// </summary>
        public override bool shouldAutoDestroy
        {
            get { return false; }
        }

        /// <summary>
        /// Always crossfades over 0.1 s whatever the argument. With no animator or no such layer,
        /// nothing plays.
        /// </summary>
        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            Animator a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex("FullBody, Override");
            if (layer < 0) return;
            a.CrossFadeInFixedTime("Death", 0.1f, layer);
        }
    }
}
