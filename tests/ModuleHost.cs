/*
 * Test host that writes config JSON into a fresh temporary folder, starts the module through
 * ExampleHost.Start, and reads back what the module saved. It passes itself as the log and its own
 * event aggregator, so tests can check log lines and published events. Files meant to be read at
 * load must be written before Start. Dispose deletes the folder.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Core.Cfg.Options;
using BRAVANIA.Machine.Configuration;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Plugin.Platform.IndustryPack.Example;
using Prism.Events;
using Prism.Ioc;

namespace Plugin.Platform.IndustryPack.Tests;

/// <summary>Loads the module over a temporary folder the way the platform (and the example) does.</summary>
internal sealed class ModuleHost : ILogService, IDisposable
{
    /// <summary>
    /// Beta and RecipeCore depend on each other, forming a cycle, and RecipeCore also depends on
    /// EqpSemi. Both alpha and Beta have LoadOrder 5.
    /// </summary>
    private const string PluginList = """
        [
          { "Metadata": { "Id": "Plugin.Recipe.Beta", "LoadOrder": 5 }, "Dependencies": [ "Plugin.Shared.RecipeCore" ] },
          { "Metadata": { "Id": "Plugin.Shared.RecipeCore" }, "Dependencies": [ "Plugin.Recipe.Beta", "Plugin.Industry.EqpSemi" ] },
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

    private IContainerExtension _container = null!;

    public ModuleHost()
    {
        Write("Plugins.json", PluginList);
        // Plugin.Other starts enabled so that save tests can check entries the module does not own
        // are kept. Tests that write Machine.json again replace this file.
        Write("Machine.json", """{ "Plugins": { "EnabledById": { "Plugin.Other": true } } }""");
    }

    /// <summary>
    /// Property initialisers run before the constructor body, so the folder already exists when the
    /// constructor writes into it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

    public EventAggregator Events { get; } = new();

    public List<string> Log { get; } = new();

    public ModuleHost Write(string fileName, string json)
    {
        File.WriteAllText(Path.Combine(Folder, fileName), json);
        return this;
    }

    public string Read(string fileName) => File.ReadAllText(Path.Combine(Folder, fileName));

    public IndustryPackOptions Saved() => new JsonCfgFile(Folder).Load<IndustryPackOptions>("IndustryPack.json");

    public Dictionary<string, bool> MachinePlugins() => new MachineDocumentFile(Path.Combine(Folder, "Machine.json"))
        .Capture().GetSection<PluginEnablementOptions>("Plugins").EnabledById;

    public ModuleHost Start()
    {
        // Passing this host as the ILogService routes every Info line into Log.
        _container = ExampleHost.Start(Folder, this, Events);
        return this;
    }

    public T Resolve<T>() => _container.Resolve<T>();

    public void Info(string message) => Log.Add(message);

    public void Dispose() => Directory.Delete(Folder, true);
}
