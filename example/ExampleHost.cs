/*
 * Composes the host services over a data folder into one container, loads the industry-pack module
 * into it, and when run as a program prints what the platform shows of the module. That output
 * covers the configuration-centre step statuses, the packs with the current one starred, and the
 * registered settings pages. Start is also what the test host calls, so tests load the module
 * exactly as this program does.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Machine.Configuration;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.CfgCenter;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;

namespace Plugin.Platform.IndustryPack.Example;

/// <summary>
/// Does the platform's part and no more: composes the stand-in host services over a data folder,
/// loads the module (RegisterTypes, then OnInitialized) and prints what the platform shows of it.
/// </summary>
public static class ExampleHost
{
    public static IContainerExtension Start(string dataFolder, ILogService log, IEventAggregator events)
    {
        // Registrations must reach the container before anything is resolved, because the provider
        // is built on the first Resolve and later registrations would not be seen.
        var container = new ServiceCollectionContainerExtension();
        // One object serves as both the machine document and the active definition, and each
        // Capture reads the file afresh, so an edit saved through one interface is seen through
        // the other.
        var machine = new MachineDocumentFile(Path.Combine(dataFolder, "Machine.json"));
        // The catalog reads Plugins.json as soon as it is constructed, so that file must exist,
        // whereas a missing Machine.json just reads as an empty definition.
        var catalog = new JsonPluginCatalog(Path.Combine(dataFolder, "Plugins.json"));
        container.Populate(new ServiceCollection()
            .AddSingleton<ICfgFile>(new JsonCfgFile(dataFolder))
            .AddSingleton<IMachineDocument>(machine)
            .AddSingleton<IActiveMachineDefinition>(machine)
            .AddSingleton<IPluginCatalog>(catalog)
            .AddSingleton<IPluginDependencyGraph>(catalog)
            .AddSingleton(events)
            .AddSingleton(log));
        // RegisterTypes runs before OnInitialized, in the platform's order; the returned container
        // lets callers resolve whatever the module composed.
        var module = new IndustryPackModule();
        module.RegisterTypes(container);
        module.OnInitialized(container);
        return container;
    }

    public static void Main(string[] args)
    {
        // The first argument, if given, is the data folder; otherwise example/data is taken
        // relative to the working directory.
        IContainerExtension container = Start(
            args.Length > 0 ? args[0] : Path.Combine("example", "data"),
            new ConsoleLogService(),
            new EventAggregator());

        Console.WriteLine("Configuration-centre steps:");
        foreach (ICfgStepStatusProvider provider in container.Resolve<IEnumerable<ICfgStepStatusProvider>>())
        {
            foreach (string stepId in provider.StepIds)
            {
                CfgStepStatusResult status = provider.GetStatus(stepId);
                Console.WriteLine(
                    $"  {status.StepId}: {(status.IsConfigured ? "configured" : "not configured")}, count {status.Count}");
            }
        }

        IIndustryPackService industry = container.Resolve<IIndustryPackService>();
        Console.WriteLine("Industry packs (* current):");
        foreach (IIndustryPackDef pack in industry.Packs)
        {
            // Ids are compared ignoring case, so a current id of semiconductor still stars the
            // pack Semiconductor.
            bool current = string.Equals(pack.PackId, industry.CurrentPackId, StringComparison.OrdinalIgnoreCase);
            Console.WriteLine($"{(current ? "*" : " ")} {pack.PackId} (order {pack.Order})");
        }

        Console.WriteLine("Settings pages:");
        foreach (SettingViewRegistration page in container.Resolve<IEnumerable<SettingViewRegistration>>())
        {
            SettingViewDef def = page.Definition;
            Console.WriteLine(
                $"  {def.SettingId} {def.SettingName}: section {def.SectionId}, minimum operation mode {def.MinOperationMode}");
        }
    }
}
