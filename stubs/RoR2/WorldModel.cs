// Stand-in for RoR2's model, skin, item display and effect types (not the real game): data holders plus the few behaviours callers rely on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse;
        Quaternion modelLocalRotation = Quaternion.identity;

        void Awake() { if (modelTransform) modelLocalRotation = modelTransform.localRotation; }

        void LateUpdate()
        {
            if (autoUpdateModelTransform) global::On.RoR2.ModelLocator.Run(this, Time.deltaTime, (s, dt) => s.UpdateModelTransformReal(dt));
        }

        // Puts the model base at the body and turns it to the body's facing; the model keeps its own local turn.
        void UpdateModelTransformReal(float deltaTime)
        {
            if (!modelTransform) return;
            var dir = GetComponent<CharacterDirection>();
            Vector3 fwd = dir ? dir.forward : transform.forward;
            fwd.y = 0f;
            Quaternion rot = fwd.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(fwd.normalized, Vector3.up) : transform.rotation;
            var target = modelBaseTransform ? modelBaseTransform : modelTransform;
            var body = GetComponent<CharacterBody>();
            target.SetPositionAndRotation(body ? body.footPosition : transform.position, rot);
            if (target != modelTransform) modelTransform.localRotation = modelLocalRotation;
        }
    }

    public partial class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public partial struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public void Add(string name, Transform t) => transformPairs = transformPairs.Append(new NameTransformPair { name = name, transform = t }).ToArray();
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(int index) => index >= 0 && index < transformPairs.Length && transformPairs[index].transform ? transformPairs[index].transform : null;
        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    }

    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public partial struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays, hideOnDeath;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;

        void Start() => ApplyMaterials();

        /// <summary>
        /// Sets each renderer's shared material once, at Start or when called. There are no
        /// overlays, visibility changes or per-frame material updates, which the game's
        /// CharacterModel performs.
        /// </summary>
        public void ApplyMaterials()
        {
            foreach (var r in baseRendererInfos)
                if (r.renderer && r.defaultMaterial) r.renderer.sharedMaterial = r.defaultMaterial;
        }
    }

    public enum ItemDisplayRuleType { ParentedPrefab }

    [Serializable]
    public partial struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    [Serializable]
    public partial struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public partial struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];

        public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex itemIndex)
        {
            foreach (var g in keyAssetRuleGroups)
                if (g.keyAsset is ItemDef def && def.itemIndex == itemIndex) return g.displayRuleGroup;
            return default;
        }
    }

    public partial class SkinDefParams : ScriptableObject
    {
        [Serializable]
        public partial struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable]
        public partial struct MeshReplacement { public Renderer renderer; public Mesh mesh; }

        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
    }

    public partial class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0];
        public SkinDefParams skinDefParams;
        public UnlockableDef unlockableDef;

        // Maps a transform under rootObject to the same path under the model being skinned.
        Transform Map(Transform src, Transform model)
        {
            if (!src) return null;
            var root = rootObject ? rootObject.transform : model;
            var path = new List<string>();
            for (var t = src; t; t = t.parent)
            {
                if (t == root) break;
                path.Insert(0, t.name);
                if (!t.parent) return src.IsChildOf(model) ? src : null;
            }
            return path.Count == 0 ? model : model.Find(string.Join("/", path));
        }

        // Applies the base skins, then this one's activations and renderer materials onto the model.
        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            foreach (var b in baseSkins) if (b) b.Apply(modelObject);
            // Only activations and renderer materials are applied here; meshReplacements are never
            // used, while the game's SkinDef swaps those meshes as well.
            var p = skinDefParams;
            if (!p) return;
            var model = modelObject.transform;
            foreach (var a in p.gameObjectActivations)
            {
                var t = Map(a.gameObject ? a.gameObject.transform : null, model);
                if (t) t.gameObject.SetActive(a.shouldActivate);
            }
            var cm = modelObject.GetComponent<CharacterModel>();
            if (cm && p.rendererInfos != null && p.rendererInfos.Length > 0)
            {
                cm.baseRendererInfos = p.rendererInfos.Select(r =>
                {
                    var t = Map(r.renderer ? r.renderer.transform : null, model);
                    r.renderer = t ? t.GetComponent<Renderer>() : null;
                    return r;
                }).ToArray();
                cm.ApplyMaterials();
            }
        }
    }

    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public CharacterModel characterModel;

        void Awake() { if (!characterModel) characterModel = GetComponent<CharacterModel>(); }

        void Start()
        {
            var body = characterModel && characterModel.body ? characterModel.body : GetComponentInParent<CharacterBody>();
            ApplySkin(body ? (int)body.skinIndex : 0);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public partial class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public Color primaryColor;
        public UnlockableDef unlockableDef;
        public bool hidden;
        public string cachedName { get => name; set => name = value; }
    }

    public partial class UnlockableDef : ScriptableObject
    {
        public string nameToken;
        public bool hidden;
        public Sprite achievementIcon;
        public string cachedName { get => name; set => name = value; }
    }

    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public Color32 color = new Color32(255, 255, 255, 255);

        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public partial class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public string soundName;

        /// <summary>
        /// Only applies the scale and plays the sound; the game's EffectComponent also positions
        /// and parents the effect on its referenced transform.
        /// </summary>
        void Start()
        {
            if (effectData == null) return;
            if (applyScale) transform.localScale = Vector3.one * effectData.scale;
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public partial class VFXAttributes : MonoBehaviour
    {
    }

    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        public float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }

        void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    public partial class EffectDef
    {
        public GameObject prefab;
        public string prefabName;
        public EffectComponent prefabEffectComponent;
        public EffectDef() { }
        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
            prefabName = prefab ? prefab.name : null;
            prefabEffectComponent = prefab ? prefab.GetComponent<EffectComponent>() : null;
        }
    }

    public static partial class EffectManager
    {
        // Every spawn, for the host to print.
        public static readonly List<(string name, Vector3 position, float scale)> spawnedEffects = new List<(string, Vector3, float)>();

        // Instantiates the prefab at data.origin/rotation (scale left to the effect) and hands it a copy of the data.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // transmit is ignored and the effect is always spawned locally and recorded in
            // spawnedEffects, whereas the game sends it to clients when transmit is set.
            if (!effectPrefab) return;
            var data = effectData != null ? effectData.Clone() : new EffectData();
            var go = UnityEngine.Object.Instantiate(effectPrefab, data.origin, data.rotation);
            go.name = effectPrefab.name;
            var fx = go.GetComponent<EffectComponent>() ?? go.AddComponent<EffectComponent>();
            fx.effectData = data;
            spawnedEffects.Add((effectPrefab.name, data.origin, data.scale));
        }
    }
}
