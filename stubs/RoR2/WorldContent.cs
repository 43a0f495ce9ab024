// Stand-in for RoR2's content loading, catalogs, language and legacy resources (not the real game): the few game prefabs are blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    public static partial class RoR2Application
    {
        public static Action onLoad;
    }

    public partial class Language
    {
        /// <summary>
        /// Reads only the R2API.LanguageAPI.tokens table, so there is no current-language lookup or
        /// English fallback as in the game; a null or unknown token comes back unchanged.
        /// </summary>
        public static string GetString(string token) => token != null && R2API.LanguageAPI.tokens.TryGetValue(token, out var s) ? s : token;
    }

    public static partial class BodyCatalog
    {
        internal static readonly List<GameObject> bodies = new List<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => bodies;
        public static GameObject FindBodyPrefab(string bodyName) => bodies.FirstOrDefault(b => b && b.name == bodyName?.Replace("(Clone)", ""));
    }

    public static partial class MasterCatalog
    {
        internal static readonly List<GameObject> masters = new List<GameObject>();
        public static IEnumerable<GameObject> allMasters => masters;
        public static GameObject FindMasterPrefab(string name) => masters.FirstOrDefault(m => m && m.name == name);
    }

    public static partial class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivors;
    }

    public static partial class EntityStateCatalog
    {
        public static readonly List<Type> stateTypes = new List<Type>();
    }

    public static partial class EffectCatalog
    {
        public static readonly List<EffectDef> effectDefs = new List<EffectDef>();
    }

    public static partial class BuffCatalog
    {
        public static BuffDef[] buffDefs = new BuffDef[0];
        public static int buffCount => buffDefs.Length;
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < buffDefs.Length ? buffDefs[(int)i] : null;
    }

    // The few game assets the mod loads by path, built once as blank placeholder prefabs.
    public static partial class LegacyResourcesAPI
    {
        static Dictionary<string, UnityEngine.Object> assets;

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (assets == null) Build();
            // Only the paths registered in Build resolve, each to a blank placeholder object,
            // while the game loads its full asset set; every other path, a null one included,
            // gives null. The first call builds the table.
            return path != null && assets.TryGetValue(path, out var o) ? o as T : null;
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            StandIn.Engine.MarkPrefab(go);
            return go;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            return go;
        }

        // CommandoBody/MercBody: the components of the contract's body prefab, with model "ModelBase/<model>" holding one bullseye hurtbox.
        static GameObject Body(string name, string modelName)
        {
            var go = Prefab(name);
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            body.autoCalculateLevelStats = true;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            var hc = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            go.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<InputBankTest>();
            var dir = go.AddComponent<CharacterDirection>();
            var bodyEsm = go.AddComponent<EntityStateMachine>();
            bodyEsm.customName = "Body";
            bodyEsm.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            bodyEsm.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyEsm;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weapon };
            var skills = new GenericSkill[4];
            for (int i = 0; i < 4; i++) (skills[i] = go.AddComponent<GenericSkill>()).skillName = ((SkillSlot)i).ToString();
            var locator = go.AddComponent<SkillLocator>();
            locator.primary = skills[0]; locator.secondary = skills[1]; locator.utility = skills[2]; locator.special = skills[3];

            var modelBase = Child(go, "ModelBase", Vector3.down * 0.9f);
            var model = Child(modelBase, modelName, Vector3.zero);
            var cm = model.AddComponent<CharacterModel>();
            cm.body = body;
            model.AddComponent<ChildLocator>();
            model.AddComponent<Animator>();
            var group = model.AddComponent<HurtBoxGroup>();
            var hb = Child(model, "HurtBox", Vector3.up * 0.9f).AddComponent<HurtBox>();
            hb.transform.localScale = new Vector3(1f, 1.8f, 1f);
            hb.healthComponent = hc;
            hb.isBullseye = true;
            hb.hurtBoxGroup = group;
            group.hurtBoxes = new[] { hb };
            group.mainHurtBox = hb;
            group.bullseyeCount = 1;
            var ml = go.AddComponent<ModelLocator>();
            ml.modelTransform = model.transform;
            ml.modelBaseTransform = modelBase.transform;
            dir.targetTransform = modelBase.transform;
            return go;
        }

        static GameObject Effect(string name)
        {
            var go = Prefab(name);
            go.AddComponent<EffectComponent>();
            go.AddComponent<VFXAttributes>();
            go.AddComponent<DestroyOnTimer>().duration = 2f;
            Child(go, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
            return go;
        }

        static void Build()
        {
            assets = new Dictionary<string, UnityEngine.Object>();
            var commando = Body("CommandoBody", "mdlCommandoDualies");
            var merc = Body("MercBody", "mdlMerc");
            var master = Prefab("MercMonsterMaster");
            var cm = master.AddComponent<CharacterMaster>();
            cm.bodyPrefab = merc;
            cm.teamIndex = TeamIndex.Monster;
            assets["Prefabs/CharacterBodies/CommandoBody"] = commando;
            assets["Prefabs/CharacterBodies/MercBody"] = merc;
            assets["Prefabs/CharacterMasters/MercMonsterMaster"] = master;
            assets["Prefabs/Crosshair/StandardCrosshair"] = Prefab("StandardCrosshair");
            foreach (var p in new[] { "Prefabs/Effects/ImpactEffects/ParentSlamEffect", "Prefabs/Effects/HealingNovaEffect",
                         "Prefabs/Effects/OmniEffect/OmniExplosionVFX", "Prefabs/Effects/ImpactEffects/LoaderGroundSlam" })
                assets[p] = Effect(p.Substring(p.LastIndexOf('/') + 1));
        }

        internal static IEnumerable<GameObject> GameBodies()
        {
            Load<GameObject>("");
            return new[] { (GameObject)assets["Prefabs/CharacterBodies/CommandoBody"], (GameObject)assets["Prefabs/CharacterBodies/MercBody"] };
        }

        internal static GameObject GameMaster() => Load<GameObject>("Prefabs/CharacterMasters/MercMonsterMaster");
    }
}

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public partial class LoadStaticContentAsyncArgs { public void ReportProgress(float p) { } }
    public partial class GetContentPackAsyncArgs { public ContentPack output; public void ReportProgress(float p) { } }
    public partial class FinalizeAsyncArgs { public void ReportProgress(float p) { } }

    interface INamedAssetCollection { void CopyFrom(object other); }

    public partial class NamedAssetCollection<T> : IEnumerable<T>, INamedAssetCollection
    {
        readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public void Add(T[] newAssets) { if (newAssets != null) items.AddRange(newAssets); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        void INamedAssetCollection.CopyFrom(object other) { items.Clear(); items.AddRange((NamedAssetCollection<T>)other); }
    }

    public partial class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<RoR2.Skills.SkillDef> skillDefs = new NamedAssetCollection<RoR2.Skills.SkillDef>();
        public NamedAssetCollection<RoR2.Skills.SkillFamily> skillFamilies = new NamedAssetCollection<RoR2.Skills.SkillFamily>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (var f in typeof(ContentPack).GetFields())
                if (f.GetValue(dest) is INamedAssetCollection c) c.CopyFrom(f.GetValue(src));
        }
    }

    public static partial class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        static void Run(IEnumerator e)
        {
            // Drains each provider's enumerator, and any enumerator it yields, within one
            // synchronous call. Yielded values that are not enumerators are skipped, so nothing
            // waits a frame as the game's content loading does.
            while (e != null && e.MoveNext())
                if (e.Current is IEnumerator inner) Run(inner);
        }

        // The host calls this once: runs every provider to the end, fills the catalogs, then raises RoR2Application.onLoad.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => providers.Add(p));
            foreach (var p in providers) Run(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var p in providers)
            {
                var pack = new ContentPack { identifier = p.identifier };
                Run(p.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = pack }));
                allLoadedContentPacks.Add(pack);
            }
            foreach (var p in providers) Run(p.FinalizeAsync(new FinalizeAsyncArgs()));

            BodyCatalog.bodies.AddRange(LegacyResourcesAPI.GameBodies());
            MasterCatalog.masters.Add(LegacyResourcesAPI.GameMaster());
            var buffs = new List<BuffDef> { RoR2Content.Buffs.HiddenInvincibility, RoR2Content.Buffs.CrocoRegen };
            foreach (var pack in allLoadedContentPacks)
            {
                BodyCatalog.bodies.AddRange(pack.bodyPrefabs);
                MasterCatalog.masters.AddRange(pack.masterPrefabs);
                SurvivorCatalog.survivors.AddRange(pack.survivorDefs);
                EntityStateCatalog.stateTypes.AddRange(pack.entityStateTypes);
                EffectCatalog.effectDefs.AddRange(pack.effectDefs);
                buffs.AddRange(pack.buffDefs);
            }
            BuffCatalog.buffDefs = buffs.Where(b => b).Distinct().ToArray();
            for (int i = 0; i < BuffCatalog.buffDefs.Length; i++) BuffCatalog.buffDefs[i].buffIndex = (BuffIndex)i;
            RoR2Application.onLoad?.Invoke();
        }
    }
}
