/*
 * xUnit tests that start a scripted game with Play.Run, feed it more command strings through
 * game.Run, and read component state back through game.Of<T>(). They check three shared rules:
 * effect lookup falls back through candidate paths and warns on a miss, the air dash is given back
 * on landing, and the technique slot swaps its skill while the seal is open. Each test starts its
 * own game, so no state carries over between tests.
 */
using System;
using System.IO;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Effects;
using SurvivorFramework.Resources;
using Xunit;

namespace SakuraMod.Tests
{
    public class FrameworkRuleTests
    {
        [Fact]
        public void VanillaFindTakesTheFirstPathThatLoadsAndWarnsWithTheLabelOnAMiss()
        {
            Play.Run();
            // Find returns the first path that loads. The missing path is skipped and the parent
            // slam path is never reached, so the result is HealingNovaEffect.
            var found = VanillaEffects.Find("probe", "Prefabs/Effects/Missing", "Prefabs/Effects/HealingNovaEffect", "Prefabs/Effects/ImpactEffects/ParentSlamEffect");
            Assert.Equal("HealingNovaEffect", found.name);
            var log = new StringWriter();
            var error = Console.Error;
            // The miss warning is written to standard error, so it is captured in a StringWriter.
            // The finally block restores the writer even if the assert fails, so later tests are
            // not left redirected.
            Console.SetError(log);
            try { Assert.Null(VanillaEffects.Find("Missing probe", "Prefabs/Effects/Missing")); }
            finally { Console.SetError(error); }
            Assert.Contains("Missing probe", log.ToString());
        }

        [Fact]
        public void AirDashIsGivenBackOnLanding()
        {
            var game = Play.Run("wait 1", "press jump", "wait 0.05", "release jump", "wait 0.2", "press utility", "wait 0.1", "release utility", "wait 2");
            var pool = game.Of<ResourcePool>();
            Assert.True(game.body.characterMotor.isGrounded);
            // The first dash ended with a landing during the 2 s wait. Resetting the pool to 100
            // means only the second dash's cost is measured.
            pool.current = 100f;
            game.Run("press jump"); game.Run("wait 0.05"); game.Run("release jump"); game.Run("wait 0.2");
            game.Run("press utility"); game.Run("wait 0.1"); game.Run("release utility");
            // A second air dash is allowed and costs 20 again, from 100 to about 80 with up to 1
            // of regen. That only works if landing gave the dash back.
            Assert.InRange(pool.current, 80f, 81f);
        }

        [Fact]
        public void TechniqueSlotShowsTheSealFistOnlyWhileTheSealIsOpen()
        {
            var game = Play.Run("wait 1");
            var slot = game.Of<SakuraSealTechnique>().Skill;
            Assert.Equal("SakuraChakraFist", slot.skillDef.skillName);
            // Holding F for 0.6 s opens the seal, and the same slot then holds the seal fist.
            game.Run("key F down"); game.Run("wait 0.6"); game.Run("key F up"); game.Run("wait 0.1");
            Assert.Equal("SakuraSealFist", slot.skillDef.skillName);
            game.Run("wait 1"); game.Run("key V down"); game.Run("wait 0.1"); game.Run("key V up");
            // After V is used, another F tap closes the seal and the slot goes back to the base
            // fist.
            game.Run("key F down"); game.Run("wait 0.1"); game.Run("key F up"); game.Run("wait 0.1");
            Assert.Equal("SakuraChakraFist", slot.skillDef.skillName);
            // the slot counts down the sealed fist's 10 s, not the base fist's 6 s
            Assert.InRange(slot.cooldownRemaining, 9.5f, 10f);
        }
    }
}
