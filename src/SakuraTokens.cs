/*
 * Registers the survivor's display texts with the mod's Language module: name, subtitle,
 * description, lore, outro lines, skin names, and each skill's name and description. Most keys are
 * SakuraSurvivor.SAKURA_PREFIX plus a suffix. Two local helpers format the text: one wraps a
 * config shortcut's main key in a utility style, and the other turns a damage coefficient into a
 * percentage. Key labels are read when Init runs, so SakuraConfig.Init must have bound its entries
 * first, or reading e.Value on a null entry throws.
 */
using SakuraMod.Modules;
using SurvivorFramework.UI;

namespace SakuraMod.Survivors.Sakura
{
    public static class SakuraTokens
    {
        public static void Init()
        {
            // Keys in the texts follow the remapped config, whatever they currently are.
            static string K(BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> e)
            {
                // Only MainKey goes through NinjaKeyHints.KeyLabel, so modifier keys on a shortcut
                // never appear in the text, and each label is the key bound at the moment Init
                // runs.
                return "<style=cIsUtility>" + NinjaKeyHints.KeyLabel(e.Value.MainKey) + "</style>";
            }

            // The coefficient is multiplied by 100 and formatted with no decimals, so dmg(3.4f)
            // gives 340% damage and dmg(6.7f) gives 670% damage, with any fraction rounded to a
            // whole percent.
            string dmg(float coef) { return $"<style=cIsDamage>{coef * 100f:0}% damage</style>"; }

            string prefix = SakuraSurvivor.SAKURA_PREFIX;

            Language.Add(prefix + "NAME", "Sakura Haruno");
            Language.Add(prefix + "SUBTITLE", "Cherry Blossom Catastrophe");
            // Hint lines that name keys are interpolated so that K inserts the current bindings,
            // and the whole hint list sits inside one color tag, separated by blank-line breaks.
            Language.Add(prefix + "DESCRIPTION", "Sakura Haruno is a medical ninja who hits harder than anyone in the Leaf. She breaks the ground under her enemies and keeps her team standing." +
                                                 "<color=#CCD3E0>\r\n\r\n< ! > Shannaro! steps you into enemies. In the air, the third hit dives at your crosshair and smashes the ground.\r\n\r\n" +
                                                 "< ! > Cherry Blossom Impact leaps to your crosshair and craters the ground; hold it to charge a longer leap and a bigger crater.\r\n\r\n" +
                                                 "< ! > Mystical Palm heals everyone around you: tap for a burst, hold to keep healing.\r\n\r\n" +
                                                 $"< ! > With full chakra her Hundred Seal fills. Hold {K(SakuraConfig.FormKey)} to release it, then use Hundred Seal Fist (Chakra Fist in base form) on {K(SakuraConfig.TechniqueKey)}.\r\n\r\n" +
                                                 $"< ! > Press {K(SakuraConfig.KatsuyuKey)} to summon Katsuyu: her slugs heal and shield everyone nearby.\r\n\r\n" +
                                                 $"< ! > Hold {K(SakuraConfig.ChakraChargeKey)} to charge chakra. Wall-run, charge-jump and sprint in any direction like any ninja.</color>");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so she left, every one of her patients still breathing.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so she fell, still reaching for someone to heal.");

            Language.Add(prefix + "LORE", "\"I'm not the little girl who always needed saving anymore.\"" +
                                          "\n\n" +
                                          "Sakura Haruno trained under Tsunade, the Fifth Hokage, and learned two things from her: how to put a broken body back together, and how to channel chakra into a fist at the moment it lands. For three years she stored a little chakra every day in the seal on her forehead. When it was full, she could heal herself as fast as she was hurt." +
                                          "\n\n" +
                                          "On this planet there are no hospitals and nobody to call for help. There is only her team, and the people trying to kill them.");

            // Only the default skin name uses the prefix; the three skin keys after it are fixed
            // SAKURA_ strings, so changing the prefix leaves them unchanged.
            Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");
            Language.Add("SAKURA_DEFAULT_SKIN", "Default");
            Language.Add("SAKURA_JONIN_SKIN", "Jonin");
            Language.Add("SAKURA_LAST_SKIN", "The Last");

            Language.Add(prefix + "PASSIVE_NAME", "Strength of a Hundred Seal");
            // Every figure in this passive text, from the 4% regeneration to the 30 s cooldown, is
            // a literal, so a change to the seal's real values must be copied here by hand.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", $"While her <style=cIsUtility>chakra</style> is full, the seal on her forehead stores the overflow (faster while charging chakra or healing). Hold {K(SakuraConfig.FormKey)} to release it: <style=cIsHealing>regenerate 4% of max health per second</style>, <style=cIsDamage>+30% damage</style>, +20 armor, and once every 30 s a <style=cIsHealth>lethal hit leaves her at 1 HP</style> and untouchable for 3 s instead. The seal drains while released; tap {K(SakuraConfig.FormKey)} to close it. Hold {K(SakuraConfig.ChakraChargeKey)} to charge chakra. Like every ninja she runs up walls, charge-jumps and takes no fall damage.");

            // TECH names the released-seal form and TECH_BASE names the base form, and both sit on
            // TechniqueKey, as the SakuraConfig description for that key also says.
            Language.Add(prefix + "TECH_NAME", "Hundred Seal Fist");
            // dmg(16f) prints 1600% damage, while the +10% per mastery level is fixed text.
            Language.Add(prefix + "TECH_DESCRIPTION", $"Seal released. Costs <style=cIsUtility>40 chakra</style>. Dash at your crosshair and land one punch for {dmg(16f)} (+10% per form mastery level) in a huge <style=cIsDamage>stunning</style> blast that also <style=cIsHealing>heals allies in it 12%</style>.");

            Language.Add(prefix + "KATSUYU_NAME", "Summoning: Katsuyu");
            Language.Add(prefix + "KATSUYU_DESCRIPTION", "Costs <style=cIsUtility>30 chakra</style>. Katsuyu appears and splits: a slug rides on every ally within 40 m (you too) for 8 s (+0.6 s per total mastery level), <style=cIsHealing>regenerating 3% of max health per second</style> and cutting <style=cIsUtility>20% of the damage they take</style>. Seal released: twice the regeneration for 12 s.");

            Language.Add(prefix + "TECH_BASE_NAME", "Chakra Fist");
            // dmg(8f) prints 800% damage, half the released-seal punch.
            Language.Add(prefix + "TECH_BASE_DESCRIPTION", $"Costs <style=cIsUtility>20 chakra</style>. Dash at your crosshair and land one chakra-loaded punch for {dmg(8f)} in a <style=cIsDamage>stunning</style> blast. Becomes Hundred Seal Fist while the seal is released.");

            Language.Add(prefix + "PRIMARY_NAME", "Shannaro!");
            // Prints 340%, 340% and 670%; the sprinting kick is the SakuraDashAttack interrupt
            // that SakuraComboSkillDef sets when the body is sprinting on the ground.
            Language.Add(prefix + "PRIMARY_DESCRIPTION", $"A heavy three-hit combo for {dmg(3.4f)}, {dmg(3.4f)} and {dmg(6.7f)}, stepping far into each hit. In the air, two hits then a <style=cIsDamage>stunning</style> dive at your crosshair for {dmg(6.7f)}. Sprint into it for a dashing kick.");

            Language.Add(prefix + "SECONDARY_NAME", "Cherry Blossom Impact");
            // dmg(6f), dmg(3f) and dmg(12f) print 600%, 300% and 1200%, so a full charge doubles
            // the slam.
            Language.Add(prefix + "SECONDARY_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Leap in one arc to your crosshair and slam down with <style=cIsDamage>Heavenly Foot of Pain</style> for {dmg(6f)} in a crater, with fissures splitting the ground all around it for {dmg(3f)} per crack. Hold to charge (up to 3 s, costs chakra while charging): up to {dmg(12f)}, a 3x wider crater and a much longer leap. In the air: dive at your crosshair instead.");

            Language.Add(prefix + "UTILITY_NAME", "Ninja Dash");
            // The once-per-jump limit described here is the one SakuraDodgeSkillDef enforces by
            // checking SakuraAirDash.Available.
            Language.Add(prefix + "UTILITY_DESCRIPTION", $"Costs <style=cIsUtility>20 chakra</style>. Flip the way you're moving (back with no input), <style=cIsUtility>invulnerable</style> mid-flip. Once per jump in the air. On walls, dash along them.");

            Language.Add(prefix + "UTILITY_SUB_NAME", "Substitution Jutsu");
            Language.Add(prefix + "UTILITY_SUB_DESCRIPTION", "A quick hand sign: the next hit you take is <style=cIsUtility>negated</style> and you reappear nearby, leaving a log behind. Stays ready until it triggers; the 5 s cooldown starts then.");

            Language.Add(prefix + "SPECIAL_NAME", "Mystical Palm Technique");
            // While this heal runs, SakuraAttackSkillDef and SakuraComboSkillDef report not ready
            // through SakuraSkillUtil.Healing, so primary attacks cannot cut into a held Mystical
            // Palm.
            Language.Add(prefix + "SPECIAL_DESCRIPTION", $"Healing chakra around you (15 m), <style=cIsUtility>cleansing debuffs</style>. Tap: <style=cIsHealing>heal everyone 15% of max health</style>. Hold: <style=cIsHealing>heal 6% of max health every second</style> while you walk. Costs <style=cIsUtility>chakra</style>.");
        }
    }
}
