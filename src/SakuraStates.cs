/*
 * Hands each of the seventeen entity state types this survivor uses to the mod's Content module.
 * NinjaMain and NinjaSpawnSmoke come from the shared SurvivorFramework.Ninja namespace, and the
 * rest are Sakura's own skill states.
 */
using SakuraMod.Modules;
using SakuraMod.Survivors.Sakura.SkillStates;
using SurvivorFramework.Ninja;

namespace SakuraMod.Survivors.Sakura
{
    public static class SakuraStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(NinjaMain));
            Content.AddEntityState(typeof(NinjaSpawnSmoke));
            Content.AddEntityState(typeof(SakuraCombo));
            // SakuraDashAttack is the state SakuraComboSkillDef switches to through
            // SetInterruptState for the sprinting kick.
            Content.AddEntityState(typeof(SakuraDashAttack));
            Content.AddEntityState(typeof(SakuraDeath));
            Content.AddEntityState(typeof(SakuraDodge));
            Content.AddEntityState(typeof(SakuraImpact));
            Content.AddEntityState(typeof(SakuraHeavenlyCharge));
            Content.AddEntityState(typeof(SakuraHeavenlyFoot));
            Content.AddEntityState(typeof(SakuraMysticalPalm));
            Content.AddEntityState(typeof(SakuraPalmBurst));
            Content.AddEntityState(typeof(SakuraPalmChannel));
            Content.AddEntityState(typeof(SakuraAirDive));
            Content.AddEntityState(typeof(SakuraSealRelease));
            Content.AddEntityState(typeof(SakuraSealFist));
            Content.AddEntityState(typeof(SakuraKatsuyuSummon));
            Content.AddEntityState(typeof(SakuraSubstitution));
        }
    }
}
