// Example host: plays the host's part only. It does what BepInEx and the game do (create the plugin, load the
// content, start a run with the player as Sakura and a HUD), then reads commands from standard input (or a
// session file given as the first argument) and drives the stand-in engine. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using SakuraMod.Modules.BaseStates;
using SakuraMod.Survivors.Sakura.Components;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using SurvivorFramework.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Holds one run: the player's master, controller and HUD, every body made by Spawn, and the
    /// writer that all reports go to.
    /// </summary>
    public class Game
    {
        public CharacterMaster master;
        public PlayerCharacterMasterController player;
        public HUD hud;
        /// <summary>
        /// Looked up from master on every use, so it follows whatever body the master currently
        /// has. It is usable only after StartRun sets master.
        /// </summary>
        public CharacterBody body => master.GetBody();
        /// <summary>
        /// Bodies in spawn order. Entries can become destroyed objects, which is why Print and
        /// "hit" filter them with Unity's bool check.
        /// </summary>
        public readonly List<CharacterBody> others = new List<CharacterBody>();
        public readonly TextWriter output;
        /// <summary>
        /// Positions in the shared lists EffectManager.spawnedEffects and Util.playedSounds up to
        /// which Print has already reported.
        /// </summary>
        int effectsShown, soundsShown;

        public Game(TextWriter output)
        {
            this.output = output;
            // print shows only what this game spawned and played
            effectsShown = EffectManager.spawnedEffects.Count;
            soundsShown = Util.playedSounds.Count;
        }

        // BepInEx's part: every plugin class of the mod's assembly is made on a manager object.
        public static void LoadPlugins()
        {
            var manager = new GameObject("BepInEx_Manager");
            // Only concrete BaseUnityPlugin types with a BepInPlugin attribute declared on the
            // type itself are created. This happens before LoadContent, so whatever the plugins
            // set up is in place when content loads.
            foreach (var t in typeof(SakuraMod.SakuraPlugin).Assembly.GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttributes(typeof(BepInPlugin), false).Length > 0)
                    manager.AddComponent(t);
            // The game's part: content packs, then onLoad.
            RoR2.ContentManagement.ContentManager.LoadContent();
        }

        // A run: the player's master spawns Sakura, and a HUD follows her.
        public void StartRun(Vector3 at)
        {
            // The master gets its team and body prefab, is registered as the first local user, and
            // only then spawns the body. The HUD comes last because it needs the spawned body's
            // object.
            var go = new GameObject("PlayerMaster");
            master = go.AddComponent<CharacterMaster>();
            player = go.AddComponent<PlayerCharacterMasterController>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = BodyCatalog.FindBodyPrefab("SakuraHarunoBody");
            LocalUserManager.SetFirstLocalUser(new LocalUser { cachedMaster = master });
            master.SpawnBody(at, Quaternion.identity);
            hud = new GameObject("HUD").AddComponent<HUD>();
            hud.targetMaster = master;
            hud.targetBodyObject = body.gameObject;
        }

        /// <summary>
        /// "copy" instantiates the mod's monster master. "ally" makes a player-team CommandoBody.
        /// Any other word makes a monster-team MercBody. "spawn ally 5 1 0" puts a Commando at (5,
        /// 1, 0).
        /// </summary>
        public CharacterBody Spawn(string kind, Vector3 at)
        {
            GameObject masterObject;
            if (kind == "copy") masterObject = Object.Instantiate(MasterCatalog.FindMasterPrefab("SakuraHarunoMonsterMaster"));
            else
            {
                masterObject = new GameObject(kind + "Master");
                var m = masterObject.AddComponent<CharacterMaster>();
                m.teamIndex = kind == "ally" ? TeamIndex.Player : TeamIndex.Monster;
                m.bodyPrefab = LegacyResourcesAPI.Load<GameObject>(kind == "ally" ? "Prefabs/CharacterBodies/CommandoBody" : "Prefabs/CharacterBodies/MercBody");
            }
            var b = masterObject.GetComponent<CharacterMaster>().SpawnBody(at, Quaternion.identity);
            others.Add(b);
            return b;
        }

        /// <summary>
        /// V reads three consecutive tokens from index i. A short line throws
        /// IndexOutOfRangeException.
        /// </summary>
        static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));
        /// <summary>
        /// Invariant culture makes "1.5" parse the same on every locale.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Keeps at most two decimals, so 3.14159 prints as "3.14" and 2 prints as "2".
        /// </summary>
        static string N(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        static string N(Vector3 v) => "(" + N(v.x) + ", " + N(v.y) + ", " + N(v.z) + ")";

        /// <summary>
        /// The order matches skill indices 0 to 3. "loadout" also uses a name's position here as
        /// the SkillSlot value.
        /// </summary>
        static readonly string[] Buttons = { "primary", "secondary", "utility", "special" };

        void Button(string name, bool down)
        {
            int i = Array.IndexOf(Buttons, name);
            // An unknown name throws. Run does not catch it, so the exception ends Main.
            if (i >= 0) player.skills[i] = down;
            else if (name == "jump") player.jump = down;
            else if (name == "sprint") player.sprint = down;
            else throw new ArgumentException("unknown button " + name);
        }

        public void Run(string line)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries ignores repeated
            // spaces.
            var a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with "#" are skipped without being echoed.
            if (a.Length == 0 || a[0].StartsWith("#")) return;
            output.WriteLine("> " + line.Trim());
            switch (a[0])
            {
                case "spawn": var b = Spawn(a[1], V(a, 2)); output.WriteLine($"spawned {b.name} team {b.teamComponent.teamIndex}"); break;
                // "wall x y z sx sy sz": the first three numbers place it and the last three size
                // its box.
                case "wall":
                    var w = new GameObject("Wall");
                    w.transform.position = V(a, 1);
                    w.AddComponent<BoxCollider>().size = V(a, 4);
                    break;
                case "aim": player.aim = V(a, 1); break;
                // "move x z" sets horizontal input only, and y is always 0.
                case "move": player.move = new Vector3(F(a[1]), 0f, F(a[2])); break;
                case "press": Button(a[1], true); break;
                case "release": Button(a[1], false); break;
                // Any second word other than "down" releases the key.
                case "key": StandIn.Engine.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1]), a[2] == "down"); break;
                // "wait t" advances StandIn.Engine by t seconds.
                case "wait": StandIn.Engine.Step(F(a[1])); break;
                case "hit":
                    // The attacker is the first living non-player body, or null when there is
                    // none.
                    var enemy = others.FirstOrDefault(o => o && o.teamComponent.teamIndex != TeamIndex.Player);
                    var info = new DamageInfo { damage = F(a[1]), attacker = enemy ? enemy.gameObject : null, position = body.corePosition, procCoefficient = 1f };
                    if (a.Length > 2 && a[2] == "dot") info.damageType = DamageType.DoT;
                    body.healthComponent.TakeDamage(info);
                    // The result is read back from info after TakeDamage, so it shows rejection or
                    // the damage as the health component left it.
                    output.WriteLine(info.rejected ? "hit rejected" : $"hit taken: {N(info.damage)}");
                    break;
                case "skin":
                    body.skinIndex = uint.Parse(a[1]);
                    // The same index sets the body's skinIndex and applies the skin on the model.
                    body.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(int.Parse(a[1]));
                    break;
                case "loadout":
                    // The slot name's index in Buttons is cast to SkillSlot, and the variant
                    // number picks the skill from that slot's family.
                    var slot = body.skillLocator.GetSkill((SkillSlot)Array.IndexOf(Buttons, a[1]));
                    slot.SetBaseSkill(slot.skillFamily.variants[int.Parse(a[2])].skillDef);
                    break;
                case "state":
                    // Starts a state of the mod by name on one of her machines (the timed skill template has no skill of its own).
                    var type = typeof(SakuraMod.SakuraPlugin).Assembly.GetTypes().First(t => t.Name == a[2]);
                    EntityStateMachine.FindByCustomName(body.gameObject, a[1]).SetNextState((EntityStates.EntityState)Activator.CreateInstance(type));
                    break;
                case "print": Print(); break;
                // Unknown commands are reported instead of thrown, so the session continues.
                default: output.WriteLine("unknown command: " + a[0]); break;
            }
        }

        public void Print()
        {
            var b = body;
            // Catches a destroyed or missing body before any of the reads below.
            if (!b) { output.WriteLine("no body"); return; }
            output.WriteLine($"{b.GetDisplayName()} at {N(b.transform.position)} grounded {b.characterMotor.isGrounded} health {N(b.healthComponent.health)}/{N(b.healthComponent.fullHealth)} alive {b.healthComponent.alive}");
            output.WriteLine($"stats: damage {N(b.damage)} armor {N(b.armor)} move {N(b.moveSpeed)} attack speed {N(b.attackSpeed)} regen {N(b.regen)} jumps {b.maxJumpCount} sprinting {b.isSprinting}");
            output.WriteLine("states: " + string.Join(", ", b.GetComponents<EntityStateMachine>().Select(m => m.customName + "=" + Describe(m.state))));
            var pool = b.GetComponent<ResourcePool>();
            var seal = b.GetComponent<SakuraSeal>();
            var forms = b.GetComponent<FormController>();
            var mastery = b.GetComponent<MasteryTracker>();
            // The chakra line reads NinjaChakra whenever a ResourcePool exists.
            if (pool) output.WriteLine($"chakra {N(pool.current)}/{N(pool.usableMax)} charging {b.GetComponent<NinjaChakra>().isCharging}");
            // The seal line also reads FormController and MasteryTracker, so it expects them
            // whenever SakuraSeal is present.
            if (seal) output.WriteLine($"seal reserve {N(seal.reserve)} form {forms.forms[forms.ActiveForm].displayName} mastery base {mastery.GetLevel(0)} seal {mastery.GetLevel(1)} total {mastery.totalMastery}");
            output.WriteLine("buffs: " + string.Join(", ", b.buffCounts.Where(kv => kv.Value > 0).Select(kv => kv.Key.name + "x" + kv.Value)));
            output.WriteLine("skills: " + string.Join(", ", b.GetComponents<GenericSkill>().Select(s =>
                $"{s.skillName}:{(s.skillDef ? s.skillDef.skillName : "-")} stock {s.stock} cd {N(s.cooldownRemaining)}")));
            var model = b.modelLocator.modelTransform;
            // Inactive renderers are gathered too, then only those active in the hierarchy are
            // listed.
            output.WriteLine("shown meshes: " + string.Join(" ", model.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                .Where(r => r.gameObject.activeInHierarchy).Select(r => r.name)));
            var tilt = b.GetComponent<SakuraTilt>();
            // Tilt prints 0 when the body has no SakuraTilt.
            output.WriteLine($"aura {b.GetComponent<NinjaChakraAura>().shown} feet glow {b.GetComponent<NinjaWallFeetGlow>().lit} tilt {N(tilt ? tilt.lean : 0f)}");
            var bar = hud.GetComponent<ResourceHud>();
            if (bar) output.WriteLine($"hud bar: {bar.text}");
            foreach (var (label, rt) in new[] { ("katsuyu", SakuraKatsuyuIcon.Shown), ("technique", SakuraTechniqueIcon.Shown) })
                if (rt) output.WriteLine($"hud {label} icon at x {N(rt.localPosition.x)} key {KeyText(rt)} {rt.GetComponent<SkillIcon>().displayText}");
            foreach (var o in others.Where(o => o))
                output.WriteLine($"other {o.name} team {o.teamComponent.teamIndex} at {N(o.transform.position)} health {N(o.healthComponent.health)}/{N(o.healthComponent.fullHealth)} state {EntityStateMachine.FindByCustomName(o.gameObject, "Body")?.state?.GetType().Name}"
                    + string.Concat(o.buffCounts.Where(kv => kv.Value > 0).Select(kv => $" {kv.Key.name}x{kv.Value}")) + (o.stunTimer > 0f ? " stunned" : ""));
            // Only entries added since the last Print are listed, and the counters move to the
            // current end afterwards.
            var fx = EffectManager.spawnedEffects.Skip(effectsShown).Select(e => $"{e.name} x{N(e.scale)}").ToList();
            effectsShown = EffectManager.spawnedEffects.Count;
            if (fx.Count > 0) output.WriteLine("effects: " + string.Join(", ", fx));
            var sounds = Util.playedSounds.Skip(soundsShown).ToList();
            soundsShown = Util.playedSounds.Count;
            if (sounds.Count > 0) output.WriteLine("sounds: " + string.Join(", ", sounds));
        }

        // A timed skill also shows its cast phase.
        static string Describe(EntityStates.EntityState s)
        {
            // Timed skills are described by their private hasExited and hasFired flags, read
            // through reflection. A fired but not exited skill reads, for example, "(casting at
            // 0.35 s)".
            if (s == null) return "-";
            if (!(s is BaseTimedSkillState)) return s.GetType().Name;
            bool Flag(string f) => (bool)typeof(BaseTimedSkillState).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
            return $"{s.GetType().Name} ({(Flag("hasExited") ? "cast ended" : Flag("hasFired") ? "casting" : "before cast")} at {N(s.fixedAge)} s)";
        }

        static string KeyText(RectTransform rt)
        {
            // The first TextMeshPro text in the icon is used, including inactive ones. The result
            // is "-" when there is none.
            var t = rt.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).FirstOrDefault();
            return t ? t.text : "-";
        }

        public void PrintLoad()
        {
            // Runs after LoadContent. First throws if no SurvivorDef named "SakuraHaruno" was
            // registered.
            var survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.cachedName == "SakuraHaruno");
            var prefab = survivor.bodyPrefab.GetComponent<CharacterBody>();
            output.WriteLine($"survivor {Language.GetString(survivor.displayNameToken)} body {survivor.bodyPrefab.name} display {(survivor.displayPrefab ? survivor.displayPrefab.name : "-")}");
            output.WriteLine($"states {EntityStateCatalog.stateTypes.Count}, buffs {string.Join(" ", BuffCatalog.buffDefs.Select(d => d.name))}");
            output.WriteLine($"effects {string.Join(" ", EffectCatalog.effectDefs.Select(d => d.prefab.name))}");
            var locator = prefab.GetComponent<SkillLocator>();
            foreach (var s in prefab.GetComponents<GenericSkill>())
                output.WriteLine($"slot {s.skillName}: {string.Join(" / ", s.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)))}");
            output.WriteLine($"passive {Language.GetString(locator.passiveSkill.skillNameToken)}");
            var skins = prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            output.WriteLine("skins " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken))));
            var copy = MasterCatalog.FindMasterPrefab("SakuraHarunoMonsterMaster").GetComponent<CharacterMaster>();
            output.WriteLine($"enemy copy master {copy.name} -> {copy.bodyPrefab.name}");
            foreach (var o in ModSettingsManager.Options) output.WriteLine("option " + o);
        }

        public static int Main(string[] args)
        {
            LoadPlugins();
            var game = new Game(Console.Out);
            game.PrintLoad();
            game.StartRun(new Vector3(0f, 1f, 0f));
            // A first argument names a session file. Otherwise commands come from standard input
            // until it ends.
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            for (string line; (line = input.ReadLine()) != null;) game.Run(line);
            foreach (var e in StandIn.Engine.Errors) Console.Error.WriteLine("engine error: " + e);
            // Errors recorded by StandIn.Engine are printed and make the exit code 1.
            return StandIn.Engine.Errors.Count == 0 ? 0 : 1;
        }
    }
}
