using System;
using EntityStates;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The survivor's rules for the shared ninja states (NinjaMain, NinjaSpawnSmoke).
    public class NinjaBody : MonoBehaviour
    {
        public class Settings
        {
            // Tells a primary swing from other skills: a swing does not stop the wall-run.
            public Func<EntityState, bool> isPrimaryAttack;
            // Holds for the Weapon state while the body should move slower.
            public Func<EntityState, bool> primarySlowActive;
            // Holds while the Body or Weapon state plays on the full-body layer, which the poses then leave alone.
            public Func<EntityState, bool> ownsFullBody;
            // When set, replaces the plain air jump.
            public Action<EntityState> airJump;
            public GameObject spawnSmoke;
        }

        public Settings settings = new Settings();
        public Func<int> totalMastery;
        // Set by a state that leaves the body in the air; NinjaMain plays the fall pose and clears it.
        public bool fallPoseRequested;
    }
}
