// Stand-in of the host platform's plugin SDK: the contracts the module calls, and a plugin catalog
// read from a JSON list. The host's settings and configuration centres are not rebuilt.
using System.IO;
using System.Text.Json;
using BRAVANIA.Equipment.Operation;
using Microsoft.Extensions.DependencyInjection;

namespace BRAVANIA.Equipment.Operation
{
    public enum OperationMode
    {
        创建角色
    }
}

namespace BRAVANIA.Plugin.SDK
{
    public interface IPluginCatalog
    {
        IReadOnlyList<PluginCatalogItem> Items { get; }
    }

    public interface IPluginDependencyGraph
    {
        IReadOnlyList<string> GetDependencies(string pluginId);
    }

    public class PluginCatalogItem
    {
        public PluginMetadata Metadata { get; set; } = new();

        public bool IsEffectiveEnabled { get; set; }

        public string? DisabledReason { get; set; }
    }

    public sealed class PluginMetadata
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string? Description { get; set; }

        public Version Version { get; set; } = new();

        public int LoadOrder { get; set; }
    }

    /// <summary>Stand-in: the plugins of a JSON list, each with the ids it depends on.</summary>
    public sealed class JsonPluginCatalog(string path) : IPluginCatalog, IPluginDependencyGraph
    {
        private readonly List<Entry> _entries = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(path)) ?? [];

        public IReadOnlyList<PluginCatalogItem> Items => _entries;

        public IReadOnlyList<string> GetDependencies(string pluginId)
            => _entries.FirstOrDefault(e => string.Equals(e.Metadata.Id, pluginId, StringComparison.OrdinalIgnoreCase))
                ?.Dependencies ?? [];

        private sealed class Entry : PluginCatalogItem
        {
            public string[] Dependencies { get; set; } = [];
        }
    }

    public sealed class SettingViewDef
    {
        public string SettingId { get; init; } = string.Empty;

        public string SettingName { get; init; } = string.Empty;

        public string NameKey { get; init; } = string.Empty;

        public string Icon { get; init; } = string.Empty;

        public int Order { get; init; }

        public string SectionId { get; init; } = string.Empty;

        public OperationMode MinOperationMode { get; init; }
    }

    /// <summary>A settings page as the host's settings centre lists it and creates its view.</summary>
    public sealed record SettingViewRegistration(SettingViewDef Definition, Func<IServiceProvider, object> CreateView);

    public static class SettingViewServiceCollectionExtensions
    {
        public static IServiceCollection RegisterSettingView(
            this IServiceCollection services,
            SettingViewDef definition,
            Func<IServiceProvider, object> factory)
            => services.AddSingleton(new SettingViewRegistration(definition, factory));
    }
}

namespace BRAVANIA.Plugin.SDK.CfgCenter
{
    public interface ICfgStepStatusProvider
    {
        IReadOnlyCollection<string> StepIds { get; }

        CfgStepStatusResult GetStatus(string stepId);
    }

    public sealed record CfgStepStatusResult(string StepId, bool IsConfigured, int Count)
    {
        public static CfgStepStatusResult Configured(string stepId, int count) => new(stepId, true, count);

        public static CfgStepStatusResult NotConfigured(string stepId) => new(stepId, false, 0);
    }
}

namespace BRAVANIA.Plugin.SDK.IndustryPack
{
    public interface IIndustryPackDef
    {
        string PackId { get; }

        string NameKey { get; }

        string DescriptionKey { get; }

        string Icon { get; }

        int Order { get; }
    }

    public interface IIndustryPackService
    {
        string CurrentPackId { get; }

        IReadOnlyList<IIndustryPackDef> Packs { get; }

        bool IsVisible(IReadOnlyCollection<string>? tags);

        void SetCurrentPack(string packId);
    }

    /// <summary>The content of IndustryPack.json.</summary>
    public sealed class IndustryPackOptions
    {
        public string CurrentPackId { get; set; } = string.Empty;

        public Dictionary<string, bool> EnabledPlatformFeatures { get; set; } = new();

        public string? ActiveRecipePluginId { get; set; }
    }

    public sealed record IndustryPackChangedEvent(string PackId);

    /// <summary>The machine section "MachineIndustry".</summary>
    public sealed class MachineIndustryDeclarationOptions
    {
        public IReadOnlyList<string> IndustryPackIds { get; set => field = value ?? []; } = [];

        public string? RequiredRecipePluginId { get; set; }
    }

    public static class MachineIndustryDeclaration
    {
        /// <summary>The first non-blank pack id, else null.</summary>
        public static string? TryResolvePrimaryPackId(IEnumerable<string>? packIds)
            => packIds?.FirstOrDefault(id => !string.IsNullOrWhiteSpace(id));

        public static bool IsDeclared(MachineIndustryDeclarationOptions options)
            => TryResolvePrimaryPackId(options.IndustryPackIds) != null
               || !string.IsNullOrWhiteSpace(options.RequiredRecipePluginId);
    }

    public sealed record PlatformFeatureDef(
        string FeatureId,
        string NameKey,
        string DescriptionKey,
        string Icon,
        int Order,
        IReadOnlyList<string> PluginIds)
    {
        public bool MatchesPlugin(string pluginId) => PluginIds.Contains(pluginId, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The platform's built-in features.</summary>
    public static class PlatformFeatureCatalog
    {
        public static IReadOnlyList<PlatformFeatureDef> Features { get; } =
        [
            new("Motion", "Platform.Feature.Motion", "Platform.Feature.MotionDesc", "Motion", 10, ["Plugin.Motion"]),
            new("Vision", "Platform.Feature.Vision", "Platform.Feature.VisionDesc", "Vision", 20, ["Plugin.Vision"])
        ];
    }
}

namespace BRAVANIA.Plugin.SDK.Registration
{
    /// <summary>Marker read by the host's registration scan.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute : Attribute;

    /// <summary>Marker read by the host's registration scan.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute<TService> : Attribute;

    /// <summary>Marker read by the host's registration scan.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AutoRegisterAttribute : Attribute;

    public static class SingletonAliasServiceCollectionExtensions
    {
        /// <summary><typeparamref name="TService"/> resolves to the same <typeparamref name="TImplementation"/> singleton.</summary>
        public static IServiceCollection AddSingletonAlias<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.AddSingleton<TService>(provider => provider.GetRequiredService<TImplementation>());
    }
}
