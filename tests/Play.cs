/*
 * Loads the plugins once per process. Each Run then clears the shared engine, starts a fresh run
 * at a fixed point and feeds it the given lines. It returns the game, whose output, components and
 * state names the helpers below read.
 */
using System.IO;
using Host;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SakuraMod.Tests
{
    // The plugin starts once, as BepInEx starts it; each test then plays a fresh run through the example host.
    public static class Play
    {
        static bool loaded;

        public static Game Run(params string[] lines)
        {
            if (!loaded) { Game.LoadPlugins(); loaded = true; }
            // Cleared before each run so nothing from an earlier test carries over.
            StandIn.Engine.Clear();
            var game = new Game(new StringWriter());
            game.StartRun(new Vector3(0f, 1f, 0f));
            foreach (var line in lines) game.Run(line);
            return game;
        }

        public static string Output(this Game game) => game.output.ToString();
        public static T Of<T>(this Game game) where T : Component => game.body.GetComponent<T>();
        /// <summary>
        /// Gives the type name of the named machine's current state, using the "Body" machine by
        /// default.
        /// </summary>
        public static string State(this CharacterBody body, string machine = "Body") => EntityStateMachine.FindByCustomName(body.gameObject, machine).state.GetType().Name;
    }
}
