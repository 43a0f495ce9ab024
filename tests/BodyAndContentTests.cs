/*
 * Runs scripted play sessions through Play.Run and Game.Run and checks the Sakura body end to end:
 * the spawn and main states and base stats, the thrown body of a killed target, death, skin meshes
 * with the seal, config read at a fresh start, effect scaling and tints, the enemy copy, and the
 * timed skill template. Each test drives one session with text commands, then reads component
 * state, the global EffectManager and EffectCatalog lists, or the printed output. FreshStart loads
 * the host, mod and stub assemblies again in a load context of their own, so their statics start
 * over, and drives them through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Host;
using RoR2;
using SakuraMod.Modules.BaseStates;
using SakuraMod.Survivors.Sakura.Components;
using UnityEngine;
using Xunit;

namespace SakuraMod.Tests
{
    public class BodyAndContentTests
    {
        /// <summary>
        /// Runs each line in order on the same game, so state carries from one command to the next.
        /// </summary>
        static void Do(Game game, params string[] lines) { foreach (var l in lines) game.Run(l); }
        /// <summary>
        /// The tests read others by the order in which the spawn commands ran: index 0 is the first
        /// body spawned.
        /// </summary>
        static float Hp(Game game, int i) => game.others[i].healthComponent.health;
        /// <summary>
        /// Only meshes active in the hierarchy count, so a mesh whose own object or any parent is
        /// switched off drops out.
        /// </summary>
        static string[] Meshes(Game game) => game.body.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>()
            .Where(r => r.gameObject.activeInHierarchy).Select(r => r.name).ToArray();

        [Fact]
        public void SpawnsThroughSmokeIntoNinjaMainWithBodyStats()
        {
            // Effects already in the global list are counted first, so that Skip(fx) checks only
            // the ones this session added.
            int fx = EffectManager.spawnedEffects.Count;
            var game = Play.Run("wait 0.2");
            // At 0.2 s the body is still in the smoke spawn state.
            Assert.Equal("NinjaSpawnSmoke", game.body.State());
            Assert.Contains(EffectManager.spawnedEffects.Skip(fx), e => e.name == "SakuraSmokePuff");
            // The same session continues: a copy is placed 60 up and an enemy 5 along x, then she
            // moves and sprints for 3 s.
            Do(game, "wait 0.4", "spawn copy 0 60 0", "spawn enemy 5 60 0", "move 0 -1", "press sprint", "wait 3");
            var b = game.body;
            Assert.Equal("NinjaMain", b.State());
            // Base stats as one tuple: 150 health, 12 damage, 15 armor, 7 move speed, two jumps,
            // and sprinting still on after the sprint press.
            Assert.Equal((150f, 12f, 15f, 7f, 2, true), (b.healthComponent.fullHealth, b.damage, b.armor, b.moveSpeed, b.maxJumpCount, b.isSprinting));
            Assert.Equal(150f, Hp(game, 0));
            // The enemy must be below 90 health by now, while the copy above still has its full
            // 150.
            Assert.True(Hp(game, 1) < 90f);
        }

        [Fact]
        public void KilledBodyFliesAndHitsEnemiesInItsPathOnceFor4xHerDamage()
        {
            // Two enemies stand on her line of aim, at z 2 and z 10. A third enemy is 3 to the
            // side of the first, and an ally is at z 7 between them. The primary is held for 1 s
            // to kill the first enemy and fling it along +z.
            var game = Play.Run("wait 0.6", "spawn enemy 0 1 2", "spawn enemy 0 1 10", "spawn enemy 3 1 2", "spawn ally 0 1 7",
                "wait 0.5", "aim 0 0 1", "press primary", "wait 1", "release primary", "wait 1.5");
            // The first enemy is dead and has flown past z 20.
            Assert.True(Hp(game, 0) == 0f && game.others[0].transform.position.z > 20f);
            // The enemy at z 10 lost 46 to 48. Four times her 12 damage is 48, so it was struck
            // only once as the body passed through.
            Assert.InRange(100f - Hp(game, 1), 46f, 48f);
            // Neither the enemy off the line nor the ally in the path took any damage.
            Assert.Equal((100f, 100f), (Hp(game, 2), Hp(game, 3)));
        }

        [Fact]
        public void DeathEntersSakuraDeathAndTheBodyStays()
        {
            // A 1000 hit kills her, and 3 s later she is in SakuraDeath with alive false.
            var game = Play.Run("wait 0.6", "hit 1000", "wait 3");
            Assert.Equal(("SakuraDeath", false), (game.body.State(), game.body.healthComponent.alive));
        }

        [Fact]
        public void EachSkinShowsItsOwnMeshesAndTheOpenSealItsByakugou()
        {
            // Skin 1 with F held for 0.3 s, short of the 0.6 s hold that opens the seal, so only
            // its 3_ body and eye meshes show.
            var game = Play.Run("wait 0.6", "skin 1", "key F down", "wait 0.3");
            Assert.All(Meshes(game), m => Assert.Matches("^Sak(Body|Eye)3_", m));
            Do(game, "wait 0.3", "key F up", "wait 0.1");
            // After the full 0.6 s hold, the seal meshes of skin 1 are exactly these two byakugou
            // meshes, in this order.
            Assert.Equal(new[] { "SakSeal3_body_byakugou", "SakSeal3_kao_byakugou" }, Meshes(game).Where(m => m.StartsWith("SakSeal")));
            // A short tap closes the seal. Then skin 2 is chosen and the seal is held open again
            // with that skin.
            Do(game, "key F down", "wait 0.1", "key F up", "wait 0.1", "skin 2", "key F down", "wait 0.6", "key F up");
            Assert.All(Meshes(game), m => Assert.Matches("^Sak(Body|Eye|Seal)6_", m));
            Assert.Contains("SakSeal6_body_byakugou", Meshes(game));
            Do(game, "wait 0.1", "key F down", "wait 0.1", "key F up", "wait 0.1");
            // Another short tap closes the seal, and the byakugou mesh is gone.
            Assert.DoesNotContain("SakSeal6_body_byakugou", Meshes(game));
        }

        [Fact]
        public void ConfigFileIsReadAtTheNextStart()
        {
            // The file sets Move Speed to 30, turns fall damage on with No Fall Damage = false,
            // and moves the seal key to G. F held for 0.6 s should then do nothing, while G opens
            // the seal.
            var output = FreshStart("[Body]\nMove Speed = 30\nNo Fall Damage = false\n[Controls]\nHundred Seal Key = G\n",
                "wait 0.6", "spawn copy 0 60 0", "key F down", "wait 0.6", "key F up", "print", "key G down", "wait 0.6", "wait 3", "print");
            // The listed Move Speed must read 16, so the file's 30 does not appear as written.
            foreach (var o in new[] { "slider [Body] Move Speed = 16 (restart", "checkbox [Body] No Fall Damage = false (restart", "keybind [Controls] Hundred Seal Key = G" })
                Assert.Contains("option " + o, output);
            // Splitting on the print command gives the output before the first print, then the
            // output after each one. prints[1] is the first printout and prints[2] is the second.
            var prints = output.Split("> print");
            Assert.Contains("move 16 ", prints[1]);
            Assert.Contains("form Base", prints[1]);
            Assert.Contains("form Strength of a Hundred", prints[2]);
            // The copy spawned 60 up must no longer read full health after landing, once the file
            // has enabled fall damage.
            Assert.DoesNotContain("health 150/150 state", prints[2].Split('\n').First(l => l.StartsWith("other")));
        }

        [Fact]
        public void EffectsScaleByEffectDataWithPetalsAndARecolouredFistBlast()
        {
            // She aims down and forward and taps secondary, which makes the crater effect checked
            // 1.2 s later.
            var game = Play.Run("wait 0.6", "aim 0 -0.3 1", "press secondary", "wait 0.1", "release secondary", "wait 1.2");
            // Single fails the test unless exactly one SakuraCrater driver exists.
            var crater = StandIn.Engine.FindAll<SakuraFxDriver>().Single(d => d.name == "SakuraCrater");
            var ps = crater.GetComponentsInChildren<ParticleSystem>().ToDictionary(p => p.name, p => p.main.startSizeMultiplier);
            var dust = crater.transform.Find("Ground/Dust").GetComponent<ParticleSystem>();
            // With the effect scaled to 6, the dust radius is 6, its first burst is 73 particles
            // and the light range is 9.
            Assert.Equal((6f, 73f, 9f), (dust.shape.radius, dust.emission.GetBurst(0).count.constant, crater.GetComponent<Light>().range));
            // Each start size scales differently. Dust grows by the square root of 6 (0.8 × 2.449
            // ≈ 1.96), F_Crack grows linearly (2.2 × 6 = 13.2), and D_Flash stays at 3.
            Assert.Equal((0.8f * MathF.Sqrt(6f), 2.2f * 6f, 3f), (ps["Dust"], ps["F_Crack"], ps["D_Flash"]));
            Do(game, "key F down", "wait 0.6", "key F up", "wait 0.1");
            // Opening the seal emits a petal burst of exactly 80 particles.
            Assert.Equal(80, StandIn.Engine.FindAll<ParticleSystem>().Single(p => p.name == "SakuraPetalBurst").particleCount);
            Color Tint(GameObject go) => go.GetComponentInChildren<ParticleSystem>(true).main.startColor.color;
            // The fist blast in the effect catalog is tinted SealPink. The loaded LoaderGroundSlam
            // prefab keeps its own colour, so the tint must not reach that shared resource.
            Assert.Equal(SakuraSeal.SealPink, Tint(EffectCatalog.effectDefs.Single(d => d.prefab.name == "SakuraSealFistBlast").prefab));
            Assert.NotEqual(SakuraSeal.SealPink, Tint(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/LoaderGroundSlam")));
        }

        [Fact]
        public void EnemyCopySpawnsHerBodyOnTheMonsterTeamDeafToHerKeys()
        {
            // The copy spawns 6 ahead of her, and then she holds F for 0.6 s to open her seal.
            var game = Play.Run("wait 0.6", "spawn copy 0 1 6", "wait 1", "key F down", "wait 0.6", "key F up", "wait 0.1");
            var copy = game.others[0];
            // The copy is her body's clone, on the Monster team, at its full 150 health and in
            // NinjaMain.
            Assert.Equal(("SakuraHarunoBody(Clone)", TeamIndex.Monster, 150f, "NinjaMain"),
                (copy.name, copy.teamComponent.teamIndex, copy.healthComponent.health, copy.State()));
            Assert.True(game.Of<SakuraSeal>().Active);
            // The F key opened her seal, but the copy's seal stayed shut.
            Assert.False(copy.GetComponent<SakuraSeal>().Active);
        }

        // The template is reached by no skill or state of hers: only a state that derives from it, as here.
        class TimedProbe : ExampleTimedSkillState
        {
            /// <summary>
            /// fixedAge at the moments the cast begins and ends, as read by the test below.
            /// </summary>
            public float start, end;
            protected override void OnCastEnter() => start = fixedAge;
            protected override void OnCastExit() => end = fixedAge;
        }

        [Fact]
        public void TimedTemplateCastsFrom03To135Of15Seconds()
        {
            var game = Play.Run("wait 0.6");
            // The probe is set by hand as the next state of her Weapon state machine.
            var probe = new TimedProbe();
            EntityStateMachine.FindByCustomName(game.body.gameObject, "Weapon").SetNextState(probe);
            game.Run("wait 1.45");
            // After 1.45 s of a 1.5 s state, the cast ran from 0.3 s to 1.35 s, which is 20% and
            // 90% of its length. Rounding to two places absorbs the fixed step, and the probe is
            // still running.
            Assert.Equal((0.3f, 1.35f, "TimedProbe"), (MathF.Round(probe.start, 2), MathF.Round(probe.end, 2), game.body.State("Weapon")));
            game.Run("wait 0.1");
            // By 1.55 s the probe has ended and Weapon is back to Idle.
            Assert.Equal("Idle", game.body.State("Weapon"));
        }

        // The next start: a fresh load of host, mod and stand-in (their own statics) on a temp config folder.
        static string FreshStart(string cfg, params string[] lines)
        {
            var dir = Path.GetDirectoryName(typeof(Game).Assembly.Location);
            // Each run gets its own temp folder, so the written config meets no other file. The
            // finally block deletes the folder even when a call throws.
            var tmp = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The file is named after SakuraPlugin.MODUID with .cfg, in the folder the fresh
                // stubs are pointed at below.
                File.WriteAllText(Path.Combine(tmp, SakuraPlugin.MODUID + ".cfg"), cfg);
                var context = new FreshContext(dir);
                // These types come from the fresh context, so they differ from the ones this test
                // was compiled against and can be reached only by reflection.
                Type T(string asm, string name) => context.LoadFromAssemblyPath(Path.Combine(dir, asm + ".dll")).GetType(name);
                // This static field is set on the fresh stub assembly before any plugin loads, so
                // the config is read from the temp folder.
                T("Stubs", "StandIn.Engine").GetField("ConfigFolder").SetValue(null, tmp);
                var game = T("Host", "Host.Game");
                var output = new StringWriter();
                object g = null;
                // Call reads g when it is invoked. So g is null for the static LoadPlugins, and it
                // refers to the Game built next for every later call.
                object Call(string m, params object[] a) => game.GetMethod(m).Invoke(g, a);
                Call("LoadPlugins");
                g = Activator.CreateInstance(game, output);
                Call("PrintLoad");
                // StartRun needs the fresh context's own Vector3, built here by reflection as (0,
                // 1, 0). A Vector3 from this test's assembly would not match the parameter type.
                Call("StartRun", Activator.CreateInstance(T("Stubs", "UnityEngine.Vector3"), 0f, 1f, 0f));
                foreach (var line in lines) Call("Run", line);
                return output.ToString();
            }
            finally { Directory.Delete(tmp, true); }
        }

        class FreshContext : AssemblyLoadContext
        {
            readonly string dir;
            /// <summary>
            /// Passing true to the base constructor makes the context collectible.
            /// </summary>
            public FreshContext(string dir) : base(true) { this.dir = dir; }
            /// <summary>
            /// Only the three named assemblies load anew from the test folder. Any other name
            /// returns null and falls back to the default context, so xUnit and the framework stay
            /// shared.
            /// </summary>
            protected override Assembly Load(AssemblyName name) =>
                name.Name is "Stubs" or "SakuraMod" or "Host" ? LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
        }
    }
}
