/*
 * Job 1, load: the plug-in loaded the loader's way binds and saves its config and registers the
 * survivor with its body, display, skill families and strings.
 */
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Skills;
using Xunit;

namespace MegaScavenger.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingRegistersTheSurvivorWithFourFamiliesAndTheSpecialsTwoVariants()
        {
            // Load registers the content without spawning a player.
            TestGame.Load();

            // Single only holds if the catalogs start empty on every load.
            SurvivorDef survivor = Assert.Single(SurvivorCatalog.allSurvivorDefs);
            Assert.Equal("Scavenger", Language.GetString(survivor.displayNameToken));
            Assert.Contains(survivor.bodyPrefab, BodyCatalog.bodyPrefabs);
            Assert.True(survivor.displayPrefab);
            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            SkillFamily[] families = { skills.primary.skillFamily, skills.secondary.skillFamily, skills.utility.skillFamily, skills.special.skillFamily };
            Assert.All(families, f => Assert.Contains(f, SkillCatalog.allSkillFamilies));
            // The special family lists the default variant first and the alternate second.
            Assert.Equal(new[] { "Alloy Rummage", "Chaingun Turret" }, skills.special.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)));
            Assert.Equal("Tinkerer", Language.GetString(skills.passiveSkill.skillNameToken));
            Assert.Contains(typeof(WormholeRecover), EntityStateCatalog.stateTypes);
            Assert.Contains(WormholeSlug.Electrified, BuffCatalog.buffDefs);
            Assert.Empty(TestGame.Problems);
            // The config file is written on load even when nothing was saved, and it holds the
            // defaults, such as 5 mines.
            string saved = File.ReadAllText(TestGame.ConfigFile);
            Assert.Contains("[Special (alternate): Chaingun Turret]", saved);
            Assert.Contains("Mine Count = 5", saved);
        }

        [Fact]
        public void ASavedValueWinsOverTheDefaultAndReachesTheDescription()
        {
            // Each argument is a saved value in section, key and value form.
            TestGame.Load("Secondary: Handful of Mines|Mine Count|9", "Primary: Icicle Cannon|Damage|450");

            // The saved 9 beats the default 5, and the secondary description is built from the
            // bound value, not the default.
            Assert.Equal(9, ScavPlugin.MinesCount.Value);
            Assert.Contains("Throw <style=cIsUtility>9 spider mines</style>", Language.GetString("MEGA_SCAVENGER_SECONDARY_DESCRIPTION"));
            // The saved 450 likewise replaces the primary's default damage in its description.
            Assert.Contains("450% damage", Language.GetString("MEGA_SCAVENGER_PRIMARY_DESCRIPTION"));
            // The saved file keeps the saved value rather than writing the default back over it.
            Assert.Contains("Mine Count = 9", File.ReadAllText(TestGame.ConfigFile));
        }
    }
}
