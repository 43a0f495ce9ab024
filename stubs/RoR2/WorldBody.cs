// Stand-in for RoR2's bodies, health, buffs, teams, masters and local user (not the real game): plain versions of the game's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToExecutes = 16, SprintAnyDirection = 32
        }

        public static event Action<CharacterBody> onBodyStartGlobal;

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.clear;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public GameObject defaultCrosshairPrefab { get => _defaultCrosshairPrefab; set => _defaultCrosshairPrefab = value; }
        public bool autoCalculateLevelStats;
        public BodyFlags bodyFlags;
        public Transform aimOriginTransform;
        public SerializableEntityStateType preferredInitialStateType;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f;
        public float baseMoveSpeed = 7f, baseAcceleration = 80f, baseJumpPower = 15f;
        public float baseDamage = 12f, levelDamage = 2.4f, baseAttackSpeed = 1f, baseCrit = 1f;
        public float baseArmor, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public float radius = 0.5f;
        public uint skinIndex;

        public CharacterMaster master;
        public bool isSprinting;
        public float aimTimer, stunTimer;
        public bool statsDirty = true;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }

        // Buff stacks by def (the host lists these) and the timed stacks that remove them again.
        public readonly Dictionary<BuffDef, int> buffCounts = new Dictionary<BuffDef, int>();
        public partial class TimedBuff { public BuffDef buffDef; public float timer; }
        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        HealthComponent _hc; TeamComponent _tc; CharacterMotor _motor; InputBankTest _bank; SkillLocator _skills;
        ModelLocator _ml; CharacterDirection _dir; Rigidbody _rb;
        T Get<T>(ref T f) where T : Component { if (!f) f = GetComponent<T>(); return f; }
        public HealthComponent healthComponent => Get(ref _hc);
        public TeamComponent teamComponent => Get(ref _tc);
        public CharacterMotor characterMotor => Get(ref _motor);
        public InputBankTest inputBank => Get(ref _bank);
        public SkillLocator skillLocator => Get(ref _skills);
        public ModelLocator modelLocator => Get(ref _ml);
        public CharacterDirection characterDirection => Get(ref _dir);
        public Rigidbody rigidbody => Get(ref _rb);
        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;

        /// <summary>
        /// Always true in this stub, unlike the game, where this holds only on the client or server
        /// that has authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        // The transform is the body's centre (CharacterMotor's box); the feet are half its height below.
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position - Vector3.up * (characterMotor ? characterMotor.capsuleHeight * 0.5f : 0f);
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        public string GetDisplayName() => Language.GetString(baseNameToken);
        public void SetAimTimer(float duration) => aimTimer = duration;

        void Start()
        {
            RecalculateStats();
            if (healthComponent) healthComponent.health = maxHealth;
            onBodyStartGlobal?.Invoke(this);
        }

        // Base, then the RecalculateStatsAPI adds, as R2API applies them.
        public void RecalculateStats()
        {
            statsDirty = false;
            var a = new RecalculateStatsAPI.StatHookEventArgs();
            RecalculateStatsAPI.Raise(this, a);
            float oldMax = maxHealth;
            // The level fields (levelMaxHealth, levelRegen, levelDamage) never enter these sums,
            // so every stat stays at its level-one value. The game adds each level field once per
            // level above the first.
            maxHealth = (baseMaxHealth + a.baseHealthAdd) * (1f + a.healthMultAdd);
            regen = (baseRegen + a.baseRegenAdd) * (1f + a.regenMultAdd);
            moveSpeed = (baseMoveSpeed + a.baseMoveSpeedAdd) * (1f + a.moveSpeedMultAdd) / (1f + a.moveSpeedReductionMultAdd);
            acceleration = baseAcceleration * moveSpeed / Mathf.Max(0.01f, baseMoveSpeed);
            jumpPower = (baseJumpPower + a.baseJumpPowerAdd) * (1f + a.jumpPowerMultAdd);
            maxJumpCount = baseJumpCount + a.jumpCountAdd;
            damage = (baseDamage + a.baseDamageAdd) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + a.baseAttackSpeedAdd) * (1f + a.attackSpeedMultAdd) / (1f + a.attackSpeedReductionMultAdd);
            crit = baseCrit + a.critAdd;
            armor = (baseArmor + a.armorAdd) * (1f + a.armorMultAdd);
            var hc = healthComponent;
            if (hc && hc.alive)
            {
                // A larger maximum raises health by the difference, as the game does.
                if (maxHealth > oldMax && oldMax > 0f) hc.health += maxHealth - oldMax;
                hc.health = Mathf.Min(hc.health, maxHealth);
            }
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            stunTimer = Mathf.Max(0f, stunTimer - dt);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(t.buffDef);
                }
            }
            if (statsDirty) RecalculateStats();
        }

        public int GetBuffCount(BuffDef def) => def != null && buffCounts.TryGetValue(def, out int n) ? n : 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;

        public void SetBuffCount(BuffDef def, int count)
        {
            if (def == null) return;
            if (!def.canStack) count = Mathf.Min(count, 1);
            if (count <= 0) buffCounts.Remove(def); else buffCounts[def] = count;
            statsDirty = true;
        }

        public void AddBuff(BuffDef def) => SetBuffCount(def, GetBuffCount(def) + 1);
        public void RemoveBuff(BuffDef def) => SetBuffCount(def, GetBuffCount(def) - 1);

        // A stacking buff gets a stack with its own timer; a single one has its timer raised to the duration.
        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (def == null) return;
            if (!def.canStack)
            {
                var t = timedBuffs.FirstOrDefault(x => x.buffDef == def);
                if (t != null) { t.timer = Mathf.Max(t.timer, duration); return; }
                if (HasBuff(def)) return;
            }
            timedBuffs.Add(new TimedBuff { buffDef = def, timer = duration });
            AddBuff(def);
        }

        public void ClearTimedBuffs(BuffDef def)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].buffDef == def)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(def);
                }
        }
    }

    public partial class HealthComponent : MonoBehaviour
    {
        public float health;
        CharacterBody _body;
        public CharacterBody body => _body ? _body : (_body = GetComponent<CharacterBody>());
        public float fullHealth => body ? body.maxHealth : health;
        /// <summary>
        /// Only health counts in this stub. The game's combinedHealth also adds shield and barrier.
        /// </summary>
        public float combinedHealth => health;
        public bool alive => health > 0f;

        void Awake() { if (health <= 0f) health = body ? body.baseMaxHealth : 100f; }

        void FixedUpdate()
        {
            if (alive && body && body.regen > 0f) health = Mathf.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        // Every On.RoR2.HealthComponent.TakeDamage hook runs around the real body (last added outermost).
        public void TakeDamage(DamageInfo damageInfo) => global::On.RoR2.HealthComponent.Run(this, damageInfo, (s, d) => s.TakeDamageProcess(d));

        void TakeDamageProcess(DamageInfo d)
        {
            if (d == null || !alive) return;
            var b = body;
            var type = d.damageType.damageType;
            if (b && (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)
                      || ((type & DamageType.FallDamage) != 0 && (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0)))
            {
                d.rejected = true;
                return;
            }
            float amount = d.damage;
            if (d.crit) amount *= 2f;
            if ((type & DamageType.BypassArmor) == 0 && b)
            {
                float a = b.armor;
                amount *= a >= 0f ? 100f / (100f + a) : 2f - 100f / (100f - a);
            }
            amount = Mathf.Max(0f, amount);
            float before = health;
            health -= amount;
            if ((type & DamageType.NonLethal) != 0 && health < 1f) health = Mathf.Min(1f, before);
            if (health < 0f) health = 0f;
            if (b && (type & DamageType.Stun1s) != 0) b.stunTimer = Mathf.Max(b.stunTimer, 1f);
            if (b && d.force != Vector3.zero) ApplyForce(b, d.force);
            var report = new DamageReport(d, this, amount, before);
            if (!alive) OnDeath(report);
        }

        static void ApplyForce(CharacterBody b, Vector3 force)
        {
            var m = b.characterMotor;
            if (m)
            {
                if (force.y > 0f && m.Motor) m.Motor.ForceUnground(0.1f);
                m.velocity += force / Mathf.Max(1f, m.mass);
            }
        }

        void OnDeath(DamageReport report)
        {
            var death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            GlobalEventManager.onCharacterDeathGlobal?.Invoke(report);
        }
    }

    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            if (deathStateMachine && deathState.stateType != null)
                deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(deathState.stateType));
            foreach (var m in idleStateMachine)
                if (m) m.SetNextState(new Idle());
        }
    }

    public static partial class GlobalEventManager
    {
        public static Action<DamageReport> onCharacterDeathGlobal;
    }

    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public partial class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent> all = new List<TeamComponent>();
        public TeamIndex teamIndex = TeamIndex.None;
        public bool hideAllyCardDisplay;
        public CharacterBody body => GetComponent<CharacterBody>();

        void OnEnable() => all.Add(this);
        void OnDisable() => all.Remove(this);

        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => all.Where(t => t && t.teamIndex == teamIndex).ToList();

        public static TeamIndex GetObjectTeam(GameObject go)
        {
            var t = go ? go.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public partial struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };
        public bool HasTeam(TeamIndex t) => t >= 0 && t < TeamIndex.Count && (a & (1 << (int)t)) != 0;
        public void RemoveTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a &= (byte)~(1 << (int)t); }
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = all; m.RemoveTeam(t); return m; }
    }

    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }

    public partial class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden, isCooldown;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
    }

    public static partial class RoR2Content
    {
        static BuffDef Buff(string name, bool canStack)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            b.canStack = canStack;
            return b;
        }

        public static partial class Buffs
        {
            public static BuffDef HiddenInvincibility = Buff("bdHiddenInvincibility", false);
            public static BuffDef CrocoRegen = Buff("bdCrocoRegen", true);
        }

        public static partial class Items
        {
            public static ItemDef ChainLightning = Make();
            static ItemDef Make()
            {
                var i = ScriptableObject.CreateInstance<ItemDef>();
                i.name = "ChainLightning";
                i.itemIndex = 0;
                return i;
            }
        }
    }

    public partial class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        CharacterBody body;

        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => body ? body : null;
        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            var go = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            body = go.GetComponent<CharacterBody>();
            if (body) body.master = this;
            var team = go.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            return body;
        }
    }

    // The host sets move/aim/skills/jump/sprint; each Update they are pushed into the body's InputBankTest.
    public partial class PlayerCharacterMasterController : MonoBehaviour
    {
        public Vector3 move, aim = Vector3.forward;
        public bool[] skills = new bool[4];
        public bool jump, sprint;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;

        void Update()
        {
            var b = body;
            var bank = b ? b.inputBank : null;
            if (!bank) return;
            bank.moveVector = move;
            if (aim != Vector3.zero) bank.aimDirection = aim.normalized;
            bank.skill1.PushState(skills[0]);
            bank.skill2.PushState(skills[1]);
            bank.skill3.PushState(skills[2]);
            bank.skill4.PushState(skills[3]);
            bank.jump.PushState(jump);
            bank.sprint.PushState(sprint);
        }
    }

    public partial class LocalUser
    {
        public bool isUIFocused;
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static partial class LocalUserManager
    {
        static LocalUser first;
        public static LocalUser GetFirstLocalUser() => first;
        public static void SetFirstLocalUser(LocalUser user) => first = user;
    }

    public static partial class PauseManager
    {
        public static bool isPaused;
    }

    public static partial class Util
    {
        // Every sound played, as "sound @ object", for the host to print.
        public static readonly List<string> playedSounds = new List<string>();

        /// <summary>
        /// The return value is the running count of recorded sounds, unlike the game, which returns
        /// the playing ID from the sound engine.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            playedSounds.Add(soundString + " @ " + (gameObject ? gameObject.name : "-"));
            return (uint)playedSounds.Count;
        }

        // Removes the chosen kinds of buffs (timed stacks included) and, with removeStun, the recorded stun.
        public static void CleanseBody(CharacterBody body, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs,
            bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            // removeDots and removeNearbyProjectiles are ignored in this stub. The game also
            // clears damage-over-time effects and destroys nearby enemy projectiles when those
            // flags are set.
            if (!body) return;
            foreach (var def in body.buffCounts.Keys.ToList())
            {
                bool go = def.isCooldown ? removeCooldownBuffs : def.isDebuff ? removeDebuffs : removeBuffs && !def.isHidden;
                if (!go) continue;
                body.ClearTimedBuffs(def);
                body.SetBuffCount(def, 0);
            }
            if (removeStun) body.stunTimer = 0f;
        }
    }
}
