using RoR2;
using RoR2.Skills;
using SurvivorFramework.Resources;

namespace SurvivorFramework.Skills
{
    // A skill that also costs chakra: not ready while the pool can't pay, paid when it fires.
    // A body without a pool pays nothing.
    public class ResourceSkillDef : SkillDef
    {
        public float resourceCost;

        private static ResourcePool Pool(GenericSkill skillSlot)
            => skillSlot && skillSlot.characterBody ? skillSlot.characterBody.GetComponent<ResourcePool>() : null;

        public override bool IsReady(GenericSkill skillSlot)
        {
            if (!base.IsReady(skillSlot)) return false;
            ResourcePool pool = Pool(skillSlot);
            return !pool || pool.CanAfford(resourceCost);
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            ResourcePool pool = Pool(skillSlot);
            if (pool) pool.TrySpend(resourceCost);
        }
    }
}
