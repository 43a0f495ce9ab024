/*
 * Creates entries in the BepInEx config file held in MyConfig, which must be assigned before any
 * call. Each overload optionally mirrors its entry in Risk of Options as a key-bind, a check box
 * or a slider.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;

namespace SakuraMod.Modules
{
    // Binds on the plugin's config file and, with addOption, lists the entry in Risk of Options.
    public static class Config
    {
        /// <summary>
        /// Null until assigned. Every BindAndOptions call dereferences it.
        /// </summary>
        public static ConfigFile MyConfig;

        public static ConfigEntry<KeyboardShortcut> BindAndOptions(string section, string name, KeyboardShortcut defaultValue, string description = "", bool restartRequired = false, bool addOption = true)
        {
            // Bind returns the existing entry for the same section and name, so the value saved in
            // the file wins over defaultValue.
            var entry = MyConfig.Bind(section, name, defaultValue, description);
            if (addOption) ModSettingsManager.AddOption(new KeyBindOption(entry));
            return entry;
        }

        public static ConfigEntry<bool> BindAndOptions(string section, string name, bool defaultValue, string description = "", bool restartRequired = false, bool addOption = true)
        {
            var entry = MyConfig.Bind(section, name, defaultValue, description);
            // For check boxes, restartRequired is passed to Risk of Options so the option can be
            // shown as needing a restart.
            if (addOption) ModSettingsManager.AddOption(new CheckBoxOption(entry, restartRequired));
            return entry;
        }

        // The value is kept between min and max.
        public static ConfigEntry<float> BindAndOptions(string section, string name, float defaultValue, float min, float max, string description = "", bool restartRequired = false, bool addOption = true)
        {
            var entry = MyConfig.Bind(section, name, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
            // The slider is given the same min and max as the AcceptableValueRange, so the
            // settings screen offers the range the config file accepts. For example, min 0 and max
            // 1 limit both to 0 through 1.
            if (addOption) ModSettingsManager.AddOption(new SliderOption(entry, new SliderConfig { min = min, max = max, restartRequired = restartRequired }));
            return entry;
        }
    }
}
