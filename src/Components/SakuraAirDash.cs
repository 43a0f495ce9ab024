/*
 * Three components for a ninja survivor. SakuraAirDash keeps one spent flag: a dash begun off a
 * surface sets it, and touching a surface clears it. SakuraCorpseLaunch has a static death
 * handler, registered by Install, that runs on the server. It attaches itself to bodies Sakura
 * kills and sets their flight velocity, team and damage, and then each physics step hits every
 * enemy the body passes through, each once, until the flight ends. SakuraFistGlow builds a
 * camera-facing quad and a point light under the right hand and resizes both from charge every
 * frame until Remove destroys them.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SurvivorFramework.Movement;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.Components
{
    // One dash in the air: a dash taken off a surface spends it, and touching any surface
    // gives it straight back.
    public class SakuraAirDash : MonoBehaviour
    {
        private CharacterMotor motor;
        /// <summary>
        /// Only a dash started away from a surface sets this, and FixedUpdate clears it on contact,
        /// so dashes from the ground never use up the air dash.
        /// </summary>
        private bool spent;

        /// <summary>
        /// True while the dash is unspent, or on any surface even before FixedUpdate has cleared
        /// the flag: after an air dash off a surface it reads false, and on touching a wall it
        /// reads true that same moment.
        /// </summary>
        public bool Available { get { return !spent || OnSurface; } }

        private void Awake()
        {
            motor = GetComponent<CharacterMotor>();
        }

        public void OnDash()
        {
            if (!OnSurface) spent = true;
        }

        private bool OnSurface
        {
            // Uses the combo state's OnSurface test, so the dash and the combo agree on what
            // counts as touching a surface.
            get { return SakuraMod.Survivors.Sakura.SkillStates.SakuraCombo.OnSurface(gameObject); }
        }

        // Polled so the dash comes back the moment she touches a surface.
        private void FixedUpdate()
        {
            if (spent && OnSurface) spent = false;
        }
    }

    // A body Sakura kills with her own hit, or one killed by a body she already launched,
    // is flung away from the blow and hits enemies it flies through.
    public class SakuraCorpseLaunch : MonoBehaviour
    {
        // While a launched body is still flying, other enemies passing through it take
        // this multiple of her damage, once each.
        public static float damageCoef = 4f;

        /// <summary>
        /// Multiplied by the unit direction of the flying body's current velocity to push each
        /// enemy it strikes.
        /// </summary>
        public static float hitForce = 1500f;

        public static void Install()
        {
            // Nothing is launched until this subscribes the handler to the global death event.
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
        }

        private static void OnDeath(DamageReport r)
        {
            try
            {
                // Only the server launches bodies, and only when both the victim and the attacker
                // still have bodies.
                if (!NetworkServer.active || r == null || !r.victimBody || !r.attackerBody) return;
                // The killer must carry a SakuraNinja component.
                if (!r.attackerBody.GetComponent<SakuraNinja>()) return;
                // her own direct hit, or a body she already launched
                DamageInfo di = r.damageInfo;
                // A flying body deals its damage with its own object as inflictor and Sakura as
                // attacker, so a kill it makes passes this test and the check above, and launches
                // are chained from body to body.
                if (di == null || (di.inflictor != r.attacker && !(di.inflictor && di.inflictor.GetComponent<SakuraCorpseLaunch>()))) return;
                // once per body
                if (r.victimBody.GetComponent<SakuraCorpseLaunch>()) return;

                // The push starts at the flying body when one made the kill and at Sakura's core
                // otherwise, so a chained body flies away from whatever struck it.
                Vector3 from = di.inflictor && di.inflictor != r.attacker ? di.inflictor.transform.position : r.attackerBody.corePosition;
                Vector3 dir = r.victimBody.corePosition - from;
                // Flattened so the launch stays horizontal and all height comes from lift.
                dir.y = 0f;
                // When the victim sits almost exactly on the push origin (squared distance under
                // 0.001), her aim direction or her facing is used instead; if that is straight up,
                // the flattened vector is zero, Normalize leaves it zero, and the body only rises.
                if (dir.sqrMagnitude < 0.001f) dir = r.attackerBody.inputBank ? r.attackerBody.inputBank.aimDirection : r.attackerBody.transform.forward;
                dir.y = 0f;
                dir.Normalize();

                // Start runs after this handler returns, so the fields set below are already in
                // place when Start applies the velocity.
                SakuraCorpseLaunch l = r.victimBody.gameObject.AddComponent<SakuraCorpseLaunch>();
                l.attacker = r.attacker;
                l.team = r.attackerBody.teamComponent ? r.attackerBody.teamComponent.teamIndex : TeamIndex.Player;
                // Fixed at the moment of the kill: Sakura's damage stat times damageCoef, for
                // example 12 × 4 = 48 per enemy hit.
                l.damage = r.attackerBody.damage * damageCoef;
                // For a direction of (1,0,0) this gives (32, 12, 0): 32 sideways and 12 upward.
                l.vel = dir * speed + Vector3.up * lift;
            }
            catch (System.Exception e) { Log.Error("Sakura corpse launch: " + e); }
        }

        public static float speed = 32f;
        public static float lift = 12f;
        /// <summary>
        /// Longest flight in seconds before the body stops hitting anything.
        /// </summary>
        public static float flyTime = 1.4f;
        /// <summary>
        /// Added to the flying body's own radius to size the hit sphere.
        /// </summary>
        public static float hitRadius = 1.5f;

        private GameObject attacker;
        private TeamIndex team;
        private CharacterBody body;
        private float age;
        private float damage;
        private Vector3 vel;
        /// <summary>
        /// Keeps each enemy to a single hit per flight; Start seeds it with the flying body's own
        /// health.
        /// </summary>
        private readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            if (body && body.characterMotor)
            {
                // Set, not added, so the launch replaces whatever velocity the body had.
                body.characterMotor.Motor.ForceUnground(0.1f);
                body.characterMotor.velocity = vel;
            }
            else if (body && body.rigidbody)
            {
                // The rigidbody must be made non-kinematic, or the velocity set next would have no
                // effect.
                body.rigidbody.isKinematic = false;
                body.rigidbody.velocity = vel;
            }
            if (body && body.healthComponent) hit.Add(body.healthComponent);
        }

        private void FixedUpdate()
        {
            // Disabling stops these updates but leaves the component attached, so the
            // once-per-body check in OnDeath still refuses to launch this body a second time.
            if (!NetworkServer.active || !body) { enabled = false; return; }
            age += Time.fixedDeltaTime;
            if (age > flyTime) { enabled = false; return; }
            // landing ends the flight
            if (age > 0.15f && body.characterMotor && body.characterMotor.isGrounded) { enabled = false; return; }

            SphereSearch s = new SphereSearch
            {
                origin = body.corePosition,
                radius = body.radius + hitRadius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
            };
            // Keeps only enemies of Sakura's team, with one hurtbox for each entity.
            s.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(team))
                .FilterCandidatesByDistinctHurtBoxEntities();
            foreach (HurtBox h in s.GetHurtBoxes())
            {
                HealthComponent hc = h ? h.healthComponent : null;
                if (!hc || !hc.alive || hit.Contains(hc)) continue;
                hit.Add(hc);
                // Bodies with a motor push along their current arc, and rigidbody bodies push
                // along the launch velocity.
                Vector3 f = (body.characterMotor ? body.characterMotor.velocity : vel).normalized;
                // The inflictor is this body, so an enemy this hit kills is launched in turn.
                hc.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = gameObject,
                    damage = damage,
                    crit = false,
                    procCoefficient = 0.5f,
                    position = h.transform.position,
                    force = f * hitForce,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.Generic,
                });
            }
        }
    }

    // A glowing bead at Sakura's right hand that grows and brightens with the charge
    // it holds.
    public class SakuraFistGlow : MonoBehaviour
    {
        /// <summary>
        /// Used both for the material tint and for the light colour.
        /// </summary>
        public static Color Tint = new Color(0.45f, 0.8f, 1f);
        public static float sizeMin = 0.25f, sizeMax = 1.1f, lightMin = 1.5f, lightMax = 6f;
        // 0 small and dim, 1 big and bright
        public float charge;

        private Transform quad;
        private Light lamp;
        private Material mat;

        /// <summary>
        /// Returns null when the model has no child locator or no HandR child. The caller keeps the
        /// result, sets charge on it, and later passes it to Remove.
        /// </summary>
        public static SakuraFistGlow Attach(BaseState s)
        {
            ChildLocator cl = s.GetModelChildLocator();
            Transform hand = cl ? cl.FindChild("HandR") : null;
            if (!hand) return null;
            GameObject go = new GameObject("SakuraFistGlow");
            // False keeps a zero local offset, so the bead sits on the hand itself.
            go.transform.SetParent(hand, false);
            return go.AddComponent<SakuraFistGlow>();
        }

        private void Awake()
        {
            // A quad turned to face the camera, with a point light beside it.
            GameObject q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // Removing the collider stops the bead from blocking or taking hits.
            Destroy(q.GetComponent<Collider>());
            q.transform.SetParent(transform, false);
            quad = q.transform;
            MeshRenderer mr = q.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // A copy of the material per bead lets the tint change without changing the shared
            // asset; OnDestroy frees the copy. With no glow material the quad is hidden and only
            // the light shows.
            if (SakuraSurvivor.GlowMaterial)
            {
                mat = new Material(SakuraSurvivor.GlowMaterial);
                // Shaders name their colour either way, so both names are tried.
                if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", Tint);
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", Tint);
                mr.sharedMaterial = mat;
            }
            else mr.enabled = false;

            lamp = gameObject.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = Tint;
            lamp.intensity = 2f;
            // Runs once here so the first frame is already sized: at charge 0 the quad is 0.25
            // across and the light range is 1.5.
            Apply();
        }

        private void LateUpdate()
        {
            Apply();
            Camera cam = Camera.main;
            // Turns the quad's forward axis away from the camera, the side from which a Unity quad
            // is drawn.
            if (cam && quad) quad.rotation = Quaternion.LookRotation(quad.position - cam.transform.position, cam.transform.up);
        }

        private void Apply()
        {
            float t = Mathf.Clamp01(charge);
            // A ±8% pulse at 25 radians per second, about four beats a second.
            float breath = 1f + 0.08f * Mathf.Sin(Time.time * 25f);
            // At charge 0.5 the size is 0.675 before the pulse, and charge is clamped first, so
            // values outside 0 to 1 act as 0 or 1.
            if (quad) quad.localScale = Vector3.one * Mathf.Lerp(sizeMin, sizeMax, t) * breath;
            // At charge 0.5 the range is 3.75.
            if (lamp) lamp.range = Mathf.Lerp(lightMin, lightMax, t);
        }

        private void OnDestroy()
        {
            // Frees only the material copy made in Awake.
            if (mat) Destroy(mat);
        }

        /// <summary>
        /// Takes the reference by ref so the caller's field is cleared, and destroys the whole
        /// object made by Attach, quad and light included.
        /// </summary>
        public static void Remove(ref SakuraFistGlow g)
        {
            if (g) Destroy(g.gameObject);
            g = null;
        }
    }
}
