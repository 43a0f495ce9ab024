using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SakuraMod.Survivors.Sakura.Components;
using SakuraMod.Survivors.Sakura.SkillStates;

namespace SakuraMod.Survivors.Sakura
{
    /// <summary>Ninja Dash - holds its own use while a steered AirDash is running. One use per
    /// airborne stretch: the dash requests its own dodge the instant it starts, so lifting off the
    /// ground must not hand that dodge the air charge. SakuraAirDash.Available covers both the wait
    /// for the ground after a wall and further dashes in the same stretch.</summary>
    public class SakuraDodgeSkillDef : SurvivorFramework.Skills.ResourceSkillDef
    {
        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            if (!base.IsReady(skillSlot)) return false;
            // Without a SakuraAirDash component there is no air limit, and only the resource base
            // gates the dodge.
            var air = skillSlot.characterBody ? skillSlot.characterBody.GetComponent<SakuraAirDash>() : null;
            return !air || air.Available;
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            // OnDash runs after the base on every dash, ground ones included. SakuraAirDash
            // decides what counts against the airborne use.
            base.OnExecute(skillSlot);
            var air = skillSlot.characterBody ? skillSlot.characterBody.GetComponent<SakuraAirDash>() : null;
            if (air) air.OnDash();
        }
    }
}
