/*
 * BepInEx entry point. Awake stores the instance and hands the logger and config file to the mod's
 * modules. It then registers the content pack provider and sets up the survivor.
 */
using BepInEx;
using SakuraMod.Survivors.Sakura;

namespace SakuraMod
{
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.rune580.riskofoptions")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class SakuraPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.brilerel.SakuraMod";
        public const string MODNAME = "SakuraMod";
        public const string MODVERSION = "1.0.0";

        public static SakuraPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;
            new Modules.ContentPacks().Initialize();
            new SakuraSurvivor().Initialize();
        }
    }
}
