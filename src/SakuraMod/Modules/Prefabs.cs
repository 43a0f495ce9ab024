/*
 * Edits body and model prefabs before the game uses them: it builds hitbox groups from a
 * ChildLocator, replaces entity state machines and clones an AI master. The state machine helpers
 * keep the body's CharacterDeathBehavior in step. ClearEntityStateMachines empties its idle list,
 * AddMainEntityStateMachine makes the new machine the death machine, and AddEntityStateMachine
 * appends to the idle list. A caller therefore clears first and adds afterwards.
 */
using EntityStates;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SakuraMod.Modules
{
    public static class Prefabs
    {
        // A HitBox on each named child of the model's ChildLocator, grouped in a HitBoxGroup on the model.
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            var hitBoxes = new List<HitBox>();
            foreach (string childName in hitboxChildNames)
            {
                // Names with no matching child are skipped silently, as is every name when the
                // model has no ChildLocator. In that worst case the group has zero hitboxes.
                Transform child = childLocator ? childLocator.FindChild(childName) : null;
                if (!child) continue;
                HitBox hitBox = child.GetComponent<HitBox>();
                // An existing HitBox on the child is reused, so two groups that share a child get
                // the same HitBox.
                if (!hitBox) hitBox = child.gameObject.AddComponent<HitBox>();
                hitBoxes.Add(hitBox);
            }
            // A new group component is added on every call, even when a group with the same name
            // already exists.
            HitBoxGroup group = modelPrefab.AddComponent<HitBoxGroup>();
            group.hitBoxes = hitBoxes.ToArray();
            group.groupName = hitBoxGroupName;
        }

        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                Object.DestroyImmediate(machine);
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // The old idle list would point at destroyed machines, so it is reset to empty for
            // AddEntityStateMachine to refill.
            if (deathBehavior) deathBehavior.idleStateMachine = Array.Empty<EntityStateMachine>();
        }

        // The body's main machine: the death state runs on it.
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Only one death machine is kept, so a second call replaces the first.
            if (deathBehavior) deathBehavior.deathStateMachine = machine;
            return machine;
        }

        // A machine idling in EntityStates.Idle, set idle on death.
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.idleStateMachine = Append(deathBehavior.idleStateMachine, machine);
            return machine;
        }

        private static EntityStateMachine NewMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            return machine;
        }

        private static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            // A null idle list is treated as empty. The result is a new array one longer, with the
            // new machine last.
            var list = new List<EntityStateMachine>(machines ?? Array.Empty<EntityStateMachine>()) { machine };
            return list.ToArray();
        }

        // The game's masterToCopy + "MonsterMaster" cloned as masterName, driving bodyPrefab.
        public static GameObject CloneDopplegangerMaster(GameObject bodyPrefab, string masterName, string masterToCopy)
        {
            // The path is built from masterToCopy: "Commando" loads
            // "Prefabs/CharacterMasters/CommandoMonsterMaster". That asset must exist and carry a
            // CharacterMaster.
            GameObject source = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + masterToCopy + "MonsterMaster");
            // Passing true registers the clone as a networked prefab.
            GameObject master = PrefabAPI.InstantiateClone(source, masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            // The clone is registered with Content here, so callers must not add it again.
            Content.AddMasterPrefab(master);
            return master;
        }
    }
}
