/*
 * Collects every definition the mod creates in static lists, then hands them to the game as one
 * content pack. Other modules call the Add and CreateAndAdd methods during setup. ContentPacks
 * registers itself with ContentManager. When the game loads static content, it copies each list
 * into its ContentPack, and later it copies that pack into the game's output. The lists are read
 * only at that load step, so anything added after it never reaches the pack.
 */
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SakuraMod.Modules
{
    // Everything the mod adds, handed to the game by ContentPacks.
    public static class Content
    {
        /// <summary>
        /// These lists are filled during setup and read once by LoadStaticContentAsync. Only
        /// AddEntityState filters duplicates, so any other object added twice appears twice.
        /// </summary>
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<Type> entityStates = new List<Type>();
        internal static List<BuffDef> buffDefs = new List<BuffDef>();
        internal static List<EffectDef> effectDefs = new List<EffectDef>();

        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => bodyPrefabs.Add(bodyPrefab);
        public static void AddMasterPrefab(GameObject masterPrefab) => masterPrefabs.Add(masterPrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => survivorDefs.Add(survivorDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
        public static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);

        public static void AddEntityState(Type entityState)
        {
            // A state type that is already listed is skipped, so registering one type from several
            // skills still gives a single entry.
            if (!entityStates.Contains(entityState)) entityStates.Add(entityState);
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            // Buff defs are ScriptableObjects, so they are made with CreateInstance rather than
            // new.
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            buffDefs.Add(buffDef);
            return buffDef;
        }

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }
    }

    public class ContentPacks : IContentPackProvider
    {
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => SakuraPlugin.MODUID;

        public void Initialize()
        {
            // Subscribing to this event makes the game ask this provider for its pack while
            // content loads. Each call to Initialize subscribes once more.
            ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // Each list is copied out with ToArray at this moment, and that snapshot is what the
            // game receives.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack filled in LoadStaticContentAsync into the game's output, so that
            // step must already have run.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
