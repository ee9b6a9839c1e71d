/*
 * Prism module that registers the industry pack services, the four pack definitions and the
 * settings page in the container, and then registers localization resources once the container is
 * built. Services are first collected in a Microsoft ServiceCollection. They are then copied into
 * the Prism container through Populate, which is why RegisterTypes has to finish before
 * OnInitialized resolves anything.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;
using BRAVANIA.Plugin.SDK.CfgCenter;
using BRAVANIA.UI.Foundation.Localization;
using Plugin.Platform.IndustryPack.CfgCenter;
using Plugin.Platform.IndustryPack.Definitions;
using Plugin.Platform.IndustryPack.Services;
using Plugin.Platform.IndustryPack.ViewModels;
using Plugin.Platform.IndustryPack.Views;

namespace Plugin.Platform.IndustryPack;

/// <summary>
/// 模块入口。非 Flow 插件：仅注册服务与设置页。
/// </summary>
[AutoRegister]
public class IndustryPackModule : IModule
{
    /// <inheritdoc />
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // The null-conditional call skips resource registration when no localization service
        // resolves. The "IndustryPack" prefix matches the keys that the view models look up.
        containerProvider.Resolve<ILocalizationService>()?.RegisterResourceProviders(
            "IndustryPack", typeof(IndustryPackModule).Assembly);
        containerProvider.Resolve<ILogService>().Info("行业包插件初始化完成");
    }

    /// <inheritdoc />
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Registrations are built here and then copied into the Prism container in a single
        // Populate call.
        var services = new ServiceCollection();
        services.AddSingleton<SystemCfgStepStatusProvider>();
        // Through this alias, the status provider is resolved as the same singleton whether it is
        // requested by its concrete type or by the interface.
        services.AddSingletonAlias<ICfgStepStatusProvider, SystemCfgStepStatusProvider>();
        // 行业包定义
        services.AddSingleton<Electronics3CPackDef>();
        // Each pack definition is registered as its concrete singleton and again under
        // IIndustryPackDef. The IEnumerable<IIndustryPackDef> resolved below therefore sees all
        // four packs, in this registration order.
        services.AddSingletonAlias<IIndustryPackDef, Electronics3CPackDef>();
        services.AddSingleton<GeneralPackDef>();
        services.AddSingletonAlias<IIndustryPackDef, GeneralPackDef>();
        services.AddSingleton<SemiconductorPackDef>();
        services.AddSingletonAlias<IIndustryPackDef, SemiconductorPackDef>();
        services.AddSingleton<PlasmaPackDef>();
        services.AddSingletonAlias<IIndustryPackDef, PlasmaPackDef>();
        // 服务层
        services.AddSingleton<IndustryPackCfgService>();
        // Runs before Populate, so the factory registrations it adds are copied along with the
        // rest.
        ConfigureManual(services);
        ((IContainerExtension)containerRegistry).Populate(services);
    }

    private void ConfigureManual(IServiceCollection services)
    {
        // The config file, the machine definition and the pack list are required, and resolution
        // fails if any of them is missing. The event aggregator and the log service are optional
        // and may be passed as null.
        services.AddSingleton<IIndustryPackService>(ctx => new IndustryPackService(
            ctx.GetRequiredService<ICfgFile>(),
            ctx.GetRequiredService<BRAVANIA.Machine.Configuration.IActiveMachineDefinition>(),
            ctx.GetRequiredService<IEnumerable<IIndustryPackDef>>(),
            ctx.GetService<IEventAggregator>(),
            ctx.GetService<ILogService>()));
        // A singleton, so every settings view created by the factory below shares one selection
        // state.
        services.AddSingleton(ctx => new IndustryPackSelectionViewModel(
            ctx.GetRequiredService<IIndustryPackService>(),
            ctx.GetRequiredService<IndustryPackCfgService>(),
            ctx.GetService<IEventAggregator>()));
        // The "IndustryPack" page sits under the Vendor.Model section at order 10. It needs at
        // least the 创建角色 operation mode, and its view is built around the shared view model.
        services.RegisterSettingView(
            new SettingViewDef
            {
                SettingId = "IndustryPack",
                SettingName = "行业包",
                NameKey = "IndustryPack.Title",
                Icon = "Package",
                Order = 10,
                // 平台配置范畴（机型）；创建角色编辑
                SectionId = "Vendor.Model",
                MinOperationMode = BRAVANIA.Equipment.Operation.OperationMode.创建角色
            },
            ctx => new IndustryPackSelectionView(ctx.GetRequiredService<IndustryPackSelectionViewModel>()));
    }
}
