using RoR2;
using UnityEngine;

namespace SurvivorFramework.Defense
{
    // Substitution: once armed, the next hit on the body is negated. She reappears on the ground
    // between minDistance and maxDistance away, a log stays where she stood, and she is
    // invulnerable for invulnSeconds. The cooldown skill does not recharge while armed, so its
    // cooldown starts only when the substitution triggers.
    public class SubstitutionController : MonoBehaviour
    {
        public static float logSeconds = 4f;

        public float minDistance = 8f;
        public float maxDistance = 18f;
        public float invulnSeconds = 0.5f;
        // Damage over time counts as a hit only when this is set; otherwise it passes through.
        public bool negateDamageOverTime;
        // Left where she stood; a bare "SubstitutionLog" object when null.
        public GameObject logPrefab;
        public GenericSkill cooldownSkill;
        public bool armed { get; private set; }

        private CharacterBody body;
        private static bool installed;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // One hook serves every controller: it looks up the victim's own.
            if (installed) return;
            installed = true;
            On.RoR2.HealthComponent.TakeDamage += OnTakeDamage;
        }

        public void Arm()
        {
            armed = true;
        }

        private void FixedUpdate()
        {
            // The skill def took the stock at execute. Holding the stock and the stopwatch at 0
            // keeps the skill from recharging until the substitution triggers.
            if (armed && cooldownSkill)
            {
                cooldownSkill.stock = 0;
                cooldownSkill.rechargeStopwatch = 0f;
            }
        }

        private static void OnTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo info)
        {
            var sub = self && info != null ? self.GetComponent<SubstitutionController>() : null;
            if (sub && sub.Catches(self, info))
            {
                info.rejected = true;
                sub.Trigger();
                return;
            }
            orig(self, info);
        }

        private bool Catches(HealthComponent hc, DamageInfo info)
        {
            if (!armed || !hc.alive) return false;
            // A hit that invincibility already rejects doesn't spend the substitution.
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return false;
            return negateDamageOverTime || (info.damageType.damageType & DamageType.DoT) == 0;
        }

        private void Trigger()
        {
            armed = false;
            Vector3 from = transform.position;
            GameObject log = logPrefab ? Instantiate(logPrefab, from, transform.rotation) : new GameObject("SubstitutionLog");
            log.transform.position = from;
            Destroy(log, logSeconds);

            // A random direction and distance; the ground there is found by a ray from above, and
            // the body keeps its own height over its feet.
            Vector2 dir = Random.insideUnitCircle.normalized;
            if (dir == Vector2.zero) dir = Vector2.right;
            Vector3 to = from + new Vector3(dir.x, 0f, dir.y) * Random.Range(minDistance, maxDistance);
            if (Physics.Raycast(to + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 50f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                to = hit.point + (body ? from - body.footPosition : Vector3.zero);

            var motor = GetComponent<CharacterMotor>();
            if (motor)
            {
                motor.Motor.SetPosition(to, true);
                motor.velocity = Vector3.zero;
            }
            else transform.position = to;

            if (body) body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, invulnSeconds);
        }
    }
}
