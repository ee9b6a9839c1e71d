using BRAVANIA.Plugin.SDK.CfgCenter;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Plugin.Platform.IndustryPack.Services;
using Plugin.Platform.IndustryPack.ViewModels;

namespace Plugin.Platform.IndustryPack.Tests;

public sealed class ModuleTests
{
    [Fact]
    public void Module_composes_its_services_and_view_model()
    {
        using var host = new ModuleHost().Start();

        Assert.NotNull(host.Resolve<IIndustryPackService>());
        Assert.NotNull(host.Resolve<IndustryPackCfgService>());
        Assert.NotEmpty(host.Resolve<IEnumerable<ICfgStepStatusProvider>>());
        Assert.NotNull(host.Resolve<IndustryPackSelectionViewModel>());
    }
}
