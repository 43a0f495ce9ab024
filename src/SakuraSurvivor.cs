/*
 * Builds the playable survivor: its stats, per-skin renderers, entity state machines, skill slots,
 * skins and AI master. InitializeCharacter fixes the order of setup. It loads config first, then
 * registers states, seal and slug content and tokens, then builds machines, skills, skins and
 * master. AddNinjaMechanics runs last. It fills the static effect prefabs and materials that other
 * components read, and it adds behaviour components and hooks to the body prefab. Effect prefabs
 * are only built while their field is null, but SakuraFx results overwrite three of them whenever
 * they exist.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using SakuraMod.Modules;
using SakuraMod.Modules.Characters;
using System.Collections.Generic;
using System.Linq;
using SakuraMod.Survivors.Sakura.Components;
using SakuraMod.Survivors.Sakura.SkillStates;
using SakuraMod.Survivors.Sakura;

namespace SakuraMod.Survivors.Sakura {
    public class SakuraSurvivor : SurvivorBase<SakuraSurvivor> {
        public override string assetBundleName => "sakurabundle";

        public override string bodyName => "SakuraHarunoBody";

        //used when registering your survivor's language tokens
        public override string survivorTokenPrefix => SAKURA_PREFIX;

        public override string masterName => "SakuraHarunoMonsterMaster";

        public override string modelPrefabName => "mdlSakura";
        public override string displayPrefabName => "SakuraDisplay";

        /// <summary>
        /// Every language token is this prefix plus a suffix, e.g. "BRILEREL_SAKURA_" + "NAME"
        /// gives "BRILEREL_SAKURA_NAME".
        /// </summary>
        public const string SAKURA_PREFIX = "BRILEREL_SAKURA_";

        /// <summary>
        /// Shared effect prefabs filled by AddNinjaMechanics. Each is built or looked up only while
        /// still null. GroundCrack, HealPulse and FistBlast are then replaced by the SakuraFx
        /// prefabs when those exist.
        /// </summary>
        public static GameObject SpawnSmoke;
        public static GameObject SpeedLines;
        public static GameObject GroundCrack;
        public static GameObject HealPulse;
        public static GameObject FistBlast;

        // Glowing/technique materials cached for spawning.
        public static Material GlowMaterial;

        // Aura materials.
        public static Material AuraFlameMaterial;
        public static Material AuraBodyMaterial;
        /// <summary>
        /// Loaded in AddNinjaMechanics and passed to SakuraFx.Init together with GlowMaterial.
        /// </summary>
        public static Material FxDotMaterial;

        // Body mesh children that share the body material.
        private static readonly string[] BodyParts = new string[] {
            "SakBody_body", "SakBody_byakugou", "SakBody_kami", "SakBody_kao",
            "SakBody_lower_teeth", "SakBody_tongue", "SakBody_upper_teeth",
            "SakEye_eyelashes"
        };

        // The seal paint set (children of the body).
        private static readonly string[] SealParts = new string[] { "SakSeal_body_byakugou", "SakSeal_kao_byakugou" };

        // Skin suffixes on the mesh and material names: default, 3 and 6.
        public static readonly string[] SkinCodes = new string[] { "", "3", "6" };

        /// <summary>
        /// A new BodyInfo is built on every read, so the portrait is loaded again each time. When
        /// texSakuraPortrait is missing, ?? falls back to texHenryIcon. moveSpeed is read from
        /// SakuraConfig, which is why InitializeCharacter runs SakuraConfig.Init before anything
        /// else.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo {
            bodyName = bodyName,
            bodyNameToken = SAKURA_PREFIX + "NAME",
            subtitleNameToken = SAKURA_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSakuraPortrait") ?? assetBundle.LoadAsset<Texture>("texHenryIcon"),

            bodyColor = new Color(0.95f, 0.55f, 0.7f),
            sortPosition = 102,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = null,

            maxHealth = 150f,
            healthGrowth = 45f,
            healthRegen = 1.5f,
            regenGrowth = .3f,
            damage = 12f,
            damageGrowth = 2.4f,
            moveSpeed = SakuraConfig.MoveSpeed.Value,
            armor = 15f,

            autoCalculateLevelStats = false,
            jumpCount = 2
        };

        /// <summary>
        /// Evaluated on every access, so each read builds a fresh array and loads the skin
        /// materials again.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => GenSkinRenderers();

        /// <summary>
        /// For each skin code, maps every body mesh child to that skin's body material, both eyes
        /// to its eye material and the seal children to its seal material. Child names get the code
        /// inserted after their prefix. With code "3", "SakBody_kao" becomes "SakBody3_kao"; with
        /// the default code "" names stay unchanged. Each code adds 8 + 2 + 2 = 12 entries, so
        /// three codes give 36.
        /// </summary>
        private CustomRendererInfo[] GenSkinRenderers() {
            var infos = new List<CustomRendererInfo>();
            foreach (var code in SkinCodes) {
                var bodyMat = Materials.LoadMaterial(assetBundle, "matSak" + code + "Body");
                var eyeMat = Materials.LoadMaterial(assetBundle, "matSak" + code + "Eye");
                var sealMat = Materials.LoadMaterial(assetBundle, "matSak" + code + "Seal");
                // The seal material is only touched when it loaded. It gets the CUTOUT keyword and
                // a cutoff of 0.5. Each property is guarded by HasProperty, so shaders without it
                // are left as they are.
                if (sealMat) {
                    // cutout alpha
                    sealMat.EnableKeyword("CUTOUT");
                    if (sealMat.HasProperty("_EnableCutout")) sealMat.SetFloat("_EnableCutout", 1f);
                    if (sealMat.HasProperty("_Cutoff")) sealMat.SetFloat("_Cutoff", 0.5f);
                }
                // Both Replace calls run on every name, but only one prefix matches. SakBody_
                // names gain the code after "SakBody", and "SakEye_eyelashes" becomes
                // "SakEye3_eyelashes" for code "3".
                foreach (var p in BodyParts)
                    infos.Add(new CustomRendererInfo {
                        childName = p.Replace("SakBody_", "SakBody" + code + "_").Replace("SakEye_", "SakEye" + code + "_"),
                        material = bodyMat
                    });
                // The eyes are not in BodyParts: they share the eye material, not the body
                // material.
                infos.Add(new CustomRendererInfo { childName = "SakEye" + code + "_eye_l", material = eyeMat });
                infos.Add(new CustomRendererInfo { childName = "SakEye" + code + "_eye_r", material = eyeMat });
                // Seal children follow the same renaming, e.g. "SakSeal_kao_byakugou" becomes
                // "SakSeal6_kao_byakugou" for code "6".
                foreach (var p in SealParts)
                    infos.Add(new CustomRendererInfo {
                        childName = p.Replace("SakSeal_", "SakSeal" + code + "_"),
                        material = sealMat
                    });
            }
            return infos.ToArray();
        }

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => new SakuraItemDisplays();

        //tokens: "BRILEREL_SAKURA_PASSIVE_NAME" / "BRILEREL_SAKURA_PASSIVE_DESCRIPTION"
        //attack1: "BRILEREL_SAKURA_PRIMARY_NAME" / "BRILEREL_SAKURA_PRIMARY_DESCRIPTION"
        //attack2: "BRILEREL_SAKURA_SECONDARY_NAME" / "BRILEREL_SAKURA_SECONDARY_DESCRIPTION"
        //utility: "BRILEREL_SAKURA_UTILITY_NAME" / "BRILEREL_SAKURA_UTILITY_DESCRIPTION"
        //special: "BRILEREL_SAKURA_SPECIAL_NAME" / "BRILEREL_SAKURA_SPECIAL_DESCRIPTION"

        public override AssetBundle assetBundle { get; protected set; }
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter() {
            // Must come first: bodyInfo reads SakuraConfig.MoveSpeed, and AddNinjaMechanics reads
            // NoFallDamage.
            SakuraConfig.Init();
            base.InitializeCharacter();

            SakuraStates.Init();
            // Register the seal entity before tokens and skills reference it.
            Components.SakuraSeal.InitContent();
            Components.SakuraKatsuyu.InitContent();
            SakuraTokens.Init();

            // Runs before InitializeSkills, whose skill defs name the Body, Weapon and Weapon2
            // machines created here.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            //can be used for hit pause or screenshake
            Prefabs.SetupHitBoxGroup(characterModelObject, "MeleeGroup", "MeleeHitbox");

            // Runs after skills and skins are built, so its flags, states and components are added
            // to the finished body prefab.
            AddNinjaMechanics();
        }

        /// <summary>
        /// Sets body flags, loads effect materials, fills the shared effect prefabs and swaps in
        /// the spawn and death states. It then adds the movement, resource, defense, form, seal,
        /// tilt and slug components and installs their static hooks.
        /// </summary>
        private void AddNinjaMechanics() {
            // Sprint in any direction.
            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.SprintAnyDirection;
            // These three materials are reloaded on every call, unlike the effect prefabs below,
            // which are only built while still null.
            GlowMaterial = assetBundle.LoadAsset<Material>("matSakGlow");
            AuraFlameMaterial = assetBundle.LoadAsset<Material>("matSakAuraFlame");
            AuraBodyMaterial = assetBundle.LoadAsset<Material>("matSakAuraBody");
            // If the build returns null, no effect def is registered, a warning is logged and
            // SpawnSmoke stays null.
            if (!SpawnSmoke) {
                SpawnSmoke = SurvivorFramework.Ninja.NinjaSmoke.Build(
                    assetBundle.LoadAsset<Material>("matSakFxDot"), "SakuraSmokePuff");
                if (SpawnSmoke) Content.CreateAndAddEffectDef(SpawnSmoke);
                else Log.Warning("matSakFxDot missing: no spawn smoke");
            }
            // Uses the same dot material as the smoke, plus a 0.5 value and a sound name passed
            // straight to the builder. A failed build here is not logged.
            if (!SpeedLines) {
                SpeedLines = SurvivorFramework.Ninja.NinjaSpeedLines.Build(
                    assetBundle.LoadAsset<Material>("matSakFxDot"), "SakuraSpeedLines", 0.5f, "Play_commando_shift");
                if (SpeedLines) Content.CreateAndAddEffectDef(SpeedLines);
            }
            // Find takes a label followed by candidate vanilla effect paths. Unlike the built
            // effects above, no effect def is added for the result here.
            if (!GroundCrack)
                GroundCrack = SurvivorFramework.Effects.VanillaEffects.Find(
                    "Sakura ground crack",
                    "Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam",
                    "Prefabs/Effects/ImpactEffects/ParentSlamEffect",
                    "Prefabs/Effects/ImpactEffects/PodGroundImpact");
            if (!HealPulse)
                HealPulse = SurvivorFramework.Effects.VanillaEffects.Find(
                    "Sakura heal pulse",
                    "Prefabs/Effects/TPHealingNovaEffect",
                    "Prefabs/Effects/HealingNovaEffect",
                    "Prefabs/Effects/ShrineHealingEffect",
                    "Prefabs/Effects/HealthOrbEffect");
            if (!FistBlast) {
                // LoaderGroundSlam has its own ring; omni shells are the fallback.
                var fistSource = SurvivorFramework.Effects.VanillaEffects.Find(
                    "Sakura seal fist blast",
                    "Prefabs/Effects/ImpactEffects/LoaderGroundSlam",
                    "Prefabs/Effects/OmniEffect/OmniExplosionVFXCommandoGrenade",
                    "Prefabs/Effects/ImpactEffects/ExplosionVFX",
                    "Prefabs/Effects/OmniEffect/OmniExplosionVFX");
                // The found effect is cloned under a new name with network registration off, then
                // tinted. The main tint is SealPink, with a light pink second colour and a ramp
                // from dark rose through SealPink to near white. Only then is it registered as an
                // effect def.
                if (fistSource) {
                    FistBlast = PrefabAPI.InstantiateClone(fistSource, "SakuraSealFistBlast", false);
                    var sealPink = SakuraMod.Survivors.Sakura.Components.SakuraSeal.SealPink;
                    SurvivorFramework.Effects.EffectRecolor.Tint(
                        FistBlast,
                        sealPink,
                        new Color(1f, 0.8f, 0.92f),
                        SurvivorFramework.Effects.EffectRecolor.MakeRamp(
                            new Color(0.6f, 0.1f, 0.35f), sealPink, new Color(1f, 0.9f, 0.96f),
                            "SakuraPinkRamp"));
                    Content.CreateAndAddEffectDef(FistBlast);
                }
            }
            // Loaded again here even though the smoke and lines loaded the same asset; SakuraFx
            // receives it through this field.
            FxDotMaterial = assetBundle.LoadAsset<Material>("matSakFxDot");
            SakuraFx.Init(FxDotMaterial, GlowMaterial);
            // SakuraFx prefabs take priority: when Crater, Heal or CraterPink exist, they
            // overwrite the vanilla-based prefabs found above.
            if (SakuraFx.Crater) GroundCrack = SakuraFx.Crater;
            if (SakuraFx.Heal) HealPulse = SakuraFx.Heal;
            if (SakuraFx.CraterPink) FistBlast = SakuraFx.CraterPink;

            // Replaces the initial state of every machine named "Body", and the body's preferred
            // initial state, with the smoke spawn. This overrides the SpawnTeleporterState passed
            // in InitializeEntityStateMachines.
            var spawnState = new SerializableEntityStateType(typeof(SurvivorFramework.Ninja.NinjaSpawnSmoke));
            foreach (var esm in bodyPrefab.GetComponents<EntityStateMachine>())
                if (esm.customName == "Body") esm.initialStateType = spawnState;
            prefabCharacterBody.preferredInitialStateType = spawnState;

            // Own state when defeated.
            var deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Without a CharacterDeathBehavior, the body keeps its existing death state.
            if (deathBehavior)
                deathBehavior.deathState = new SerializableEntityStateType(typeof(SakuraMod.Survivors.Sakura.SkillStates.SakuraDeath));

            // Fall damage immunity depends on config, read once when the prefab is built.
            // SprintAnyDirection, above, is set unconditionally.
            if (SakuraConfig.NoFallDamage.Value)
                prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            bodyPrefab.AddComponent<SurvivorFramework.Movement.SurfaceWalker>();
            bodyPrefab.AddComponent<SurvivorFramework.Resources.ResourcePool>();
            bodyPrefab.AddComponent<SurvivorFramework.Mastery.MasteryTracker>();
            bodyPrefab.AddComponent<SakuraNinja>();
            bodyPrefab.AddComponent<SakuraAirDash>();
            // Beat the final hit with log-substitution active: escape on a log instead.
            var substitution = bodyPrefab.AddComponent<SurvivorFramework.Defense.SubstitutionController>();
            // The distance range, invulnerability time and damage-over-time option are handed to
            // SubstitutionController, which decides how they are used.
            substitution.minDistance = 8f;
            substitution.maxDistance = 18f;
            substitution.invulnSeconds = 0.5f;
            substitution.negateDamageOverTime = true;
            // Decoy log with cut-side and bark materials.
            var logSource = assetBundle.LoadAsset<GameObject>("SubLog");
            if (logSource) {
                // Includes inactive children. Each renderer's name minus "SubLog" selects its
                // material, so "SubLogBark" loads "matSakSubLogBark".
                foreach (var r in logSource.GetComponentsInChildren<Renderer>(true)) {
                    var side = r.name.Replace("SubLog", "");
                    var mat = Materials.LoadMaterial(assetBundle, "matSakSubLog" + side);
                    // Every loaded material except Bark becomes a double-sided cutout. A renderer
                    // whose material fails to load keeps the one it had.
                    if (mat && side != "Bark") {
                        // Cut sides are cross-section plates: draw both faces.
                        mat.EnableKeyword("CUTOUT");
                        if (mat.HasProperty("_EnableCutout")) mat.SetFloat("_EnableCutout", 1f);
                        if (mat.HasProperty("_Cull")) mat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                    }
                    if (mat) r.sharedMaterial = mat;
                }
                // Only set when the bundle has the log. Otherwise logPrefab keeps the controller's
                // own value, as the warning says.
                substitution.logPrefab = logSource;
            } else Log.Warning("SubLog missing from the bundle: placeholder log");
            Components.SakuraCorpseLaunch.Install();
            // Technique forms: track the live state.
            bodyPrefab.AddComponent<SurvivorFramework.Forms.FormController>();
            // The seal fist is charge-tracking, so it lives on the body, not the fist state.
            bodyPrefab.AddComponent<Components.SakuraSeal>();
            // The seal gestures keep their own one-button cooldown: they are not techniques.
            bodyPrefab.AddComponent<Components.SakuraSealTechnique>();
            Components.SakuraTechniqueIcon.InstallHooks();
            bodyPrefab.AddComponent<Components.SakuraTilt>();
            bodyPrefab.AddComponent<Components.SakuraKatsuyu>();
            Components.SakuraKatsuyuIcon.InstallHooks();
            // Static field; it stays null with only a warning when the asset is missing.
            Components.SakuraKatsuyu.SlugPrefab = assetBundle.LoadAsset<GameObject>("KatsuyuSlug");
            if (Components.SakuraKatsuyu.SlugPrefab) {
                // One material on every slot of the slug.
                var slugMat = Materials.LoadMaterial(assetBundle, "matSakKatsuyu");
                foreach (var r in Components.SakuraKatsuyu.SlugPrefab.GetComponentsInChildren<Renderer>(true))
                    r.sharedMaterials = System.Linq.Enumerable.Repeat(slugMat, Mathf.Max(1, r.sharedMaterials.Length)).ToArray();
            } else Log.Warning("KatsuyuSlug missing from the bundle");
            Components.SakuraTilt.InstallHooks();
        }

        /// <summary>
        /// Clearing first means no machine from the cloned body survives. Weapon2 is a separate
        /// machine, so substitution, the special and the slug summon can run while Weapon is busy
        /// with attacks.
        /// </summary>
        public override void InitializeEntityStateMachines() {
            //clear existing state machines from your cloned body
            //I only did this because the commando's main state had other character's skills in the state machine
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main "body" state machine
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SurvivorFramework.Ninja.NinjaMain), typeof(SpawnTeleporterState));

            //the "weapon" one is your typical attacking state machine
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        /// <summary>
        /// Falls back to the named default sprite when the first is missing; if both are missing
        /// the result is null.
        /// </summary>
        private Sprite Icon(string name, string fallback = "texPrimaryIcon")
            => assetBundle.LoadAsset<Sprite>(name) ?? assetBundle.LoadAsset<Sprite>(fallback);

        /// <summary>
        /// For each slot, the generic skill and its family are created before the defs are added to
        /// it. The utility family holds two variants: the dash on Body and substitution on Weapon2.
        /// </summary>
        public override void InitializeSkills() {
            //remove the genericskills from the commando body we cloned
            Skills.ClearGenericSkills(bodyPrefab);
            //add our own
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // Built with the positional SkillDefInfo constructor. stepCount and stepGraceDuration
            // are set afterwards on the returned combo def.
            var shannaro = Skills.CreateSkillDef<SakuraComboSkillDef>(new SkillDefInfo(
                "SakuraShannaro",
                SAKURA_PREFIX + "PRIMARY_NAME",
                SAKURA_PREFIX + "PRIMARY_DESCRIPTION",
               Icon("texSakPrimaryIcon"),
                new SerializableEntityStateType(typeof(SakuraCombo)),
                "Weapon",
                true));
            // Three-step combo with a grace window between hits.
            shannaro.stepCount = 3;
            shannaro.stepGraceDuration = 0.6f;
            Skills.AddPrimarySkills(bodyPrefab, shannaro);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            Skills.AddSecondarySkills(bodyPrefab,
                Skills.CreateSkillDef<SakuraAttackSkillDef>(new SkillDefInfo {
                    skillName = "SakuraCherryBlossomImpact",
                    skillNameToken = SAKURA_PREFIX + "SECONDARY_NAME",
                    skillDescriptionToken = SAKURA_PREFIX + "SECONDARY_DESCRIPTION",
                    skillIcon = Icon("texSakSecondaryIcon", "texSecondaryIcon"),

                    activationState = new SerializableEntityStateType(typeof(SakuraImpact)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.Skill,

                    baseRechargeInterval = 5f,

                    isCombatSkill = true,
                    mustKeyPress = false,
                })
            );

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // Runs on Body at PrioritySkill with a recharge interval of 0 and a single stock. Its
            // cost is the resourceCost of 20, set after creation.
            var ninjaDash = Skills.CreateSkillDef<SakuraDodgeSkillDef>(new SkillDefInfo {
                skillName = "SakuraNinjaDash",
                skillNameToken = SAKURA_PREFIX + "UTILITY_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "UTILITY_DESCRIPTION",
                skillIcon = Icon("texSakUtilityIcon", "texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(SakuraDodge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            // resourceCost is not part of SkillDefInfo, so it is set on the typed def once it
            // exists.
            ninjaDash.resourceCost = 20f;
            // On the old utility cooldown, beside the dash.
            var substitutionSkill = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "SakuraSubstitution",
                skillNameToken = SAKURA_PREFIX + "UTILITY_SUB_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "UTILITY_SUB_DESCRIPTION",
                skillIcon = Icon("texSakSubstitutionIcon", "texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(SakuraSubstitution)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = 5f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            // Both defs go into one family, so they are alternative choices for the utility slot.
            Skills.AddUtilitySkills(bodyPrefab, ninjaDash, substitutionSkill);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // A ResourceSkillDef on Weapon2 with a 4 second recharge and a resourceCost of 10, set
            // below. Unlike the dash, it cancels sprinting when used.
            var channelSkill = Skills.CreateSkillDef<SurvivorFramework.Skills.ResourceSkillDef>(new SkillDefInfo {
                skillName = "SakuraMysticalPalm",
                skillNameToken = SAKURA_PREFIX + "SPECIAL_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "SPECIAL_DESCRIPTION",
                skillIcon = Icon("texSakSpecialIcon", "texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(SakuraMysticalPalm)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = 4f,

                isCombatSkill = false,
                mustKeyPress = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
            });
            channelSkill.resourceCost = 10f;
            Skills.AddSpecialSkills(bodyPrefab, channelSkill);

            // The technique and slug skills each get their own named generic skill, outside the
            // four standard slots.
            AddTechniqueSkill();
            AddKatsuyuSkill();

            // Passive slot: own name and description.
            var locator = bodyPrefab.GetComponent<SkillLocator>();
            // The passive is only set when the body has a SkillLocator.
            if (locator)
                locator.passiveSkill = new SkillLocator.PassiveSkill {
                    enabled = true,
                    skillNameToken = SAKURA_PREFIX + "PASSIVE_NAME",
                    skillDescriptionToken = SAKURA_PREFIX + "PASSIVE_DESCRIPTION",
                    icon = Icon("texSakPassiveIcon", "texPassiveIcon"),
                };
        }

        // A card's timer belongs to it alone: its own family and request key, never shared.
        private void AddTechniqueSkill() {
            // Only baseDef is added to the family. powerDef joins no family here; both defs are
            // handed to SakuraSealTechnique through its static Def and BaseDef.
            var generic = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, Components.SakuraSealTechnique.SkillName, true);
            // Recharges on SakuraSealTechnique.cooldownTime, while baseDef uses baseCooldown. With
            // fullRestockOnAssign off, assigning either def does not refill its stock.
            var powerDef = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "SakuraSealFist",
                skillNameToken = SAKURA_PREFIX + "TECH_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "TECH_DESCRIPTION",
                skillIcon = Icon("texSakTechIcon", "texSpecialIcon"),

                activationStateMachineName = "Body",

                baseRechargeInterval = Components.SakuraSealTechnique.cooldownTime,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            var baseDef = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "SakuraChakraFist",
                skillNameToken = SAKURA_PREFIX + "TECH_BASE_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "TECH_BASE_DESCRIPTION",
                skillIcon = Icon("texSakTechBaseIcon", "texSpecialIcon"),

                activationStateMachineName = "Body",

                baseRechargeInterval = Components.SakuraSealTechnique.baseCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            Skills.AddSkillsToFamily(generic.skillFamily, baseDef);
            Components.SakuraSealTechnique.Def = powerDef;
            Components.SakuraSealTechnique.BaseDef = baseDef;
        }

        // Separate cooldown on its own key.
        private void AddKatsuyuSkill() {
            // A single def in its own family on Weapon2, with SakuraKatsuyu.cooldownTime as its
            // recharge. The def is also published on SakuraKatsuyu.Def.
            var generic = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, Components.SakuraKatsuyu.SkillName, true);
            var def = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "SakuraKatsuyu",
                skillNameToken = SAKURA_PREFIX + "KATSUYU_NAME",
                skillDescriptionToken = SAKURA_PREFIX + "KATSUYU_DESCRIPTION",
                skillIcon = Icon("texSakKatsuyuIcon", "texUtilityIcon"),

                activationStateMachineName = "Weapon2",
                baseRechargeInterval = Components.SakuraKatsuyu.cooldownTime,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            Skills.AddSkillsToFamily(generic.skillFamily, def);
            Components.SakuraKatsuyu.Def = def;
        }

        /// <summary>
        /// Builds one SkinDef per entry of SkinCodes, in that order. Each skin activates only the
        /// renderers whose name prefix ends in its digit.
        /// </summary>
        public override void InitializeSkins() {
            #region RefreshSkinDefs
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            var rendererInfos = prefabCharacterModel.baseRendererInfos;
            // Jonin and Last use their own skins.
            var skinTokens = new[] { "SAKURA_DEFAULT_SKIN", "SAKURA_JONIN_SKIN", "SAKURA_LAST_SKIN" };
            var skinIcons = new[] { "texSakSkinIcon", "texSakSkin3Icon", "texSakSkin6Icon" };
            var skins = new List<SkinDef>();
            for (int i = 0; i < SkinCodes.Length; i++) {
                string code = SkinCodes[i];
                var setups = new List<SkinDefParams.GameObjectActivation>();
                foreach (var r in rendererInfos) {
                    // Entries with no renderer are skipped and get no activation entry.
                    if (!r.renderer) continue;
                    string rname = r.renderer.name;
                    string prefix = rname.Split('_')[0];
                    // "SakBody3_kao" splits to the prefix "SakBody3", whose last character gives
                    // rcode "3". "SakBody_kao" gives the prefix "SakBody" and rcode "", which
                    // matches the default skin's code "".
                    string rcode = prefix.Length > 0 && char.IsDigit(prefix[prefix.Length - 1]) ? prefix.Substring(prefix.Length - 1) : "";
                    setups.Add(new SkinDefParams.GameObjectActivation {
                        gameObject = r.renderer.gameObject,
                        shouldActivate = rcode == code && !rname.StartsWith("SakSeal"),
                    });
                }
                // Every skin gets the same full rendererInfos and differs only in its activations.
                // A missing skin icon falls back to texSakSkinIcon.
                var skin = Skins.CreateSkinDef(skinTokens[i],
                    Icon(skinIcons[i], "texSakSkinIcon"),
                    rendererInfos,
                    prefabCharacterModel.gameObject,
                    null);
                // Replaces any activations CreateSkinDef set with the list built above.
                skin.skinDefParams.gameObjectActivations = setups.ToArray();
                skins.Add(skin);
            }
            skinController.skins = skins.ToArray();
            #endregion
        }

        public override void InitializeCharacterMaster() {
            // The AI master is cloned from the Merc doppelganger master under masterName.
            Prefabs.CloneDopplegangerMaster(bodyPrefab, masterName, "Merc");
        }
    }
}
