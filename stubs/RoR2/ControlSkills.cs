// Stand-in for RoR2's skills (not the real game): SkillDef, SteppedSkillDef, SkillFamily, GenericSkill (stock and
// recharge), SkillLocator and SkillSlot.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement, Network }

        private struct Override
        {
            public object source;
            public SkillDef def;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public int stock;
        public float rechargeStopwatch;
        private CharacterBody body;
        private EntityStateMachine machine;
        private List<Override> overrides = new List<Override>();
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
        public float finalRechargeInterval => baseRechargeInterval;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : "";

        private void Awake()
        {
            // Fresh per instance: nothing assigned on a prefab is shared with its copies.
            overrides = new List<Override>();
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

        public void SetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            if (overrides.Exists(o => o.source == source && o.def == def && o.priority == priority)) return;
            overrides.Add(new Override { source = source, def = def, priority = priority });
            Recalculate();
        }

        public void UnsetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.def == def && o.priority == priority);
            Recalculate();
        }

        // The latest override of the highest priority wins; without one the base skill is used.
        private void Recalculate()
        {
            SkillDef want = baseSkill;
            int best = -1;
            foreach (Override o in overrides)
                if ((int)o.priority >= best) { best = (int)o.priority; want = o.def; }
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
            EntityState s = stateMachine ? stateMachine.state : null;
            if (!skillDef.beginSkillCooldownOnSkillEnd || s == null || s.GetType() != skillDef.activationState.stateType) rechargeStopwatch += dt;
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

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);
        public void AddOneStock() => stock = Mathf.Min(maxStock, stock + 1);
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

        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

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

        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill s in allSkills)
                if (s.skillName == skillName) return s;
            return null;
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public partial class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = Array.Empty<string>();
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd;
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
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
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
