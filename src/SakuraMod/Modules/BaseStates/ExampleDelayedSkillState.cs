using EntityStates;

namespace SakuraMod.Modules.BaseStates
{
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f; //in seconds
        /// <summary>
        /// No end fraction is overridden, so the end comes from the base default. The start is
        /// still 0.2 × 1.5 s = 0.3 s.
        /// </summary>
        public override float TimedBaseCastStartPercentTime => 0.2f; //in %

        protected override void OnCastEnter()
        {
            //called when the skill is activated
        }
    }
}
