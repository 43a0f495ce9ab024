/*
 * Loads shared assets: crosshairs from the game's legacy resources, and materials from an asset
 * bundle with a warning through Log when one is missing.
 */
using RoR2;
using UnityEngine;

namespace SakuraMod.Modules
{
    public static class Asset
    {
        public static GameObject LoadCrosshair(string name)
        {
            // The path is built from the name, so "Standard" loads
            // "Prefabs/Crosshair/StandardCrosshair".
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + name + "Crosshair");
        }
    }

    public static class Materials
    {
        public static Material LoadMaterial(AssetBundle bundle, string name)
        {
            // A missing bundle is handled like a missing material: the result is null and the
            // warning is logged.
            Material material = bundle ? bundle.LoadAsset<Material>(name) : null;
            if (!material) Log.Warning("Material " + name + " not found in the asset bundle");
            return material;
        }
    }
}
