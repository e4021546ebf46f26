/*
 * Registers every display string for the survivor through R2API's language API, under keys built
 * from one shared prefix. The body, the survivor definition and the passive read these same keys.
 * Skill descriptions embed config values at the moment Add runs, so later config changes do not
 * update the text.
 */
using R2API;

namespace MegaScavenger
{
    /// <summary>
    /// All of the Scavenger's tokens, shared by the body, the survivor select screen, and the skills.
    /// </summary>
    internal static class ScavLanguage
    {
        /// <summary>
        /// Every key is built from this constant, so body, survivor and skills stay matched only
        /// while they all use it.
        /// </summary>
        public const string Prefix = "MEGA_SCAVENGER_";

        public static void Add()
        {
            LanguageAPI.Add(Prefix + "NAME", "Scavenger");
            LanguageAPI.Add(Prefix + "SUBTITLE", "Hoarder of Stolen Tech");
            // The colour tag wraps all the hint lines and is closed just before the final newline.
            LanguageAPI.Add(Prefix + "DESCRIPTION",
                "A towering hoarder who fights with whatever he has stuffed in his pack.<color=#CCD3E0>" +
                "\n\n< ! > Alloy Cannon takes a while to charge, so line up your shot." +
                "\n\n< ! > Handful of Mines can lay a minefield ahead of time; shocked enemies can't fight back for a few seconds." +
                "\n\n< ! > Wormhole Slug arcs, so you can teleport onto ledges and behind cover." +
                "\n\n< ! > Alloy Rummage leaves you sitting still for a moment. Find a safe spot first.</color>\n");
            LanguageAPI.Add(Prefix + "OUTRO", "..and so he left, his pack fuller than ever.");
            LanguageAPI.Add(Prefix + "OUTRO_FAILURE", "..and so he vanished, his hoard left behind.");

            LanguageAPI.Add(Prefix + "PRIMARY_NAME", "Alloy Cannon");
            // The config value is inserted as written, followed by a percent sign; a value of 450
            // reads "450% damage".
            LanguageAPI.Add(Prefix + "PRIMARY_DESCRIPTION",
                $"Charge your cannon and lob a slow, huge Alloy Worship Unit's eye blast that " +
                $"<style=cIsDamage>explodes</style> for <style=cIsDamage>{ScavPlugin.IcicleDamage.Value}% damage</style>.");
            LanguageAPI.Add(Prefix + "PASSIVE_NAME", "Tinkerer");
            LanguageAPI.Add(Prefix + "PASSIVE_DESCRIPTION",
                "Repair broken drones and turrets <style=cIsUtility>for free</style> by rummaging through " +
                "your pack for parts. Start the run with a <style=cIsUtility>Gunner Drone</style> and a " +
                "<style=cIsUtility>Healing Drone</style>.");
            LanguageAPI.Add(Prefix + "SECONDARY_NAME", "Handful of Mines");
            LanguageAPI.Add(Prefix + "SECONDARY_DESCRIPTION",
                $"Throw <style=cIsUtility>{ScavPlugin.MinesCount.Value} spider mines</style> that chase down " +
                $"nearby enemies and explode for " +
                $"<style=cIsDamage>{ScavPlugin.MinesDamage.Value}% damage</style> each, " +
                $"<style=cIsDamage>shocking</style> them for {ScavPlugin.MinesShockTime.Value} seconds.");
            LanguageAPI.Add(Prefix + "UTILITY_NAME", "Wormhole Slug");
            LanguageAPI.Add(Prefix + "UTILITY_DESCRIPTION",
                $"Hold to aim, release to fire an arcing electric slug that " +
                $"<style=cIsDamage>shocks</style> for <style=cIsDamage>{ScavPlugin.WormholeDamage.Value}% damage</style>. " +
                $"<style=cIsUtility>Teleport</style> to wherever it hits.");
            LanguageAPI.Add(Prefix + "SPECIAL_NAME", "Alloy Rummage");
            // Built piece by piece from the config. Example: RummageCount 3, RummageMaxAllies 0
            // and RummageAllyLifetime 30 give "3 allied units", then a plain full stop after the
            // items clause, then "They break down after 30 seconds." A count of exactly 1 reads
            // "an allied unit" instead.
            LanguageAPI.Add(Prefix + "SPECIAL_DESCRIPTION",
                "Rummage through your pack and pull out " +
                (ScavPlugin.RummageCount.Value == 1 ? "an <style=cIsUtility>allied unit</style>" : $"<style=cIsUtility>{ScavPlugin.RummageCount.Value} allied units</style>") +
                ": a random Solus or Severed unit. They <style=cIsUtility>inherit all your items</style>" +
                (ScavPlugin.RummageMaxAllies.Value > 0 ? $", up to {ScavPlugin.RummageMaxAllies.Value} at once." : ".") +
                (ScavPlugin.RummageAllyLifetime.Value > 0f ? $" They break down after {ScavPlugin.RummageAllyLifetime.Value} seconds." : ""));
            LanguageAPI.Add(Prefix + "SPECIAL_ALT_NAME", "Chaingun Turret");
            // A TurretMax of zero or less drops the limit clause and ends the sentence right after
            // the items text.
            LanguageAPI.Add(Prefix + "SPECIAL_ALT_DESCRIPTION",
                $"Hold to aim, release to lob a supply crate high into the air from your cannon. It slams into " +
                $"the ground for <style=cIsDamage>{ScavPlugin.TurretCrateDamage.Value}% damage</style>. " +
                "Out comes a <style=cIsUtility>Chaingun Turret</style> that <style=cIsUtility>inherits all your items</style>" +
                (ScavPlugin.TurretMax.Value > 0 ? $", up to {ScavPlugin.TurretMax.Value} at once." : "."));
            // A separate key from SPECIAL_ALT_NAME, though both read the same.
            LanguageAPI.Add(Prefix + "TURRET_NAME", "Chaingun Turret");
        }
    }
}
