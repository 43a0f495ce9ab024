/*
 * Holds the survivor's user settings as static ConfigEntry fields, which stay null until Init
 * binds them through the mod's Config.BindAndOptions helper. Four keyboard shortcuts drive the
 * seal, technique, Katsuyu and chakra-charge inputs, and two Body entries cover move speed and
 * fall damage. SakuraTokens reads the shortcut entries when it builds its texts, so Init has to
 * run first.
 */
using BepInEx.Configuration;
using SakuraMod.Modules;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura
{
    public static class SakuraConfig
    {
        /// <summary>
        /// Declared first but bound last in Init, which is harmless because each field is bound
        /// independently of the others.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> ChakraChargeKey;
        public static ConfigEntry<KeyboardShortcut> FormKey;
        public static ConfigEntry<KeyboardShortcut> TechniqueKey;
        public static ConfigEntry<KeyboardShortcut> KatsuyuKey;
        public static ConfigEntry<bool> NoFallDamage;
        public static ConfigEntry<float> MoveSpeed;

        public static void Init()
        {
            FormKey = Config.BindAndOptions("Controls", "Hundred Seal Key", new KeyboardShortcut(KeyCode.F), "Hold: release the Strength of a Hundred Seal. Tap: close it", false, true);
            TechniqueKey = Config.BindAndOptions("Controls", "Seal Technique Key", new KeyboardShortcut(KeyCode.V), "Chakra Fist (Hundred Seal Fist while the seal is released)", false, true);
            KatsuyuKey = Config.BindAndOptions("Controls", "Katsuyu Key", new KeyboardShortcut(KeyCode.X), "Summoning: Katsuyu", false, true);
            ChakraChargeKey = Config.BindAndOptions("Controls", "Chakra Charge Key", new KeyboardShortcut(KeyCode.C), "Hold to charge chakra", false, true);
            MoveSpeed = Config.BindAndOptions("Body", "Move Speed", 7f, 4f, 16f, "Base move speed (m/s). Naruto is 7, Lee 8.5 [host]", true, true);
            NoFallDamage = Config.BindAndOptions("Body", "No Fall Damage", true, "Ninjas take no fall damage [host]", true, true);
        }
    }
}
