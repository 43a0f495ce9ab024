// Stand-in for RoR2's damage types, hurtboxes, hitboxes and attacks/searches (not the real game): plain geometry over live hurtboxes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, SlowOnHit = 8, Stun1s = 32, BypassBlock = 64, IgniteOnHit = 128,
        Freeze2s = 256, BleedOnHit = 512, Silent = 1024, DoT = 4096, AOE = 8192, FallDamage = 16384
    }

    [Flags]
    public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, Hazard = 32 }

    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo(a.damageType | b.damageType, a.damageSource | b.damageSource);
    }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Poison, WeakPoint }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public partial struct ProcChainMask
    {
        public uint mask;
    }

    public partial class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public partial class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public GameObject attacker;
        public float damageDealt, combinedHealthBeforeDamage;
        public bool isFallDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            isFallDamage = (damageInfo.damageType.damageType & DamageType.FallDamage) != 0;
        }
    }

    public partial class HurtBox : MonoBehaviour
    {
        static readonly List<HurtBox> live = new List<HurtBox>();

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public short indexInGroup;

        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;

        void OnEnable() => live.Add(this);
        void OnDisable() => live.Remove(this);

        internal static IEnumerable<HurtBox> Live() => live.Where(h => h && h.healthComponent).ToList();
        internal float BodyRadius => healthComponent && healthComponent.body ? healthComponent.body.radius : 0f;
    }

    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public partial class HitBox : MonoBehaviour { }

    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    static partial class Hits
    {
        // Whether an attack of this team from this attacker may hit the hurtbox's owner (enemies only, self per filtering).
        public static bool Allowed(HurtBox h, TeamIndex team, GameObject attacker, AttackerFiltering filtering)
        {
            bool self = attacker && h.healthComponent.gameObject == attacker;
            if (self) return filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.AlwaysHitSelf;
            return TeamMask.GetEnemyTeams(team).HasTeam(h.teamIndex);
        }

        public static void SpawnHitEffect(GameObject prefab, Vector3 at)
        {
            if (prefab) EffectManager.SpawnEffect(prefab, new EffectData { origin = at }, true);
        }
    }

    public partial class BlastAttack
    {
        /// <summary>
        /// None is the only model in this stub, and Fire never reads falloffModel, so every target
        /// takes the full baseDamage. The game also offers Linear and SweetSpot models, which lower
        /// damage with distance from the centre.
        /// </summary>
        public enum FalloffModel { None }
        public partial struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit, canRejectForce = true;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;
        public GameObject impactEffectPrefab;

        // One hit per HealthComponent (its nearest hurtbox) within radius + the body's radius.
        public Result Fire()
        {
            var best = new Dictionary<HealthComponent, (HurtBox h, float d)>();
            foreach (var h in HurtBox.Live())
            {
                if (!h.healthComponent.alive || !Hits.Allowed(h, teamIndex, attacker, attackerFiltering)) continue;
                float d = Mathf.Max(0f, Vector3.Distance(h.transform.position, position) - h.BodyRadius);
                if (d > radius) continue;
                if (!best.TryGetValue(h.healthComponent, out var cur) || d < cur.d) best[h.healthComponent] = (h, d);
            }
            foreach (var kv in best)
            {
                var (h, d) = kv.Value;
                Vector3 away = h.transform.position - position;
                away = away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.up;
                kv.Key.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit,
                    procCoefficient = procCoefficient, position = h.transform.position,
                    force = away * baseForce + bonusForce,
                    damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                });
                Hits.SpawnHitEffect(impactEffectPrefab, h.transform.position);
            }
            return new Result { hitCount = best.Count };
        }
    }

    public partial class OverlapAttack
    {
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float damage, pushAwayForce, procCoefficient = 1f, retriggerTimeout;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();

        // The hurtbox is a world-aligned box of its scale; it overlaps the hitbox when their extents meet on each hitbox axis.
        static bool Overlaps(HitBox box, HurtBox h)
        {
            var t = box.transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (h.transform.position - t.position);
            Vector3 half = t.lossyScale * 0.5f, hurt = h.transform.lossyScale * 0.5f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = t.rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
                float reach = Mathf.Abs(axis.x * hurt.x) + Mathf.Abs(axis.y * hurt.y) + Mathf.Abs(axis.z * hurt.z);
                if (Mathf.Abs(local[i]) > Mathf.Abs(half[i]) + reach) return false;
            }
            return true;
        }

        // Hits each HealthComponent once per instance whose hurtbox lies inside one of the group's boxes; true when something new was hit.
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            bool any = false;
            foreach (var h in HurtBox.Live())
            {
                var hc = h.healthComponent;
                if (!hc.alive || ignored.Contains(hc) || !Hits.Allowed(h, teamIndex, attacker, attackerFiltering)) continue;
                if (!hitBoxGroup.hitBoxes.Any(b => b && b.gameObject.activeInHierarchy && Overlaps(b, h))) continue;
                ignored.Add(hc);
                any = true;
                hitResults?.Add(h);
                Vector3 from = attacker ? attacker.transform.position : h.transform.position;
                Vector3 push = h.transform.position - from;
                push.y = 0f;
                hc.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient,
                    position = h.transform.position, force = forceVector + (push.sqrMagnitude > 1e-6f ? push.normalized * pushAwayForce : Vector3.zero),
                    damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                });
            }
            return any;
        }
    }

    public partial class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        /// <summary>
        /// Neither mask nor queryTriggerInteraction is read in this stub. RefreshCandidates
        /// measures distance to live hurtboxes instead, while the game overlaps physics colliders
        /// on the masked layers.
        /// </summary>
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = HurtBox.Live().Where(h => Vector3.Distance(h.transform.position, origin) - h.BodyRadius <= radius).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask)
        {
            candidates.RemoveAll(h => !mask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.Where(h => h).ToArray();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(GetHurtBoxes());
    }

    public partial class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, minAngleFilter, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true, filterByDistinctEntity = true;
        public QueryTriggerInteraction queryTriggerInteraction;
        public SortMode sortMode = SortMode.Distance;
        List<(HurtBox h, float dist, float angle)> candidates = new List<(HurtBox, float, float)>();

        // Live bullseye hurtboxes of the masked teams within the distance and angle windows, optionally in line of sight.
        public void RefreshCandidates()
        {
            candidates.Clear();
            foreach (var h in HurtBox.Live())
            {
                if (!h.isBullseye || !h.healthComponent.alive || !teamMaskFilter.HasTeam(h.teamIndex)) continue;
                Vector3 to = h.transform.position - searchOrigin;
                float dist = to.magnitude;
                if (dist < minDistanceFilter || dist > maxDistanceFilter) continue;
                float angle = searchDirection == Vector3.zero || dist < 1e-4f ? 0f : Vector3.Angle(searchDirection, to);
                if (angle < minAngleFilter || angle > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, h.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                candidates.Add((h, dist, angle));
            }
            if (filterByDistinctEntity) candidates = candidates.GroupBy(c => c.h.healthComponent).Select(g => g.OrderBy(c => c.dist).First()).ToList();
            switch (sortMode)
            {
                case SortMode.Distance: candidates = candidates.OrderBy(c => c.dist).ToList(); break;
                case SortMode.Angle: candidates = candidates.OrderBy(c => c.angle).ToList(); break;
                // Closer and better aligned both win: distance scaled up as the angle widens.
                case SortMode.DistanceAndAngle: candidates = candidates.OrderBy(c => c.dist * (1f + c.angle / 45f)).ToList(); break;
            }
        }

        public void FilterOutGameObject(GameObject go) => candidates.RemoveAll(c => c.h.healthComponent.gameObject == go);
        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.h).Where(h => h).ToList();
    }

    public partial struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        static LayerIndex L(int i) => new LayerIndex { intVal = i };
        public static readonly LayerIndex defaultLayer = L(0), ui = L(5), fakeActor = L(8), noCollision = L(9), pickups = L(10),
            world = L(11), entityPrecise = L(12), debris = L(13), projectile = L(14), ragdoll = L(21);
    }
}
