using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SakuraMod.Survivors.Sakura.SkillStates;

namespace SakuraMod.Survivors.Sakura
{
    /// <summary>Shannaro! - a plain SkillDef that just refuses to fire while healing,
    /// so it cannot pull you off Mystical Palm.</summary>
    public class SakuraAttackSkillDef : SkillDef
    {
        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            // Readiness is polled, so the block lifts as soon as SakuraSkillUtil.Healing turns
            // false. Nothing fires or is spent while it holds.
            return base.IsReady(skillSlot) && !SakuraSkillUtil.Healing(skillSlot.gameObject);
        }
    }
}
