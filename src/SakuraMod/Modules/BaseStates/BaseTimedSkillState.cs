using EntityStates;

namespace SakuraMod.Modules.BaseStates
{
    /// <summary>
    /// A skill lasting TimedBaseDuration (shortened by attack speed) whose cast runs between the start
    /// and end shares of it: OnCastEnter at the start, OnCastFixedUpdate while it runs,
    /// OnCastExit at the end. By default the cast starts at once and lasts to the end.
    /// </summary>
    public class BaseTimedSkillState : BaseSkillState
    {
        public virtual float TimedBaseDuration => 1f;
        public virtual float TimedBaseCastStartPercentTime => 0f;
        public virtual float TimedBaseCastEndPercentTime => 1f;

        // Summed tick times drift a little below the exact value; the slack keeps each boundary on its tick.
        private const float Slack = 1e-4f;

        protected float duration;
        protected float castStartTime;
        protected float castEndTime;
        protected bool hasFired;
        protected bool hasExited;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = TimedBaseDuration / attackSpeedStat;
            castStartTime = TimedBaseCastStartPercentTime * duration;
            castEndTime = TimedBaseCastEndPercentTime * duration;
        }

        protected virtual void OnCastEnter() { }
        protected virtual void OnCastFixedUpdate() { }
        protected virtual void OnCastExit() { }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasExited && fixedAge + Slack >= castStartTime)
            {
                if (!hasFired)
                {
                    hasFired = true;
                    OnCastEnter();
                }
                if (fixedAge + Slack < castEndTime) OnCastFixedUpdate();
                else
                {
                    hasExited = true;
                    OnCastExit();
                }
            }
            if (fixedAge + Slack >= duration && isAuthority) outer.SetNextStateToMain();
        }
    }
}
