/*
 * Checks her chakra skills and the seal through scripted sessions: the healing palm, the seal's
 * open, drain, close and lethal-hit refusal, both fist blows, the Katsuyu buff and its riders,
 * charging, and seal mastery. Scripts are ';'-joined command strings, which Go uses to start a
 * session and Do uses to continue it. Pool reads chakra and Reserve reads the seal's reserve.
 * Tough makes targets durable, so damage can be read as health lost.
 */
using System.Linq;
using Host;
using RoR2;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Mastery;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SakuraMod.Tests
{
    public class ChakraAndSealTests
    {
        /// <summary>
        /// Holding F for 0.6 s and letting go opens the seal. A 0.2 s hold instead closes it, as
        /// the seal test below shows.
        /// </summary>
        const string Open = "key F down;wait 0.6;key F up;wait 0.1";

        static Game Go(string script) => Play.Run(script.Split(';'));
        static void Do(Game g, string script) { foreach (var l in script.Split(';')) g.Run(l); }
        /// <summary>
        /// A 0.05 s press, too short to count as a hold.
        /// </summary>
        static string Tap(string key) => $"key {key} down;wait 0.05;key {key} up";
        static ResourcePool Pool(Game g) => g.Of<ResourcePool>();
        static string W2(Game g) => g.body.State("Weapon2");
        static float Reserve(Game g) => g.Of<SakuraSeal>().reserve;
        static float Hp(CharacterBody b) => b.healthComponent.health;
        static float Lost(CharacterBody b) => b.healthComponent.fullHealth - Hp(b);
        static BuffDef K => SakuraKatsuyu.buff;
        /// <summary>
        /// Counts only KatsuyuSlug objects at the root of the scene. A slug parented under another
        /// object is not counted.
        /// </summary>
        static int Slugs() => Object.FindObjectsOfType<GameObject>().Count(o => o.name.StartsWith("KatsuyuSlug") && !o.transform.parent);

        /// <summary>
        /// Raises max health to 100000, recalculates so that fullHealth follows, then fills health.
        /// A blow then never kills, and Lost gives the damage exactly.
        /// </summary>
        static CharacterBody Tough(CharacterBody b) { b.baseMaxHealth = 1e5f; b.RecalculateStats(); b.healthComponent.health = 1e5f; return b; }

        [Fact]
        public void PalmTapHealsAndCleansesWithin15m()
        {
            // One ally is 3 m away, inside the 15 m reach, and one is 30 m away, outside it.
            var g = Go("spawn ally 3 1 0;spawn ally 30 1 0;wait 1");
            var (near, far) = (g.others[0], g.others[1]);
            var poison = ScriptableObject.CreateInstance<BuffDef>();
            poison.isDebuff = true;
            near.AddBuff(poison);
            // All three bodies start at 50 health, so each gain can be read off directly.
            foreach (var b in new[] { near, far, g.body }) b.healthComponent.health = 50f;
            Do(g, "press special;wait 0.1;release special;wait 0.1");
            // The near ally gains about 15 and she gains about 22.5. The far ally gains no more
            // than regen, and the poison debuff is removed.
            Assert.InRange(Hp(near) - 50f, 15f, 15.5f);
            Assert.InRange(Hp(g.body) - 50f, 22.5f, 23f);
            Assert.InRange(Hp(far), 50f, 50.5f);
            Assert.False(near.HasBuff(poison));
            // Chakra ends near 75 after the tap.
            Assert.InRange(Pool(g).current, 75f, 76f);
        }

        [Fact]
        public void PalmHoldHealsAndBlocksAttacks()
        {
            var g = Go("spawn enemy 0 1 4;wait 1;press special;wait 0.5");
            // Holding special for 0.5 s turns the press into the channel state in Weapon2.
            Assert.Equal("SakuraPalmChannel", W2(g));
            g.body.healthComponent.health = 50f;
            float chakra = Pool(g).current;
            // Attacks pressed during the channel must not start, so Weapon stays Idle.
            Do(g, "press primary;press secondary;wait 1");
            Assert.Equal("Idle", g.body.State("Weapon"));
            Assert.InRange(Hp(g.body) - 50f, 10f, 11f); // 6% + regen
            Assert.InRange(chakra - Pool(g).current, 6.9f, 7.1f); // 12/s - 5/s
            Do(g, "release special;wait 0.1");
            Assert.Equal("Idle", W2(g));
        }

        [Fact]
        public void PalmEndsAt10sOrEmptyAndNeeds10Chakra()
        {
            var g = Go("wait 1;press special;wait 0.5");
            // At the net drain of about 7 per second, 3 chakra lasts under half a second, so the
            // channel has ended by 0.6 s.
            Pool(g).current = 3f;
            Do(g, "wait 0.6");
            Assert.Equal("Idle", W2(g));
            Do(g, "release special;wait 4.5");
            // 5 chakra is under the 10 needed to start, so the press leaves Weapon2 Idle.
            Pool(g).current = 5f;
            Do(g, "press special;wait 0.1");
            Assert.Equal("Idle", W2(g));
            Pool(g).current = 100f;
            // With full chakra the channel runs until its 10 s cap. It is still running at 10.1 s
            // and Idle by 10.4 s.
            Do(g, "release special;wait 0.1;press special;wait 10.1");
            Assert.Equal("SakuraPalmChannel", W2(g));
            Do(g, "wait 0.3");
            Assert.Equal("Idle", W2(g));
        }

        [Fact]
        public void SealHoldOpensWithStatsDrainsTapCloses()
        {
            var g = Go("wait 1;" + Open);
            var b = g.body;
            Assert.Equal("SakuraSealRelease", b.State());
            // Each stat is rounded to hundredths. Against her base of 12 damage and 7 move speed,
            // 15.6 and 7.7 are 1.3 and 1.1 times.
            Assert.Equal(new[] { 15.6f, 35f, 7.7f, 1.1f, 7.5f }, new[] { b.damage, b.armor, b.moveSpeed, b.attackSpeed, b.regen }.Select(v => Mathf.Round(v * 100f) / 100f));
            float r = Reserve(g);
            Do(g, "wait 1");
            // The reserve drains about 3 per second while the seal is open.
            Assert.InRange(r - Reserve(g), 2.9f, 3.1f);
            // A 0.2 s press closes the seal, and damage returns to its base of 12.
            Do(g, "key F down;wait 0.2;key F up;wait 0.1");
            Assert.Equal(12f, b.damage);
        }

        [Fact]
        public void LethalHitRefusedOnceAndOpenNeeds20()
        {
            var g = Go("wait 1;" + Open + ";wait 1");
            float r = Reserve(g);
            Do(g, "hit 1000");
            // The first lethal hit is refused and leaves exactly 1 health.
            Assert.Equal(1f, Hp(g.body));
            Do(g, "wait 2.9;hit 1000");
            // A second 1000 hit, 2.9 s later, also leaves her alive.
            Assert.True(g.body.healthComponent.alive);
            Assert.InRange(r - Reserve(g), 48f, 50f); // 40 + drain
            Do(g, "key F down;wait 0.2;key F up");
            // Sounds played so far are counted, so that only those from the failed open are
            // searched.
            int sounds = Util.playedSounds.Count;
            Do(g, Open); // closes; short
            Assert.False(g.Of<SakuraSeal>().Active);
            Assert.Contains(Util.playedSounds.Skip(sounds), x => x.StartsWith("Play_UI_insufficient_funds"));
            Do(g, "wait 0.2;" + Open + ";wait 0.1;hit 1000"); // refusal spent
            Assert.False(g.body.healthComponent.alive);
        }

        [Fact]
        public void ChakraFist20Chakra800PercentIn6mOwnCooldown()
        {
            // One enemy is 5 m straight ahead, and the other is 9 m to its side, beyond the 6 m
            // reach.
            var g = Go("spawn enemy 0 1 5;spawn enemy 9 1 5;aim 0 0 1;wait 1");
            var (hit, wide) = (Tough(g.others[0]), Tough(g.others[1]));
            Do(g, Tap("V") + ";wait 0.05");
            Assert.Equal("SakuraSealFist", g.body.State());
            // Near 80 chakra after the first tap, so about 20 was spent.
            Assert.InRange(Pool(g).current, 80f, 81f);
            Do(g, "wait 1.2;" + Tap("V"));
            Assert.Equal("NinjaMain", g.body.State());
            // The target lost about 96, eight times her 12 damage. The enemy 9 m away lost
            // nothing.
            Assert.InRange(Lost(hit), 95f, 96.5f);
            Assert.Equal(0f, Lost(wide));
            Do(g, "wait 5");
            Pool(g).current = 15f;
            // 15 chakra is under the 20 the fist needs, so the tap leaves her in NinjaMain.
            Do(g, Tap("V"));
            Assert.Equal("NinjaMain", g.body.State());
        }

        [Fact]
        public void SealFist40Chakra1600PercentPlusMasteryIn18mHeals()
        {
            var g = Go("spawn enemy 0 1 5;spawn enemy 14 1 5;spawn ally 3 1 0;aim 0 0 1;wait 1;" + Open + ";wait 0.7");
            // Mastery index 1 is set to level 6 here. The 1.5 factor in the blow below depends on
            // this unlock.
            g.Of<MasteryTracker>().Unlock(1, 6);
            var (hit, wide, ally) = (Tough(g.others[0]), Tough(g.others[1]), g.others[2]);
            ally.healthComponent.health = 50f;
            Do(g, Tap("V") + ";wait 0.05");
            Assert.InRange(Pool(g).current, 60f, 61f);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("SakuraPetalTrail"));
            Do(g, "wait 1.2");
            // Sealed damage × 16 (1600%) × 1.5 gives 15.6 × 16 × 1.5 = 374.4. The enemy ahead and
            // the one 14 m aside, inside 18 m, each lose up to that much.
            float blow = 15.6f * 16f * 1.5f;
            Assert.InRange(Lost(hit), blow - 2f, blow);
            Assert.InRange(Lost(wide), blow - 2f, blow);
            // The ally 3 m away heals 12 to 14.
            Assert.InRange(Hp(ally) - 50f, 12f, 14f);
            Assert.InRange(g.Of<SakuraSealTechnique>().Skill.cooldownRemaining, 8.6f, 8.8f); // 10 s
        }

        [Fact]
        public void KatsuyuBuffsAlliesIn40mFor8sWithRiders()
        {
            // One ally is at 35 m, inside the 40 m reach, and the other is at 45 m, outside it.
            var g = Go("spawn ally 35 1 0;spawn ally 45 1 0;wait 1;" + Tap("X") + ";wait 0.1");
            var (near, far) = (g.others[0], g.others[1]);
            // About 30 chakra was spent on the cast.
            Assert.InRange(Pool(g).current, 70f, 71f);
            Do(g, "wait 2.3");
            Assert.Equal(3, Slugs()); // big one, 2 flyers
            Do(g, "wait 0.5");
            Assert.True(near.HasBuff(K) && g.body.HasBuff(K) && !far.HasBuff(K));
            Assert.Equal(6f, g.body.regen, 0.01f); // 1.5 and 3% of 150
            Do(g, "wait 2.5;hit 50");
            Assert.Equal(2, Slugs()); // a rider each
            // A 50 hit is taken as 40 while the buff is on.
            Assert.Contains("hit taken: 40", g.Output());
            Do(g, Tap("X") + ";wait 5.1"); // on cooldown
            Assert.True(near.HasBuff(K));
            Do(g, "wait 0.4");
            // The buff has now run out, about 8 s after it was applied.
            Assert.False(near.HasBuff(K));
            // 13 to 14 s of cooldown remain at this point.
            Assert.InRange(g.Of<SakuraKatsuyu>().Skill.cooldownRemaining, 13f, 14f);
        }

        [Fact]
        public void SealedKatsuyuTwoStacksLongerByMasteryNeeds30()
        {
            var g = Go("wait 1;" + Open);
            // 25 chakra is below the 30 the sealed cast needs, so Weapon2 stays Idle.
            Pool(g).current = 25f;
            Do(g, Tap("X") + ";wait 0.05");
            Assert.Equal("Idle", W2(g));
            Pool(g).current = 100f;
            g.Of<MasteryTracker>().Unlock(0, 5); // total 6: +3 s
            Do(g, Tap("X") + ";wait 2.9");
            // Cast while sealed, the buff lands as two stacks.
            Assert.Equal(2, g.body.GetBuffCount(K));
            Do(g, "wait 14.8");
            Assert.True(g.body.HasBuff(K));
            Do(g, "wait 0.4");
            Assert.False(g.body.HasBuff(K));
        }

        [Fact]
        public void ChargeFillsChakraAndSealWithAuraWhenIdle()
        {
            var g = Go("wait 1");
            // A half pool leaves room, so the fill rate can be measured.
            Pool(g).current = 50f;
            Do(g, "key C down;wait 1");
            Assert.True(g.Of<NinjaChakra>().isCharging && g.Of<NinjaChakraAura>().shown);
            // One second of charging adds about 30 chakra.
            Assert.InRange(Pool(g).current, 79.5f, 80.5f);
            // With the pool full, charging feeds the seal reserve instead, at about 12 per second.
            Pool(g).current = 100f;
            float r = Reserve(g);
            Do(g, "wait 1");
            Assert.InRange(Reserve(g) - r, 11.9f, 12.1f);
            // Attacking stops the charge and hides the aura.
            Do(g, "press primary;wait 0.2");
            Assert.False(g.Of<NinjaChakra>().isCharging || g.Of<NinjaChakraAura>().shown);
        }

        [Fact]
        public void SealMasteryGrowsByUseAndCutsDrain()
        {
            // 4.5 s of charging and then opening the seal raises mastery index 1 to level 1.
            var g = Go("wait 1;key C down;wait 4.5;key C up;" + Open);
            var m = g.Of<MasteryTracker>();
            Assert.Equal(1, m.GetLevel(1));
            Do(g, "wait 20");
            // 20 s with the seal open raises it to level 2.
            Assert.Equal(2, m.GetLevel(1));
            float r = Reserve(g);
            Do(g, "wait 1");
            // Drain is now 2.87 to 2.89 per second, below the 2.9 to 3.1 seen without mastery.
            Assert.InRange(r - Reserve(g), 2.87f, 2.89f);
        }
    }
}
