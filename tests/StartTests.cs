using System.Linq;
using BepInEx.Bootstrap;
using ForgottenRelics;
using RoR2;
using Xunit;

namespace PriraTix.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoaderRunsMainAwakeAndStartToTheirEnd()
        {
            TestHost.EnsureStarted();

            Assert.True(Chainloader.PluginInfos.ContainsKey(Main.PluginGUID));
            // Awake: the provider's pack reached the game's catalogs.
            Assert.Contains(VF2ContentPackProvider.relicOfVolatilityDef, ItemCatalog.allItemDefs);
            Assert.Contains(VF2ContentPackProvider.expansion, RoR2.ExpansionManagement.ExpansionCatalog.expansionDefs);
            // Start ran to its end: the portal prefab is made and the hooks are in.
            Assert.Equal("VF2StaticPortal", Main.staticPortalPrefab.name);
            Assert.Equal(1, StandIn.Hooks.Count("RoR2.Run::GenerateSeedForNewRun"));
            Assert.Equal(1, StandIn.Hooks.Count("RoR2.UI.MainMenu.MainMenuController::Start"));
        }
    }
}
