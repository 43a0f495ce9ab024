/*
 * Builds a body's skill setup: GenericSkill components on the prefab, each owning a SkillFamily,
 * plus SkillDefs filled from a SkillDefInfo. The usual order is ClearGenericSkills, then
 * CreateGenericSkillWithSkillFamily for each slot, then CreateSkillDef for each skill. Last come
 * the Add…Skills methods, which put the defs into the slot's family as variants. Families and defs
 * are registered with Content as they are created, so they reach the content pack without further
 * calls.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SakuraMod.Modules
{
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // DestroyImmediate takes effect on the prefab at once. The SkillLocator's slots still
            // point at the destroyed components until the slot overload below assigns new ones.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill);
        }

        // A new skill with its own family, set as the SkillLocator's slot.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot)
        {
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // The slot's enum name becomes the skill and family name. For example,
            // SkillSlot.Primary on a body named "SakuraBody" gives a family named
            // "SakuraBodyPrimaryFamily".
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), false);
            // The body must have a SkillLocator. A slot outside these four cases, such as
            // SkillSlot.None, still gets a skill and a family, but no locator field points at it.
            switch (skillSlot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        // A skill named familyName with its own (empty) family.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, bool hidden)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = bodyPrefab.name + familyName + "Family";
            // The family starts with no variants, so it has no skill to pick until
            // AddSkillsToFamily adds one.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;
            Content.AddSkillFamily(family);
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        /// <summary>
        /// The type parameter lets callers build SkillDef subclasses with the same shared fields.
        /// Both the asset name and skillName come from skillName.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            // Each call registers a separate def in the content pack.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        /// <summary>
        /// Each of these needs the slot already created by CreateGenericSkillWithSkillFamily. If
        /// the slot is unset, reading skillFamily from null throws.
        /// </summary>
        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        // One variant per def, in order; the first variant is the family's default.
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // The array grows by one for each def and the new variant goes last, so existing
                // variants keep their positions. A family with one variant that is given two defs
                // ends with three, and the old default stays at index 0.
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }
    }

    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// The defaults are one charge, with one needed and spent per use, refilled when the skill
        /// is assigned. The skill counts as a combat skill and ends sprinting.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks = false;
        public bool mustKeyPress = false;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting = false;
        public bool cancelSprintingOnActivation = true;

        public SkillDefInfo() { }

        // A primary: no cooldown, no stock needed or spent. Agile: used while sprinting without ending the sprint.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // A zero cooldown, with zero stock required and consumed, lets the skill fire on every
            // press whatever its stock. baseMaxStock keeps its default of 1.
            baseRechargeInterval = 0f;
            requiredStock = 0;
            stockToConsume = 0;
            // agile true gives cancelSprintingOnActivation false. canceledFromSprinting keeps its
            // false default either way.
            cancelSprintingOnActivation = !agile;
        }
    }
}
