/*
 * Runs the seal as form 1 of a FormController, with form 0 as closed. In Update, holding the form
 * key past releaseHold opens the seal and starts SakuraSealRelease on the Body state machine,
 * while a shorter press closes it. FixedUpdate, only on the authority, drains the reserve while
 * open and closes the seal at zero, or fills it while closed, and charges refuseCost when the
 * refused buff appears. The static TakeDamage hook, on the server only, trims a killing hit on a
 * sealed body to leave 1 health, then adds the cooldown buff and brief invincibility.
 * OnFormChanged keeps the byakugou meshes, aura colours and mastery in step with the form.
 */
using System;
using EntityStates;
using RoR2;
using SakuraMod.Survivors.Sakura.SkillStates;
using SakuraMod.Modules;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace SakuraMod.Survivors.Sakura.Components
{
    //Strength of a Hundred seal: hold the form key to release it, press it to close it. While open
    //the reserve drains and the form adds stats, and a killing blow is refused once per cooldown at
    //a cost to the reserve. While closed the reserve fills from full chakra, charging and healing.
    public class SakuraSeal : MonoBehaviour
    {
        /// <summary>
        /// Tunables shared by every seal. The reserve stays between 0 and max.
        /// </summary>
        public static float max = 100f;
        public static float startReserve = 50f;
        public static float minToRelease = 20f;
        public static float releaseHold = 0.5f;
        public static float fillAtFull = 2f;
        public static float fillCharging = 10f;
        public static float fillHealing = 4f;
        public static float drain = 3f;            //at mastery 1
        public static float drainMasteryCut = 0.04f;
        public static float drainFloor = 1.2f;
        public static float regenFrac = 0.04f;     //of max health per second
        public static float damageAdd = 0.3f;
        public static float armorAdd = 20f;
        public static float speedAdd = 0.1f;
        public static float attackSpeedAdd = 0.1f;
        public static float refuseCooldown = 30f;
        public static float refuseCost = 40f;
        public static float refuseInvuln = 3f;
        public static Color SealPink = new Color(1f, 0.45f, 0.75f);
        public static BuffDef sealBuff, refusedBuff;

        private CharacterBody body;
        private FormController forms;
        private ResourcePool chakra;
        private NinjaChakra ninja;
        private MasteryTracker mastery;

        /// <summary>
        /// holdTime measures the current key hold, and holdUsed stops one hold from firing twice.
        /// hadRefused holds last tick's refused-buff state so the buff's arrival can be spotted.
        /// </summary>
        private float holdTime;
        private bool holdUsed;
        private bool hadRefused;

        public float reserve { get; private set; }
        /// <summary>
        /// Any form index above 0 counts as open.
        /// </summary>
        public bool Active => forms && forms.ActiveForm > 0;

        public static void InitContent()
        {
            sealBuff = Content.CreateAndAddBuff("bdSakuraHundredSeal", null, SealPink, false, false);
            sealBuff.isHidden = true;
            refusedBuff = Content.CreateAndAddBuff("bdSakuraSealRefused", null, new Color(0.7f, 0.3f, 0.5f), false, true);
            refusedBuff.isHidden = true;
            On.RoR2.HealthComponent.TakeDamage += RefuseDeath;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            chakra = GetComponent<ResourcePool>();
            mastery = GetComponent<MasteryTracker>();
            forms = GetComponent<FormController>() ?? gameObject.AddComponent<FormController>();
            forms.mode = FormMode.Stack;
            // Appended only while the list has at most one entry, so a controller that already
            // holds the seal does not get it twice. Release requests index 1.
            if (forms.forms.Count <= 1)
                forms.forms.Add(new FormDef
                {
                    id = "HundredSeal", displayName = "Strength of a Hundred",
                    color = SealPink, buff = sealBuff,
                    damage = () => damageAdd,
                    armor = () => armorAdd,
                    speed = () => speedAdd,
                    attackSpeed = () => attackSpeedAdd,
                    regen = () => body ? body.maxHealth * regenFrac : 0f
                });
            // For example, a reserve of 50 out of 100 shows SEAL 50%.
            forms.abilityStatus = () => $"SEAL {Mathf.RoundToInt(reserve / max * 100f)}%";
            forms.onFormChanged += (from, to) => OnFormChanged(to);
            reserve = startReserve;
        }

        private void Start()
        {
            ninja = GetComponent<NinjaChakra>();
            // Unlocks mastery slot 0 if it is not unlocked yet.
            if (mastery && !mastery.IsUnlocked(0)) mastery.Unlock(0, 1);
            ApplyLook(Active);
        }

        private float Drain()
        {
            // The slot 1 level, at least 1, cuts the drain by 4% per level above 1, with 1.2/s as
            // the lowest rate. Level 11 gives 3*(1-0.4) = 1.8/s, and level 16 or higher gives
            // 1.2/s.
            int lvl = mastery ? Mathf.Max(1, mastery.GetLevel(1)) : 1;
            return Mathf.Max(drainFloor, drain * (1f - drainMasteryCut * (lvl - 1)));
        }

        private void FixedUpdate()
        {
            // The reserve changes only where the body has authority.
            if (!body || !body.hasEffectiveAuthority) return;
            float dt = Time.fixedDeltaTime;
            if (Active)
            {
                reserve = Mathf.Max(0f, reserve - Drain() * dt);
                if (reserve <= 0f) forms.Request(0);
            }
            else
            {
                // Chakra counts as full within 0.5 of usableMax. The rates add up: 2/s when full,
                // 12/s when full and charging, plus 4/s while healing, for 16/s at most, and the
                // reserve is capped at max.
                bool full = chakra && chakra.current >= chakra.usableMax - 0.5f;
                float fill = 0f;
                if (full) fill += fillAtFull;
                if (full && ninja && ninja.isCharging) fill += fillCharging;
                if (SakuraSkillUtil.Healing(gameObject)) fill += fillHealing;
                reserve = Mathf.Min(max, reserve + fill * dt);
            }
            bool refused = body.HasBuff(refusedBuff);
            // Charged once per refusal, on the tick the refused buff first shows up. A reserve of
            // 50 drops to 10, and one of 30 drops to 0.
            if (refused && !hadRefused) reserve = Mathf.Max(0f, reserve - refuseCost);
            hadRefused = refused;
        }

        private void Update()
        {
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;
            // Input is ignored while the UI has focus, the game is paused, or the local user's
            // body is a different one.
            bool key = UiFree() && Input.GetKey(SakuraConfig.FormKey.Value.MainKey);
            if (key) holdTime += Time.deltaTime;

            //the instant the hold qualifies, before the key comes up
            if (key && !holdUsed && !Active && holdTime >= releaseHold)
            {
                // A long hold fires only once. A failed try plays a sound and waits for the key to
                // come up before trying again.
                holdUsed = true;
                if (reserve >= minToRelease && (!body.healthComponent || body.healthComponent.alive)) Release();
                else RoR2.Util.PlaySound("Play_UI_insufficient_funds", gameObject);
            }

            if (!key)
            {
                if (holdTime > 0f && holdTime < releaseHold && Active) forms.Request(0); //a press closes it
                // Releasing the key resets the hold, so the next press starts from zero.
                holdTime = 0f;
                holdUsed = false;
            }
        }

        private void Release()
        {
            // The form opens first. The release state starts only if the current Body state can be
            // interrupted at Skill priority; otherwise the seal opens without it.
            forms.Request(1);
            var mach = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (mach && mach.CanInterruptState(InterruptPriority.Skill))
                mach.SetInterruptState(new SakuraSealRelease(), InterruptPriority.Skill);
        }

        private void OnFormChanged(int to)
        {
            ApplyLook(to > 0);
            //aura colors follow the form: seal pink while open, chakra blue otherwise
            var aura = GetComponent<NinjaChakraAura>();
            if (aura)
            {
                if (to > 0) aura.SetColors(new Color(1f, 0.75f, 0.9f), SealPink, new Color(0.85f, 0.2f, 0.55f));
                else aura.SetColors(new Color(0.62f, 0.88f, 1f), new Color(0.35f, 0.65f, 1f), new Color(0.18f, 0.45f, 1f));
            }
            // Visuals update on any copy where this event fires, but mastery changes only on the
            // authority. The first entry into a form unlocks the mastery slot with the same index.
            if (body && body.hasEffectiveAuthority && mastery)
            {
                if (to > 0 && !mastery.IsUnlocked(to)) mastery.Unlock(to, 1);
                mastery.SetActiveForm(to);
            }
        }

        //shows the byakugou meshes of the worn skin while the seal is open
        private void ApplyLook(bool on)
        {
            var ml = GetComponent<ModelLocator>();
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            // Gives up without changes when the model or its ChildLocator is missing.
            if (!cl) return;
            foreach (string code in SakuraSurvivor.SkinCodes)
            {
                var bodyMesh = cl.FindChild($"SakBody{code}_body");
                // Seal meshes show only for the skin whose body mesh is active; every other skin's
                // seal meshes are switched off.
                bool skinOn = bodyMesh && bodyMesh.gameObject.activeSelf;
                //the two byakugou meshes, body and face
                foreach (string n in new[] { $"SakSeal{code}_body_byakugou", $"SakSeal{code}_kao_byakugou" })
                {
                    var t = cl.FindChild(n);
                    if (t) t.gameObject.SetActive(on && skinOn);
                }
            }
        }

        internal bool UiFree()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            // False with no local user, with UI focus, or when the local user's cached body is
            // another one; otherwise true unless the game is paused.
            if (user == null || user.isUIFocused ||
                (user.cachedBody && user.cachedBody != body))
                return false;
            return !PauseManager.isPaused;
        }

        //the payoff: a killing blow while the seal is open leaves her at 1 health instead
        private static void RefuseDeath(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo info)
        {
            try
            {
                var body = self ? self.body : null;
                // Skipped unless this runs on the server for a living, sealed body that is not in
                // the refuse cooldown or already invincible.
                if (NetworkServer.active && body && info != null && self.alive &&
                    sealBuff && body.HasBuff(sealBuff) && !body.HasBuff(refusedBuff) &&
                    !body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                {
                    float a = body.armor;
                    // Estimates how armor scales the hit. Armor 20 gives 100/120, about 0.833,
                    // armor -50 gives 2-100/150, about 1.33, and a crit doubles the result.
                    float mult = a >= 0f ? 100f / (100f + a) : 2f - 100f / (100f - a);
                    if (info.crit) mult *= 2f;
                    float hp = self.combinedHealth;
                    // For example, with hp 101, armor 20 and damage 150, 150*0.833 = 125 is at
                    // least 100, so damage becomes 100/0.833 = 120, which after armor leaves 1
                    // health.
                    if (info.damage * mult >= hp - 1f && mult > 0f)
                    {
                        info.damage = Mathf.Max(0f, (hp - 1f) / mult);
                        orig(self, info);
                        // The buffs are added only if the trimmed hit left the body alive.
                        if (self.alive)
                        {
                            body.AddTimedBuff(refusedBuff, refuseCooldown);
                            body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, refuseInvuln);
                        }
                        // Returns here so the hit is not applied a second time.
                        return;
                    }
                }
            }
            catch (Exception e) { Log.Error("Sakura seal refuse: " + e); }
            // Reached when the refusal does not apply, so the hit goes through unchanged.
            orig(self, info);
        }
    }
}
