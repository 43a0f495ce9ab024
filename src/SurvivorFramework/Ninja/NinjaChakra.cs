using System;
using RoR2;
using SurvivorFramework.Animation;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // Hold the charge key to charge chakra: only while no skill runs (Weapon and Weapon2 idle,
    // Body in its main state). The charge pose plays on chargeLayer meanwhile.
    public class NinjaChakra : MonoBehaviour
    {
        public static float chargeRate = 25f;    //per second, on top of the pool's regen

        public Func<bool> chargeKeyHeld;
        public string chargeLayer;
        // The key the HUD names in its hint.
        public Func<KeyCode> hintKey;
        public MasteryTracker mastery;
        public bool isCharging { get; private set; }

        private CharacterBody body;
        private ResourcePool pool;
        private EntityStateMachine bodyMachine, weapon, weapon2;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            pool = GetComponent<ResourcePool>();
            mastery = GetComponent<MasteryTracker>();
        }

        private void Start()
        {
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            weapon2 = EntityStateMachine.FindByCustomName(gameObject, "Weapon2");
        }

        // A missing machine counts as idle.
        private static bool Idle(EntityStateMachine m) => !m || m.IsInMainState();

        private void FixedUpdate()
        {
            // The key is the local player's, so only a player body with authority charges.
            bool charge = body && body.hasEffectiveAuthority && body.isPlayerControlled &&
                chargeKeyHeld != null && chargeKeyHeld() &&
                (!body.healthComponent || body.healthComponent.alive) &&
                bodyMachine && bodyMachine.IsInMainState() && Idle(weapon) && Idle(weapon2);
            if (charge && pool) pool.pendingRateThisTick += chargeRate;
            if (charge == isCharging) return;
            isCharging = charge;
            if (!string.IsNullOrEmpty(chargeLayer))
                NinjaPoses.Play(NinjaPoses.Of(gameObject), chargeLayer, charge ? NinjaPoses.ChakraCharge : NinjaPoses.Empty, 0.15f);
        }
    }
}
