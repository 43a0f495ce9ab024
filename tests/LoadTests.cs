/*
 * Starts the game, finds Sakura in the survivor catalog, and checks her display name, the size of
 * the state catalog, both extra skill slots, and that the monster master reuses her body prefab.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace SakuraMod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginRegistersSakuraWithItsSlotsAndEnemyCopy()
        {
            Play.Run();
            var survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.cachedName == "SakuraHaruno");
            Assert.Equal("Sakura Haruno", Language.GetString(survivor.displayNameToken));
            // This counts the whole state catalog, so adding or removing any state type changes
            // the expected 17.
            Assert.Equal(17, EntityStateCatalog.stateTypes.Count);
            var names = survivor.bodyPrefab.GetComponents<GenericSkill>().Select(s => s.skillName).ToArray();
            Assert.Contains("SealTechnique", names);
            Assert.Contains("KatsuyuSummon", names);
            var copy = MasterCatalog.FindMasterPrefab("SakuraHarunoMonsterMaster").GetComponent<CharacterMaster>();
            // Assert.Same requires the very same prefab instance, not just an equal copy.
            Assert.Same(survivor.bodyPrefab, copy.bodyPrefab);
        }
    }
}
