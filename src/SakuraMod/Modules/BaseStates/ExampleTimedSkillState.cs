using EntityStates;

namespace SakuraMod.Modules.BaseStates
{
    /// <summary>
    /// Template for a timed skill with fixed timings. The fractions are shares of
    /// TimedBaseDuration: 0.2 × 1.5 s starts the cast at 0.3 s, and 0.9 × 1.5 s ends it at 1.35 s.
    /// </summary>
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f; //in seconds
        public override float TimedBaseCastStartPercentTime => 0.2f; //in %
        public override float TimedBaseCastEndPercentTime => 0.9f; //in %

        protected override void OnCastEnter()
        {
            //called when the skill is activated
        }

        protected override void OnCastFixedUpdate()
        {
            //called every FixedUpdate if the skill is activated
        }

        protected override void OnCastExit()
        {
        }
    }
}
