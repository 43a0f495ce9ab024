/*
 * Configures the shared ninja components on this body in Awake, reusing any already present and
 * adding the rest. The attack, slow and full-body rules are type tests against Sakura's skill
 * states. The aura's passive check reads SakuraSeal.Active, mastery comes from the chakra's
 * tracker, and chakra charging is tied to the configured key.
 */
using SakuraMod.Survivors.Sakura.SkillStates;
using SurvivorFramework.Ninja;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    //Sets up the shared ninja components for this body: attack rules, chakra, wall-feet glow and aura.
    public class SakuraNinja : MonoBehaviour
    {
        private void Awake()
        {
            var b = gameObject.GetComponent<NinjaBody>() ?? gameObject.AddComponent<NinjaBody>();
            b.settings.isPrimaryAttack = s => s is SakuraCombo || s is SakuraDashAttack;
            b.settings.primarySlowActive = s =>
                (s is SakuraCombo c && c.InStrike) || (s is SakuraDashAttack d && d.InStrike);
            b.settings.ownsFullBody = s => s is SakuraHeavenlyFoot || s is SakuraAirDive || s is SakuraSealRelease || s is SakuraSealFist;
            b.settings.airJump = null;
            b.settings.spawnSmoke = SakuraSurvivor.SpawnSmoke;

            var ch = gameObject.GetComponent<NinjaChakra>() ?? gameObject.AddComponent<NinjaChakra>();
            // Falls back to 1 while the chakra has no mastery tracker.
            b.totalMastery = () => ch.mastery ? ch.mastery.totalMastery : 1;
            var glow = gameObject.GetComponent<NinjaWallFeetGlow>() ?? gameObject.AddComponent<NinjaWallFeetGlow>();
            glow.glowMaterial = SakuraSurvivor.GlowMaterial;
            // Bone names of this model. The sole arrays hold name prefixes, one set for each foot.
            glow.headBone = "2skr00t0 head";
            glow.footL = "2skr00t0 l foot";
            glow.toeL = "2skr00t0 l toe0";
            glow.footR = "2skr00t0 r foot";
            glow.toeR = "2skr00t0 r toe0";
            glow.solePrefixL = new[] { "2skr00t0 l foot", "2skr00t0 l toe" };
            glow.solePrefixR = new[] { "2skr00t0 r foot", "2skr00t0 r toe" };

            var aura = gameObject.GetComponent<NinjaChakraAura>() ?? gameObject.AddComponent<NinjaChakraAura>();
            // The seal is looked up on each call, so the aura follows its open state without
            // holding a reference.
            aura.passive = () =>
            {
                var seal = GetComponent<SakuraSeal>();
                return seal && seal.Active;
            };
            aura.flameMat = SakuraSurvivor.AuraFlameMaterial;
            aura.glowMat = SakuraSurvivor.GlowMaterial;
            aura.bodyMat = SakuraSurvivor.AuraBodyMaterial;
            // The key is read from config on each call, so a rebind takes effect at once.
            ch.chargeKeyHeld = () => Input.GetKey(SakuraConfig.ChakraChargeKey.Value.MainKey);
            ch.chargeLayer = "Arms, Override";
            ch.hintKey = () => SakuraConfig.ChakraChargeKey.Value.MainKey;
        }
    }
}
