/*
 * Builds a survivor from names and data that the subclass supplies. Initialize records the
 * subclass as the static instance and runs InitializeCharacter. InitializeCharacter loads the
 * asset bundle beside the plugin's file, clones CommandoBody into the body prefab, copies BodyInfo
 * onto it, swaps in the bundle's model with its renderers and hurtbox, builds item displays and
 * the display prefab, then registers the body and a SurvivorDef through Content. The other
 * abstract Initialize methods are not called here and are left to the caller.
 */
using R2API;
using RoR2;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SakuraMod.Modules.Characters
{
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        /// <summary>
        /// Static per closed generic type, so each T has its own instance. It is null until
        /// Initialize runs.
        /// </summary>
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        /// <summary>
        /// These abstract properties have protected setters because InitializeCharacter and
        /// BuildModel write them. The subclass must give them storage.
        /// </summary>
        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public void Initialize()
        {
            // Set before InitializeCharacter so code reached during character setup can already
            // read instance.
            instance = this as T;
            InitializeCharacter();
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        // Loads the bundle, builds the body (a CommandoBody clone) with its model and the display,
        // and registers the body and the SurvivorDef.
        public virtual void InitializeCharacter()
        {
            // The bundle file is looked up in the directory of the plugin's own file.
            // SakuraPlugin.instance must already be set.
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(SakuraPlugin.instance.Info.Location), assetBundleName));
            // The abstract getters are read once, so the body, the model and the display all use
            // the same values.
            BodyInfo info = bodyInfo;
            CustomRendererInfo[] renderers = customRendererInfos;

            // The clone keeps whatever components CommandoBody carries. Later steps look some of
            // them up here: ModelLocator, CharacterDirection and HealthComponent.
            bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyName);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            ApplyBodyInfo(prefabCharacterBody, info);

            BuildModel(renderers);
            // When itemDisplays is null, no rule set is assigned.
            itemDisplays?.SetItemDisplays(prefabCharacterModel);

            // The display prefab is optional. If the bundle lacks it, displayPrefab stays as it
            // was and the SurvivorDef receives that value.
            GameObject displaySource = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (displaySource)
            {
                displayPrefab = PrefabAPI.InstantiateClone(displaySource, displayPrefabName, false);
                CharacterModel displayModel = displayPrefab.GetComponent<CharacterModel>();
                if (!displayModel) displayModel = displayPrefab.AddComponent<CharacterModel>();
                // The display gets renderer infos from its own ChildLocator, using the same
                // renderer list as the body's model.
                displayModel.baseRendererInfos = RendererInfos(displayPrefab.GetComponentInChildren<ChildLocator>(), renderers);
            }

            Content.AddCharacterBodyPrefab(bodyPrefab);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // Every "Body" in the name is removed, so "SakuraHarunoBody" gives "SakuraHaruno".
            survivorDef.cachedName = bodyName.Replace("Body", "");
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            // All tokens share the prefix. A prefix "X_" gives "X_NAME", "X_DESCRIPTION",
            // "X_OUTRO_FLAVOR" and "X_OUTRO_FAILURE".
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// Copies BodyInfo onto the prefab's CharacterBody: tokens and visuals first, then base
        /// stats, then per-level growth.
        /// </summary>
        private static void ApplyBodyInfo(CharacterBody body, BodyInfo info)
        {
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body._defaultCrosshairPrefab = info.crosshair;
            body.preferredPodPrefab = info.podPrefab;

            body.baseMaxHealth = info.maxHealth;
            body.baseRegen = info.healthRegen;
            body.baseArmor = info.armor;
            body.baseDamage = info.damage;
            body.baseAttackSpeed = info.attackSpeed;
            body.baseMoveSpeed = info.moveSpeed;
            body.baseJumpPower = info.jumpPower;
            body.baseJumpCount = info.jumpCount;

            // With autoCalculateLevelStats on, only health, regen and damage growth are set here.
            // Other growth values keep what the Commando clone had.
            body.autoCalculateLevelStats = info.autoCalculateLevelStats;
            body.levelMaxHealth = info.healthGrowth;
            body.levelRegen = info.regenGrowth;
            body.levelDamage = info.damageGrowth;
        }

        // The bundle's model under "ModelBase" in place of Commando's, with CharacterModel and main hurtbox.
        private void BuildModel(CustomRendererInfo[] renderers)
        {
            // The new model goes under a transform named "ModelBase", which is created under the
            // body root if the clone lacks one.
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            Transform modelBase = bodyPrefab.transform.Find("ModelBase");
            if (!modelBase)
            {
                modelBase = new GameObject("ModelBase").transform;
                modelBase.SetParent(bodyPrefab.transform, false);
            }
            // DestroyImmediate removes Commando's model now, not at the end of the frame, so it
            // cannot linger on the prefab beside the new model.
            if (modelLocator.modelTransform) Object.DestroyImmediate(modelLocator.modelTransform.gameObject);

            // The clone is made with registerNetwork false. It is placed at zero local position
            // and rotation under ModelBase, and ModelLocator is pointed at it.
            characterModelObject = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(modelPrefabName), modelPrefabName, false);
            Transform model = characterModelObject.transform;
            model.SetParent(modelBase, false);
            model.localPosition = Vector3.zero;
            model.localRotation = Quaternion.identity;
            modelLocator.modelTransform = model;
            modelLocator.modelBaseTransform = modelBase;

            CharacterDirection direction = bodyPrefab.GetComponent<CharacterDirection>();
            if (direction)
            {
                // CharacterDirection turns ModelBase and drives the first Animator found on the
                // new model.
                direction.targetTransform = modelBase;
                direction.modelAnimator = characterModelObject.GetComponentInChildren<Animator>();
            }

            ChildLocator childLocator = characterModelObject.GetComponent<ChildLocator>();
            // ChildLocator, CharacterModel and HurtBoxGroup are added when the bundle's model
            // lacks them, so later lookups always find them.
            if (!childLocator) childLocator = characterModelObject.AddComponent<ChildLocator>();

            prefabCharacterModel = characterModelObject.GetComponent<CharacterModel>();
            if (!prefabCharacterModel) prefabCharacterModel = characterModelObject.AddComponent<CharacterModel>();
            prefabCharacterModel.body = prefabCharacterBody;
            prefabCharacterModel.baseRendererInfos = RendererInfos(childLocator, renderers);

            HurtBoxGroup hurtBoxGroup = characterModelObject.GetComponent<HurtBoxGroup>();
            if (!hurtBoxGroup) hurtBoxGroup = characterModelObject.AddComponent<HurtBoxGroup>();
            // The hurtbox is wired only if a child named "MainHurtbox" exists. It becomes the
            // group's sole, main and bullseye hurtbox, tied to the body's HealthComponent. Without
            // that child, the group's hurtboxes are not set here.
            Transform mainHurtbox = childLocator.FindChild("MainHurtbox");
            if (mainHurtbox)
            {
                HurtBox hurtBox = mainHurtbox.GetComponent<HurtBox>();
                if (!hurtBox) hurtBox = mainHurtbox.gameObject.AddComponent<HurtBox>();
                hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
                hurtBox.isBullseye = true;
                hurtBox.hurtBoxGroup = hurtBoxGroup;
                hurtBox.indexInGroup = 0;
                hurtBoxGroup.hurtBoxes = new HurtBox[] { hurtBox };
                hurtBoxGroup.mainHurtBox = hurtBox;
                hurtBoxGroup.bullseyeCount = 1;
            }
        }

        // One entry per named child with a Renderer: the given material, else the renderer's own.
        private static CharacterModel.RendererInfo[] RendererInfos(ChildLocator childLocator, CustomRendererInfo[] renderers)
        {
            var infos = new List<CharacterModel.RendererInfo>();
            if (!childLocator) return infos.ToArray();
            foreach (CustomRendererInfo custom in renderers)
            {
                Transform child = childLocator.FindChild(custom.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer) continue;
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = custom.material ? custom.material : renderer.sharedMaterial,
                });
            }
            return infos.ToArray();
        }
    }

    /// <summary>
    /// Defaults are used for any field the subclass leaves unset. ApplyBodyInfo copies every field
    /// except bodyName.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public int sortPosition = 100;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor = 0f;
        public float damage = 12f;
        public float attackSpeed = 1f;
        public float moveSpeed = 7f;
        public float jumpPower = 15f;
        public int jumpCount = 1;

        public bool autoCalculateLevelStats = true;
        public float healthGrowth = 30f;
        public float regenGrowth = 0.2f;
        public float damageGrowth = 2.4f;
    }

    /// <summary>
    /// A null material makes RendererInfos fall back to the renderer's own shared material.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }

    public abstract class ItemDisplaysBase
    {
        /// <summary>
        /// The subclass fills the rule list, and the rules become a new ItemDisplayRuleSet named
        /// "idrs" plus the model's name. That set replaces any set the model already had.
        /// </summary>
        public void SetItemDisplays(CharacterModel characterModel)
        {
            var rules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(rules);
            ItemDisplayRuleSet ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.name = "idrs" + characterModel.name;
            ruleSet.keyAssetRuleGroups = rules.ToArray();
            characterModel.itemDisplayRuleSet = ruleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
