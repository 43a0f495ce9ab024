using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SakuraMod.Survivors.Sakura.SkillStates;
using SurvivorFramework.Resources;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    /// <summary>
    /// The technique skill (V): Chakra Fist, or Hundred Seal Fist while the seal is open. Both start
    /// SakuraSealFist on the Body machine and share one slot that shows the fist of the current form.
    /// </summary>
    public class SakuraSealTechnique : MonoBehaviour
    {
        public static float cost = 20f;
        public static float sealedCost = 40f;
        public static float cooldownTime = 10f;
        public static float baseCooldown = 6f;
        public const string SkillName = "SealTechnique";

        public static SkillDef Def, BaseDef;

        CharacterBody body;
        ResourcePool chakra;
        SakuraSeal seal;
        EntityStateMachine bodyMachine;
        GenericSkill skill;
        float cooldown;

        public GenericSkill Skill => skill;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            chakra = GetComponent<ResourcePool>();
            seal = GetComponent<SakuraSeal>();
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            skill = GetComponents<GenericSkill>().FirstOrDefault(g => g.skillName == SkillName);
        }

        /// <summary>
        /// V is read as the seal reads its key: only while this body is the local user's, the UI has no focus and the game is not paused.
        /// </summary>
        bool KeyDown() => seal && seal.UiFree() && Input.GetKeyDown(SakuraConfig.TechniqueKey.Value.MainKey);

        void Update()
        {
            // Input and cooldown run only on the player body with authority. The cooldown lives in
            // this component, not in the skill.
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;

            bool sealed_ = seal && seal.Active;
            float full = sealed_ ? cooldownTime : baseCooldown;
            float dt = Time.deltaTime;
            cooldown = Mathf.Max(0, cooldown - dt);
            if (skill)
            {
                // the slot shows the fist of the current form
                var def = sealed_ ? Def : BaseDef;
                if (def && skill.skillDef != def) skill.SetBaseSkill(def);
                bool ready = cooldown <= 0f;
                skill.stock = ready ? 1 : 0;
                // The shown fist's cooldown less the stopwatch is the time left. With 4 s left of 6,
                // the stopwatch reads 2; with 8 s left of the sealed fist once the seal closes, -2.
                skill.rechargeStopwatch = ready ? 0f : full - cooldown;
            }

            // The cast needs the key, an empty cooldown and a Body machine that accepts a
            // Skill-priority interrupt.
            if (!KeyDown() || cooldown > 0f || !bodyMachine || !bodyMachine.CanInterruptState(InterruptPriority.Skill)) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            // Without a ResourcePool the fist costs nothing.
            float price = sealed_ ? sealedCost : cost;
            if (chakra && !chakra.CanAfford(price)) { Util.PlaySound("Play_UI_insufficient_funds", gameObject); return; }
            if (chakra) chakra.TrySpend(price);

            bodyMachine.SetInterruptState(new SakuraSealFist { sealed_ = sealed_ }, InterruptPriority.Skill);
            // The cooldown starts at the cast: 10 s sealed, 6 s in base form.
            cooldown = full;
        }
    }
}
