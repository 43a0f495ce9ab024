/*
 * Plays Sakura's moves in scripted games and measures health drops, positions, states and chakra.
 * Hits turns health samples into per-blow damage, Damage checks one blow against the armor
 * formula, and Swing reads the combo index of the running Weapon state. Peak measures jump height
 * for a given hold time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using RoR2;
using SakuraMod.Modules.BaseStates;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace SakuraMod.Tests
{
    public class MoveAndFightTests
    {
        // The health each hit takes from the target, sampled every tick for the given seconds.
        static List<float> Hits(Game game, CharacterBody target, float seconds)
        {
            // Samples run at about 60 per second, and only drops over 1 count, so small regen
            // changes are ignored. Two blows inside one tick would merge into one entry.
            var drops = new List<float>();
            float last = target.healthComponent.health;
            for (float t = 0f; t < seconds; t += 1f / 60f)
            {
                game.Run("wait 0.0167");
                float now = target.healthComponent.health;
                if (last - now > 1f) drops.Add(last - now);
                last = now;
            }
            return drops;
        }

        // Armor 15 on the copy: 100/115 of each blow lands.
        static void Damage(float coef, float drop) => Assert.InRange(drop, 12f * coef * 100f / 115f - 0.5f, 12f * coef * 100f / 115f + 0.5f);

        /// <summary>
        /// The cast throws if the Weapon machine is not running a melee attack at that moment.
        /// </summary>
        static int Swing(Game game) => ((BaseMeleeAttack)EntityStateMachine.FindByCustomName(game.body.gameObject, "Weapon").state).swingIndex;

        [Fact]
        public void ShannaroLungesAndSwings340_340_670()
        {
            // The copy stands 6 ahead on z. Ending past z 4 shows the lunge carried the body
            // toward it.
            var game = Play.Run("wait 1", "spawn copy 0 1 6", "aim 0 0 1", "press primary");
            var drops = Hits(game, game.others[0], 1.8f);
            Assert.Equal(3, drops.Count);
            // With base damage 12 and a coefficient of 3.4, the raw blow is 40.8. After armor it
            // is 40.8 × 100/115 ≈ 35.48, checked to within ±0.5.
            Damage(3.4f, drops[0]); Damage(3.4f, drops[1]); Damage(6.7f, drops[2]);
            Assert.True(game.body.transform.position.z > 4f);
        }

        [Fact]
        public void AirShannaroSwingsTwiceThenDivesAndStuns()
        {
            var game = Play.Run("wait 1", "spawn copy 0 1 3", "aim 0 0 1", "press jump", "wait 0.15", "release jump", "wait 0.2", "press primary");
            var drops = Hits(game, game.others[0], 0.8f);
            // After two air swings (0.8 s) the Weapon machine is already in the dive. The further
            // 0.2 s collects the dive's hit.
            Assert.Equal("SakuraAirDive", game.body.State("Weapon"));
            drops.AddRange(Hits(game, game.others[0], 0.2f));
            Assert.Equal(3, drops.Count);
            Damage(3.4f, drops[0]); Damage(3.4f, drops[1]); Damage(6.7f, drops[2]);
            Assert.True(game.others[0].stunTimer > 0f);
        }

        [Fact]
        public void ShannaroChainHoldsThroughTheGraceAndRestartsAfter()
        {
            var game = Play.Run("wait 1", "press primary", "wait 0.1", "release primary", "wait 1", "press primary", "wait 0.1");
            // The second press comes 1 s after the first, still inside the grace window, so the
            // chain continues at index 1.
            Assert.Equal(1, Swing(game));
            game.Run("release primary"); game.Run("wait 2"); game.Run("press primary"); game.Run("wait 0.1");
            Assert.Equal("SakuraCombo", game.body.State("Weapon"));
            // After 2 s the chain has lapsed, so the combo restarts at swing 0.
            Assert.Equal(0, Swing(game));
        }

        [Fact]
        public void SprintingShannaroTurnsIntoTheDashAttack()
        {
            var game = Play.Run("wait 1", "move 0 1", "press sprint", "wait 0.3", "press primary", "wait 0.1");
            Assert.Equal("SakuraDashAttack", game.body.State("Weapon"));
            game.Run("release primary"); game.Run("release sprint"); game.Run("move 0 0"); game.Run("wait 0.5"); game.Run("press primary"); game.Run("wait 0.1");
            // With sprint released and movement stopped, primary falls back to the normal combo.
            Assert.Equal(0, Swing(game));
        }

        [Fact]
        public void CherryBlossomTapLeaps600AndChargedLeaps1200()
        {
            var game = Play.Run("wait 1", "spawn copy 0 1 14", "aim 0 0 1", "press secondary", "wait 0.1", "release secondary");
            var drops = Hits(game, game.others[0], 1f);
            // A tap deals exactly one blow with coefficient 6.
            Damage(6f, drops.Single());
            game.Run("print");
            Assert.Contains("SakuraCrater x6", game.Output());
            game = Play.Run("wait 1", "spawn copy 8 1 36", "aim 0 0 1", "press secondary", "wait 1.5");
            // Holding for 1.5 s drains chakra into the 80–95 range and adds the fist glow.
            Assert.InRange(game.Of<ResourcePool>().current, 80f, 95f);
            Assert.NotNull(game.body.GetComponentInChildren<SakuraFistGlow>());
            game.Run("wait 1.8"); game.Run("release secondary");
            drops = Hits(game, game.others[0], 1.5f);
            // The full hold, 3.3 s in all, deals a single blow with coefficient 12.
            Damage(12f, drops.Single());
            game.Run("print");
            Assert.Contains("SakuraCrater x18", game.Output());
        }

        [Fact]
        public void CherryBlossomChargeLaunchesEarlyWhenChakraRunsDry()
        {
            var game = Play.Run("wait 1", "press secondary", "wait 0.3");
            // Chakra is forced near zero mid-charge. Within 0.3 s the body state has moved on to
            // the leap without the key being released.
            game.Of<ResourcePool>().current = 1f;
            game.Run("wait 0.3");
            Assert.Equal("SakuraHeavenlyFoot", game.body.State());
        }

        [Fact]
        public void NinjaDashFlipsInvulnerableForTwentyChakraOncePerJump()
        {
            var game = Play.Run("wait 1", "aim 0 0 1", "move 1 0", "press utility", "wait 0.1", "release utility", "hit 50");
            // A 50 hit during the dash is rejected, and the dash cost 20 chakra.
            Assert.Contains("hit rejected", game.Output());
            Assert.InRange(game.Of<ResourcePool>().current, 80f, 81f);
            game.Run("move 0 0"); game.Run("wait 1"); game.Run("press utility"); game.Run("wait 0.3");
            // With no movement input, the dash goes backward along z.
            Assert.True(game.body.transform.position.z < -4f);

            game = Play.Run("wait 1", "press jump", "wait 0.05", "release jump", "wait 0.2", "press utility", "wait 0.5", "release utility", "wait 0.1", "press utility", "wait 0.1");
            // A second utility press in the same jump is refused, so the body stays in NinjaMain.
            Assert.Equal("NinjaMain", game.body.State());
            game = Play.Run("wait 1");
            // 15 is below the 20 cost, so the dash does not start.
            game.Of<ResourcePool>().current = 15f;
            game.Run("press utility"); game.Run("wait 0.1");
            Assert.Equal("NinjaMain", game.body.State());
        }

        [Fact]
        public void WallRunsUpDashesAlongAndGlowsFeet()
        {
            var game = Play.Run("wait 1", "aim 0 0 1", "wall 2.5 10 0 1 20 40", "move 1 0", "wait 0.7");
            // Moving sideways into the wall for 0.7 s climbs it above y 3 and lights the foot
            // glow.
            Assert.True(game.body.transform.position.y > 3f);
            Assert.True(game.Of<SurvivorFramework.Ninja.NinjaWallFeetGlow>().lit);
            game.Run("move 0 1"); game.Run("press utility"); game.Run("wait 0.4");
            // Dashing forward while on the wall moves along it and keeps the height.
            Assert.True(game.body.transform.position.z > 9f && game.body.transform.position.y > 3f);
        }

        static float Peak(Game game, float hold)
        {
            game.Run("press jump"); game.Run("wait " + hold.ToString(CultureInfo.InvariantCulture)); game.Run("release jump");
            float peak = 0f;
            // The 50 samples of 0.05 s cover 2.5 s, which is enough for the rise and fall.
            for (int i = 0; i < 50; i++) { game.Run("wait 0.05"); peak = Mathf.Max(peak, game.body.transform.position.y); }
            return peak;
        }

        [Fact]
        public void ChargeJumpRisesHigherAndDoubleJumpOnce()
        {
            var game = Play.Run("wait 1");
            float plain = Peak(game, 0.05f);
            game.Run("wait 2");
            // The 2 s wait lets the body land before the second jump. A 1 s hold must reach more
            // than 2.5 times the plain peak.
            Assert.True(Peak(game, 1f) > 2.5f * plain);
            game = Play.Run("wait 1", "press jump", "wait 0.05", "release jump", "wait 0.3");
            float first = game.body.transform.position.y;
            game.Run("press jump"); game.Run("wait 0.05"); game.Run("release jump"); game.Run("wait 0.3");
            Assert.True(game.body.transform.position.y > first + 2f);
            // The second jump in the air raises the body more than 2 further and counts as jump 2.
            Assert.Equal(2, game.body.characterMotor.jumpCount);
        }

        [Fact]
        public void SubstitutionNegatesTheNextHitAndStartsItsCooldownThen()
        {
            var game = Play.Run("wait 1", "spawn enemy 0 1 30", "loadout utility 1", "press utility", "wait 0.1", "release utility", "wait 2");
            var utility = game.body.skillLocator.utility;
            // The cooldown still reads 5 after 2 s, so it does not tick while the substitution
            // waits for a hit.
            Assert.Equal(5f, utility.cooldownRemaining);
            game.Run("hit 40");
            Assert.Contains("hit rejected", game.Output());
            // The negated hit moves the body 7.9–18.1 from the origin and leaves the log behind
            // near the start point.
            Assert.InRange(game.body.transform.position.magnitude, 7.9f, 18.1f);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("SubLog") && t.position.magnitude < 1.5f);
            Assert.True(game.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            game.Run("wait 0.6"); game.Run("hit 40");
            // The next hit lands in full after armor: 150 − 40 × 100/115 ≈ 115.2.
            Assert.Equal(150f - 40f * 100f / 115f, game.body.healthComponent.health, 0);
            // The cooldown started at the negated hit, about 0.6 s earlier, so it reads about 4.4.
            Assert.InRange(utility.cooldownRemaining, 4.3f, 4.5f);
        }

        [Fact]
        public void SealFistDashLeansTheModel()
        {
            var game = Play.Run("wait 1", "spawn enemy 0 1 12", "aim 0 0 1", "key V down", "wait 0.1", "key V up");
            var tilt = game.Of<SakuraTilt>();
            var model = game.body.modelLocator.modelTransform;
            float most = 0f;
            for (int i = 0; i < 12; i++)
            {
                game.Run("wait 0.05");
                // Every 0.05 s for 0.6 s, the model's tilt from world up must match tilt.lean
                // within 1 degree.
                Assert.Equal(tilt.lean, Vector3.Angle(model.up, Vector3.up), 1);
                most = Mathf.Max(most, tilt.lean);
            }
            Assert.True(most > 20f);
            game.Run("wait 1");
            // One second after the dash, the lean has returned to exactly zero.
            Assert.Equal(0f, tilt.lean);
        }
    }
}
