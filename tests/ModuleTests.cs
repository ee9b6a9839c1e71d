/*
 * Tests what loading the module registers: its start-up log line, its resolvable services, one
 * settings page and one configuration-centre step provider with two steps.
 */
using BRAVANIA.Equipment.Operation;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.CfgCenter;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Plugin.Platform.IndustryPack.Services;
using Plugin.Platform.IndustryPack.ViewModels;

namespace Plugin.Platform.IndustryPack.Tests;

public sealed class ModuleTests
{
    [Fact]
    public void Module_start_logs_composes_its_services_and_registers_the_settings_page()
    {
        using var host = new ModuleHost().Start();

        Assert.Contains("行业包插件初始化完成", host.Log);
        Assert.NotNull(host.Resolve<IIndustryPackService>());
        Assert.NotNull(host.Resolve<IndustryPackCfgService>());
        Assert.NotNull(host.Resolve<IndustryPackSelectionViewModel>());
        SettingViewDef page = Assert.Single(host.Resolve<IEnumerable<SettingViewRegistration>>()).Definition;
        // The single page is expected under section Vendor.Model with the operation mode shown as
        // its minimum.
        Assert.Equal(("IndustryPack", "Vendor.Model", OperationMode.创建角色), (page.SettingId, page.SectionId, page.MinOperationMode));
    }

    /// <summary>
    /// A blank machine type counts as not configured. The pack step reports the four packs. An
    /// unknown step id reports not configured rather than throwing.
    /// </summary>
    [Theory]
    [InlineData("VP-200", true)]
    [InlineData(" ", false)]
    public void Configuration_centre_steps_report_pack_count_and_machine_type(string machineType, bool machineTypeConfigured)
    {
        using var host = new ModuleHost().Write("App.json", $$"""{ "CurrentMachineType": "{{machineType}}" }""").Start();
        ICfgStepStatusProvider provider = Assert.Single(host.Resolve<IEnumerable<ICfgStepStatusProvider>>());

        Assert.Equal(["IndustryPack", "MachineType"], provider.StepIds);
        Assert.Equal(CfgStepStatusResult.Configured("IndustryPack", 4), provider.GetStatus("IndustryPack"));
        Assert.Equal(machineTypeConfigured, provider.GetStatus("MachineType").IsConfigured);
        Assert.False(provider.GetStatus("Unknown").IsConfigured);
    }
}
