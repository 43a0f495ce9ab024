using RoR2;
using UnityEngine;

namespace SurvivorFramework.Animation
{
    // The framework's poses: crossfades on one named layer of the body's model animator.
    // A missing animator or layer plays nothing.
    public static class NinjaPoses
    {
        public const string FullBody = "FullBody, Override";
        public const string Empty = "BufferEmpty";
        public const string Jump = "Jump";
        public const string Fall = "Fall";
        public const string ChargeJump = "ChargeJump";
        public const string ChakraCharge = "ChakraCharge";

        public static Animator Of(GameObject body)
        {
            ModelLocator ml = body ? body.GetComponent<ModelLocator>() : null;
            return ml && ml.modelTransform ? ml.modelTransform.GetComponent<Animator>() : null;
        }

        public static void Play(Animator anim, string layer, string state, float fade = 0.1f)
        {
            if (!anim) return;
            int i = anim.GetLayerIndex(layer);
            if (i >= 0) anim.CrossFadeInFixedTime(state, fade, i);
        }
    }
}
