// Stand-in for Risk of Options (not the real mod): options are only recorded in a list the host can print.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
    public static partial class ModSettingsManager
    {
        public static readonly List<BaseOption> Options = new List<BaseOption>();
        /// <summary>
        /// Only appends the option to this list. Risk of Options itself adds the option to the
        /// calling mod's page in the in-game settings menu.
        /// </summary>
        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public partial class BaseOptionConfig { public bool restartRequired; }
    public partial class CheckBoxConfig : BaseOptionConfig { }
    public partial class KeyBindConfig : BaseOptionConfig { }
    public partial class SliderConfig : BaseOptionConfig { public float min = 0f, max = 100f; }
}

namespace RiskOfOptions.Options
{
    public abstract partial class BaseOption
    {
        public ConfigEntryBase Entry { get; }
        public BaseOptionConfig Config { get; }
        public string Kind { get; }
        public string Section => Entry.Definition.Section;
        public string Name => Entry.Definition.Key;
        protected BaseOption(string kind, ConfigEntryBase entry, BaseOptionConfig config) { Kind = kind; Entry = entry; Config = config; }
        public override string ToString() => $"{Kind} [{Section}] {Name} = {Entry.GetSerializedValue()}" + (Config.restartRequired ? " (restart required)" : "");
    }

    public partial class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry, bool restartRequired = false) : this(configEntry, new CheckBoxConfig { restartRequired = restartRequired }) { }
        public CheckBoxOption(ConfigEntry<bool> configEntry, CheckBoxConfig config) : base("checkbox", configEntry, config) { }
    }

    public partial class KeyBindOption : BaseOption
    {
        public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry, bool restartRequired = false) : this(configEntry, new KeyBindConfig { restartRequired = restartRequired }) { }
        public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry, KeyBindConfig config) : base("keybind", configEntry, config) { }
    }

    public partial class SliderOption : BaseOption
    {
        public SliderOption(ConfigEntry<float> configEntry) : this(configEntry, new SliderConfig()) { }
        public SliderOption(ConfigEntry<float> configEntry, SliderConfig config) : base("slider", configEntry, config) { }
    }
}
