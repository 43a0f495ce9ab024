using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using SakuraMod.Modules;
using SakuraMod.Survivors.Sakura.SkillStates;
using SurvivorFramework.Effects;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.Components
{
    /// <summary>
    /// The summon skill (the Katsuyu key). A big slug appears to the side of the player, splits into copies that fly to
    /// the nearby allies, and KatsuyuBuff goes to the team.
    /// </summary>
    public class SakuraKatsuyu : MonoBehaviour
    {
        public static float cost = 30f;
        public static float cooldownTime = 24f;
        public static float range = 40f;
        public static float duration = 8f;
        public static float sealDuration = 12f;
        public static float regenPerStack = 0.03f;
        public static float damageReduction = 0.2f;
        public static float secondsPerMastery = 0.6f;
        public static float maxMasteryBonus = 12f;
        public const string SkillName = "KatsuyuSummon";

        public static BuffDef buff;
        public static SkillDef Def;
        /// <summary>The slug mesh loaded at startup and never shown on its own; every copy is an instance of it.</summary>
        public static GameObject SlugPrefab;

        CharacterBody body;
        ResourcePool chakra;
        EntityStateMachine weapon2;
        GenericSkill skill;
        float cooldown;

        public GenericSkill Skill => skill;

        /// <summary>
        /// The buff, its regen and damage cut, and the KatsuyuRider added to every body.
        /// </summary>
        public static void InitContent()
        {
            buff = Content.CreateAndAddBuff("bdSakuraKatsuyu", null, new Color(0.55f, 0.85f, 1f), true, false);
            RoR2Application.onLoad += () =>
            {
                // RoR2Content buffs are read only once the game has loaded. Until then the buff
                // keeps no icon.
                if (buff && RoR2Content.Buffs.CrocoRegen) buff.iconSprite = RoR2Content.Buffs.CrocoRegen.iconSprite;
            };

            // regen is written once per recalculation from the stacks on the body.
            RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                if (!sender || !buff) return;
                int stacks = sender.GetBuffCount(buff);
                // Regen scales with max health and stacks. At 200 max health and 2 stacks this
                // adds 12 per second.
                if (stacks > 0) args.baseRegenAdd += sender.maxHealth * regenPerStack * stacks;
            };
            // everyone with the buff takes less damage while it runs; only the server cuts it.
            On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
            {
                try
                {
                    // the orig comes last so a throw here cannot cancel the hit
                    if (NetworkServer.active && self && self.body && info != null && buff && self.body.HasBuff(buff)) info.damage *= 1f - damageReduction;
                }
                catch (System.Exception e) { Log.Error("Katsuyu damage cut: " + e); }
                orig(self, info);
            };
            // every body gets a rider that shows the slug while the buff runs
            CharacterBody.onBodyStartGlobal += b =>
            {
                // The check keeps a body that starts again from getting a second rider.
                if (b && !b.GetComponent<KatsuyuRider>()) b.gameObject.AddComponent<KatsuyuRider>();
            };
        }

        /// <summary>
        /// Mastery of 1 or less adds nothing. An unsealed cast at mastery 11 lasts 8 + 6 = 14 s.
        /// The 12 s cap is reached at mastery 21, giving 20 s, or 24 s sealed.
        /// </summary>
        public static float Duration(bool sealed_, int totalMastery)
            => (sealed_ ? sealDuration : duration) + Mathf.Min(maxMasteryBonus, secondsPerMastery * Mathf.Max(0, totalMastery - 1));

        /// <summary>
        /// Server: every living team member within range of the summoner gets the buff.
        /// </summary>
        public static void GiveBuff(CharacterBody summoner, bool sealed_, int totalMastery)
        {
            if (!NetworkServer.active || !summoner || !summoner.teamComponent || !buff) return;
            float r2 = range * range;
            Vector3 centre = summoner.corePosition;
            foreach (var m in TeamComponent.GetTeamMembers(summoner.teamComponent.teamIndex))
            {
                var b = m && m.body ? m.body : null;
                if (!b || !b.healthComponent || !b.healthComponent.alive) continue;
                // Squared distances are compared: a range of 40 means 1600.
                if ((b.corePosition - centre).sqrMagnitude > r2) continue;
                // Old stacks are removed first, so a recast resets the duration instead of piling
                // up. A sealed cast adds two stacks, which doubles the regen.
                b.ClearTimedBuffs(buff);
                for (int i = 0; i < (sealed_ ? 2 : 1); i++) b.AddTimedBuff(buff, Duration(sealed_, totalMastery));
            }
        }

        void Start()
        {
            body = GetComponent<CharacterBody>();
            chakra = GetComponent<ResourcePool>();
            weapon2 = EntityStateMachine.FindByCustomName(gameObject, "Weapon2");
            skill = GetComponents<GenericSkill>().FirstOrDefault(g => g.skillName == SkillName);
        }

        /// <summary>
        /// The Katsuyu key is only read while this body is the local user's, the UI has no focus and the game is not paused.
        /// </summary>
        bool KeyDown()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            if (user == null || user.isUIFocused
                || (user.cachedBody && user.cachedBody != body) || PauseManager.isPaused) return false;
            return Input.GetKeyDown(SakuraConfig.KatsuyuKey.Value.MainKey);
        }

        void Update()
        {
            // Input and cooldown run only on the player body with authority. The cooldown lives in
            // this component, not in the skill.
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;

            float dt = Time.deltaTime;
            // the skill slot shows the cooldown as its stock and recharge
            cooldown = Mathf.Max(0, cooldown - dt);
            if (skill)
            {
                bool ready = cooldown <= 0f;
                skill.stock = ready ? 1 : 0;
                // The slot shows progress as elapsed time. With 18 s left of 24, the stopwatch
                // reads 6.
                skill.rechargeStopwatch = ready ? 0f : Mathf.Clamp(cooldownTime - cooldown, 0f, cooldownTime);
            }

            // The cast needs the key, an empty cooldown and a Weapon2 machine that accepts a
            // Skill-priority interrupt. Without Weapon2 the skill never fires.
            if (!KeyDown() || cooldown > 0f || !weapon2 || !weapon2.CanInterruptState(InterruptPriority.Skill)) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            // Without a ResourcePool the summon costs nothing.
            if (chakra && !chakra.CanAfford(cost)) { Util.PlaySound("Play_UI_insufficient_funds", gameObject); return; }
            if (chakra) chakra.TrySpend(cost);

            var seal = GetComponent<SakuraSeal>();
            var tracker = GetComponent<MasteryTracker>();
            weapon2.SetInterruptState(new SakuraKatsuyuSummon
            {
                sealed_ = seal && seal.Active,
                mastery = tracker ? tracker.totalMastery : 1
            }, InterruptPriority.Skill);
            // The cooldown starts at the moment of the cast, not when the show ends.
            cooldown = cooldownTime;
        }
    }

    /// <summary>
    /// A small slug rides on the back of any body that has the buff. It sits on the display spot of the
    /// chain lightning item when the body has one, otherwise it is placed along the spine from the bones.
    /// </summary>
    public class KatsuyuRider : MonoBehaviour
    {
        public static float slugLength = 0.5f;
        public static float backPerRadius = 0.25f;
        public static float maxBack = 0.11f;
        /// <summary>Lift along the spine above the chest when it is placed from the bones.</summary>
        public static float aboveChest = 0.12f;

        CharacterBody body;
        GameObject slug;
        Transform chest, pelvis, model;
        /// <summary>The item display spot it sits on, null when it hangs off the chest by hand instead.</summary>
        Transform ruleChild;
        float back, t;
        static bool logged;

        void Awake() => body = GetComponent<CharacterBody>();

        /// <summary>
        /// A body of radius 0.5 gives scale 1 and radius 1 gives 2. Small bodies never go below
        /// 0.6.
        /// </summary>
        float Scale => body ? Mathf.Max(0.6f, body.radius / 0.5f) : 1f;
        /// <summary>
        /// At scale 2 the copy is 1 unit long, a localScale of about 0.217.
        /// </summary>
        float WorldScale => slugLength * Scale / KatsuyuVisual.modelLength;

        void LateUpdate()
        {
            // The copy exists only while the body is alive and buffed. It is rebuilt when the buff
            // returns.
            bool want = body && SakuraKatsuyu.buff && body.HasBuff(SakuraKatsuyu.buff)
                        && body.healthComponent && body.healthComponent.alive;
            if (want && !slug) Spawn();
            if (!want && slug)
            {
                Object.Destroy(slug);
                slug = null;
            }
            if (!slug) return;

            t += Time.deltaTime;
            float breath = 1f + 0.04f * Mathf.Sin(t * 3f);
            Spine(out Vector3 spine, out Vector3 facing, out Vector3 top);
            // The slug's forward runs up the spine and its up points away from the body's front,
            // out of the back.
            var point = Quaternion.LookRotation(spine, -facing);
            if (ruleChild)
            {
                // the spot keeps its own place and turn, the scale has to be redone every frame
                slug.transform.rotation = point;
                Vector3 g = ruleChild.lossyScale;
                // Dividing by the spot's average world scale keeps the world size at WorldScale
                // whatever the bone's scale is. The floor avoids dividing by zero.
                float parent = Mathf.Max(1e-4f, (Mathf.Abs(g.x) + Mathf.Abs(g.y) + Mathf.Abs(g.z)) / 3f);
                slug.transform.localScale = Vector3.one * WorldScale * breath / parent;
            }
            else
            {
                // It sits above the chest along the spine and sits back from it by back.
                var pos = top + spine * aboveChest * Scale - facing * back;
                slug.transform.SetPositionAndRotation(pos, point);
                slug.transform.localScale = Vector3.one * WorldScale * breath;
            }
        }

        /// <summary>Where the shoulders are, how the back runs and which way the slug has to point.</summary>
        void Spine(out Vector3 spine, out Vector3 facing, out Vector3 top)
        {
            top = chest ? chest.position : body.corePosition + Vector3.up * body.radius * 0.5f;
            var bottom = pelvis ? pelvis.position : (model ? model.position : body.footPosition) + Vector3.up * body.radius;
            spine = top - bottom;
            // Chest and pelvis at the same place give no direction, so straight up is used.
            if (spine.sqrMagnitude < 1e-4f) spine = Vector3.up;
            spine.Normalize();
            Vector3 fwd = model ? model.forward : body.transform.forward;
            facing = Vector3.ProjectOnPlane(fwd, spine);
            // When forward runs along the spine, world forward is projected instead.
            if (facing.sqrMagnitude < 1e-4f) facing = Vector3.ProjectOnPlane(Vector3.forward, spine);
            facing.Normalize();
        }

        void Spawn()
        {
            if (!SakuraKatsuyu.SlugPrefab || !body) return;
            var locator = body.modelLocator;
            model = locator ? locator.modelTransform : null;
            var cl = model ? model.GetComponent<ChildLocator>() : null;
            chest = cl ? (cl.FindChild("Chest") ?? cl.FindChild("Head")) : null;
            pelvis = cl ? (cl.FindChild("Pelvis") ?? cl.FindChild("Base") ?? cl.FindChild("Stomach")) : null;
            // The same bone for both ends would give a zero spine, so the pelvis falls back to the
            // model or feet.
            if (pelvis == chest) pelvis = null;
            // At radius 1 and scale 2, back = min(0.22, 0.25) = 0.22.
            back = Mathf.Min(maxBack * Scale, body.radius * backPerRadius);
            slug = Object.Instantiate(SakuraKatsuyu.SlugPrefab);

            // where the body shows items: the spot of the chain lightning item's display rule, with its offset.
            ruleChild = null;
            Vector3 localOffset = Vector3.zero;
            try
            {
                var cm = model ? model.GetComponent<CharacterModel>() : null;
                var set = cm ? cm.itemDisplayRuleSet : null;
                var chainLightning = RoR2Content.Items.ChainLightning;
                if (set && chainLightning && cl)
                {
                    var group = set.GetItemDisplayRuleGroup(chainLightning.itemIndex);
                    if (group.rules != null)
                        foreach (var rule in group.rules)
                        {
                            // Only parented-prefab rules with a child name count. The first one
                            // whose child exists wins.
                            if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab || string.IsNullOrEmpty(rule.childName)) continue;
                            ruleChild = cl.FindChild(rule.childName);
                            localOffset = rule.localPos;
                            if (ruleChild) break;
                        }
                }
            }
            catch (System.Exception e)
            {
                Log.Warning("Katsuyu rider rules: " + e.Message);
                ruleChild = null;
            }
            if (ruleChild)
            {
                // Keeping local values places the copy at the rule's offset on that spot. Its
                // rotation is still set in world space every frame.
                slug.transform.SetParent(ruleChild, false);
                slug.transform.localPosition = localOffset;
            }

            // Logged for the first rider only, across all bodies.
            if (!logged)
            {
                logged = true;
                Log.Info("Katsuyu rider on " + body.name + ": " + (ruleChild ? "item display spot on " + ruleChild.name : "bone placement")
                         + ", chest " + (chest ? chest.name : "none") + ", pelvis " + (pelvis ? pelvis.name : "none"));
            }
        }

        /// <summary>
        /// A bone-placed copy has no parent, so it has to be destroyed by hand.
        /// </summary>
        void OnDestroy() { if (slug) Object.Destroy(slug); }
    }

    /// <summary>
    /// The cast: a big slug appears and grows, splits into copies that fly off to the nearby allies, and
    /// the team takes them as the buff. Only the server gives the buff; everyone sees the same timing.
    /// </summary>
    public class KatsuyuSummonShow : MonoBehaviour
    {
        public static float growTime = 0.05f;
        public static float splitAt = 2.2f;
        /// <summary>
        /// Timeline: the split comes at 2.2 s and the buff at 2.8 s when the copies land. The big
        /// slug shrinks until 5.2 s.
        /// </summary>
        public static float end = 5.2f;
        public static float bigLength = 14f;
        public static float sealScale = 1.5f;
        public static float sideDistance = 8f;
        public static float flyTime = 0.6f;

        public CharacterBody summoner;
        public bool sealed_;
        public int mastery = 1; // this cast's mastery total, copied into the buffs

        readonly List<(GameObject slug, Vector3 from, CharacterBody to)> flyers = new List<(GameObject, Vector3, CharacterBody)>();

        GameObject big;
        Vector3 bigPos;
        Quaternion bigRot;
        float age;
        bool split, buffed;

        /// <summary>
        /// 14 normally, 21 when sealed.
        /// </summary>
        float Length => bigLength * (sealed_ ? sealScale : 1f);

        void Start()
        {
            if (!summoner) { Destroy(gameObject); return; }
            Vector3 fwd = summoner.characterDirection ? summoner.characterDirection.forward : summoner.transform.forward;
            // along the right hand side, from the feet out to the middle of the slug
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            bigPos = summoner.footPosition + right * (sideDistance * (sealed_ ? sealScale : 1f));
            // The ray looks for ground from 5 above to 15 below. With no hit, the slug stays at
            // foot height.
            if (Physics.Raycast(bigPos + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 20f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                bigPos = hit.point;
            bigRot = Quaternion.LookRotation(fwd, Vector3.up);

            // a puff of smoke where it appears
            VanillaEffects.Spawn(SakuraSurvivor.SpawnSmoke, bigPos + Vector3.up * 2f, 6f * (sealed_ ? sealScale : 1f), false);
            if (SakuraKatsuyu.SlugPrefab)
            {
                big = Object.Instantiate(SakuraKatsuyu.SlugPrefab, bigPos, bigRot);
                // It starts tiny until the first Update sets its real size.
                KatsuyuVisual.Fit(big, 0.1f);
            }
        }

        void Update()
        {
            age += Time.deltaTime;

            // the big slug grows over its first moments, then only breathes
            if (big && !split)
                KatsuyuVisual.Fit(big, Mathf.Lerp(Length * 0.9f, Length, Mathf.Clamp01(age / growTime)) * (1f + 0.02f * Mathf.Sin(age * 2.5f)));

            if (!split && age >= splitAt) Split();

            if (split && !buffed && age >= splitAt + flyTime)
            {
                buffed = true;
                // Only the server grants the buff, at the moment the copies arrive.
                if (NetworkServer.active && summoner) SakuraKatsuyu.GiveBuff(summoner, sealed_, mastery);
            }

            // the big one shrinks away after the split
            if (split && big) KatsuyuVisual.Fit(big, Mathf.Lerp(Length, 0.05f, Mathf.Clamp01((age - splitAt) / (end - splitAt))));

            // All copies share one progress value, so they land together at splitAt + flyTime.
            float f = Mathf.Clamp01((age - splitAt) / flyTime);
            for (int i = flyers.Count - 1; i >= 0; i--)
            {
                var (go, from, to) = flyers[i];
                if (!go) { flyers.RemoveAt(i); continue; }
                var target = to ? to.corePosition : from;
                // The arc peaks 4 units up halfway. The end point follows the target as it moves.
                go.transform.position = Vector3.Lerp(from, target, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 4f;
                if (f >= 1f) { Destroy(go); flyers.RemoveAt(i); }
            }

            // The show ends only after the end time, with every copy gone and the buff step done.
            if (age >= end && flyers.Count == 0 && buffed) Destroy(gameObject);
        }

        void Split()
        {
            split = true;
            // split is set before any early return, so Split runs once.
            if (!SakuraKatsuyu.SlugPrefab || !summoner || !summoner.teamComponent) return;
            var start = bigPos + Vector3.up * (Length * 0.15f);
            float r2 = SakuraKatsuyu.range * SakuraKatsuyu.range;
            foreach (var m in TeamComponent.GetTeamMembers(summoner.teamComponent.teamIndex))
            {
                var b = m && m.body ? m.body : null;
                // As in GiveBuff, range is measured from the summoner, not from the big slug.
                if (!b || (b.corePosition - summoner.corePosition).sqrMagnitude > r2) continue;
                var go = Object.Instantiate(SakuraKatsuyu.SlugPrefab, start, Quaternion.LookRotation((b.corePosition - start).normalized));
                KatsuyuVisual.Fit(go, 0.6f);
                flyers.Add((go, start, b));
                // At most sixteen copies.
                if (flyers.Count >= 16) break;
            }
        }

        void OnDestroy()
        {
            if (big) Destroy(big);
            foreach (var f in flyers) if (f.slug) Destroy(f.slug);
        }
    }

    // Every instance of the slug mesh has the same bounds, so the scale is the length wanted over the model's length.
    public static class KatsuyuVisual
    {
        /// <summary>
        /// The slug's length at scale 1. Fit(go, 14) gives a scale of about 3.04.
        /// </summary>
        public static float modelLength = 4.6f;

        public static void Fit(GameObject go, float length)
        {
            if (go) go.transform.localScale = Vector3.one * (length / modelLength);
        }
    }
}
