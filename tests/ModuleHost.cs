using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Machine.Configuration;
using BRAVANIA.Plugin.SDK;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;

namespace Plugin.Platform.IndustryPack.Tests;

/// <summary>Loads the module over a temporary folder the way the platform does.</summary>
internal sealed class ModuleHost : ILogService, IDisposable
{
    private const string PluginList = """
        [
          { "Metadata": { "Id": "Plugin.Recipe.Beta", "LoadOrder": 5 }, "Dependencies": [ "Plugin.Shared.RecipeCore" ] },
          { "Metadata": { "Id": "Plugin.Shared.RecipeCore" }, "Dependencies": [ "Plugin.Recipe.Beta" ] },
          { "Metadata": { "Id": "Plugin.Recipe.alpha", "LoadOrder": 5 } },
          { "Metadata": { "Id": "Plugin.Process.VacPlasma", "LoadOrder": 1 } },
          { "Metadata": { "Id": "Plugin.Recipe.VacPlasma" } },
          { "Metadata": { "Id": "Plugin.Industry.EqpSemi" } },
          { "Metadata": { "Id": "Plugin.Industry.Eqp3C" } },
          { "Metadata": { "Id": "Plugin.Automation.SecsGem" } },
          { "Metadata": { "Id": "Plugin.Motion" } },
          { "Metadata": { "Id": "Plugin.Vision" } },
          { "Metadata": { "Id": "Plugin.Other" } }
        ]
        """;

    private readonly ServiceCollectionContainerExtension _container = new();

    public ModuleHost() => Write("Plugins.json", PluginList);

    public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

    public EventAggregator Events { get; } = new();

    public List<string> Log { get; } = new();

    public ModuleHost Write(string fileName, string json)
    {
        File.WriteAllText(Path.Combine(Folder, fileName), json);
        return this;
    }

    public string Read(string fileName) => File.ReadAllText(Path.Combine(Folder, fileName));

    public ModuleHost Start()
    {
        var machine = new MachineDocumentFile(Path.Combine(Folder, "Machine.json"));
        var catalog = new JsonPluginCatalog(Path.Combine(Folder, "Plugins.json"));
        _container.Populate(new ServiceCollection()
            .AddSingleton<ICfgFile>(new JsonCfgFile(Folder))
            .AddSingleton<IMachineDocument>(machine)
            .AddSingleton<IActiveMachineDefinition>(machine)
            .AddSingleton<IPluginCatalog>(catalog)
            .AddSingleton<IPluginDependencyGraph>(catalog)
            .AddSingleton<IEventAggregator>(Events)
            .AddSingleton<ILogService>(this));
        var module = new IndustryPackModule();
        module.RegisterTypes(_container);
        module.OnInitialized(_container);
        return this;
    }

    public T Resolve<T>() => _container.Resolve<T>();

    public void Info(string message) => Log.Add(message);

    public void Dispose() => Directory.Delete(Folder, true);
}
