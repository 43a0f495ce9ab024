/*
 * Builds a SkinDef whose renderer settings live in a separate SkinDefParams, with no object
 * activations or mesh replacements. It returns the skin without registering it anywhere.
 */
using RoR2;
using UnityEngine;

namespace SakuraMod.Modules
{
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root, UnlockableDef unlockableDef)
        {
            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = skinName + "Params";
            // The array is cloned, so later edits to the caller's array do not change the skin.
            skinDefParams.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
            skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[0];

            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            // The skin name also serves as its name token.
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            skinDef.skinDefParams = skinDefParams;
            return skinDef;
        }
    }
}
