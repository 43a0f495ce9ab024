// Stand-in for RoR2's skills (not the real game): SkillDef, SteppedSkillDef, SkillFamily, GenericSkill (stock and
// recharge), SkillLocator and SkillSlot.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public partial class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public int stock;
        public float rechargeStopwatch;
        private CharacterBody body;
        private EntityStateMachine machine;
        private bool assigned;

        public SkillFamily skillFamily { get => _skillFamily; set => _skillFamily = value; }
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public CharacterBody characterBody => body ? body : (body = GetComponent<CharacterBody>());

        public EntityStateMachine stateMachine
        {
            get
            {
                if (!machine && skillDef) machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
                return machine;
            }
        }

        public int maxStock => skillDef ? skillDef.GetMaxStock(this) : 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        /// <summary>
        /// Always equals the base interval here. In RoR2 the final interval is scaled by the body's
        /// cooldown reduction from items and buffs, with a 0.5 s floor.
        /// </summary>
        public float finalRechargeInterval => baseRechargeInterval;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : "";

        private void Awake()
        {
            // Fresh per instance: nothing assigned on a prefab is shared with its copies.
            skillDef = null;
            skillInstanceData = null;
            machine = null;
            assigned = false;
            stock = 0;
            rechargeStopwatch = 0f;
            if (!baseSkill && skillFamily) baseSkill = skillFamily.defaultSkillDef;
            Recalculate();
        }

        private void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef def)
        {
            baseSkill = def;
            Recalculate();
        }

        private void Recalculate()
        {
            SkillDef want = baseSkill;
            if (want == skillDef && assigned) return;
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = want;
            machine = null;
            skillInstanceData = want ? want.OnAssigned(this) : null;
            if (!want) return;
            if (!assigned || want.fullRestockOnAssign) stock = Mathf.Max(stock, maxStock);
            if (want.dontAllowPastMaxStocks) stock = Mathf.Min(stock, maxStock);
            assigned = true;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            if (rechargeStopwatch < finalRechargeInterval) return;
            stock = Mathf.Min(maxStock, stock + skillDef.GetRechargeStock(this));
            rechargeStopwatch = stock >= maxStock ? 0f : Mathf.Max(0f, rechargeStopwatch - finalRechargeInterval);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        public partial struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken, keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
            }
            return null;
        }
    }
}

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public partial class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool fullRestockOnAssign = true, dontAllowPastMaxStocks;
        public bool isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true, forceSprintDuringState;
        public bool mustKeyPress, autoHandleLuminousShot = true, attackSpeedBuffsRestockSpeed, hideStockCount;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;
        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;
        public virtual int GetRechargeStock(GenericSkill skillSlot) => rechargeStock;
        public virtual bool IsReady(GenericSkill skillSlot) => HasRequiredStockAndDelay(skillSlot);
        protected bool HasRequiredStockAndDelay(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine m = skillSlot.stateMachine;
            return IsReady(skillSlot) && m && !m.HasPendingState() && m.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = EntityStateCatalog.InstantiateState(activationState);
            if (s is ISkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return s;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            if (skillSlot.stateMachine) skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.stock -= stockToConsume;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
            EntityStateMachine m = skillSlot.stateMachine;
            if (canceledFromSprinting && skillSlot.characterBody && skillSlot.characterBody.isSprinting && m && m.state != null
                && m.state.GetType() == activationState.stateType)
                m.SetNextStateToMain();
        }
    }

    public partial class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public partial class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;
        public bool resetStepsOnIdle = true;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = base.InstantiateNextState(skillSlot);
            if (s is IStepSetter setter && skillSlot.skillInstanceData is InstanceData d) setter.SetStep(d.step);
            return s;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (!(skillSlot.skillInstanceData is InstanceData d)) return;
            d.step++;
            if (d.step >= stepCount) d.step = 0;
            d.stepResetTimer = 0f;
        }

        // Idle (the slot's machine not in this skill's state) past stepGraceDuration restarts the steps.
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData d)) return;
            EntityStateMachine m = skillSlot.stateMachine;
            if (m && m.state != null && m.state.GetType() == activationState.stateType)
            {
                d.stepResetTimer = 0f;
                return;
            }
            d.stepResetTimer += deltaTime;
            if (resetStepsOnIdle && d.stepResetTimer > stepGraceDuration) d.step = 0;
        }
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public partial struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}
