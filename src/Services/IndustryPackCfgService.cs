/*
 * Reads and writes industry pack settings across two stores: IndustryPack.json through ICfgFile,
 * and the machine document. In that document the MachineIndustry section can pin the pack and
 * recipe plugin, and the Plugins section holds per-plugin enablement. LoadOptions opens a document
 * edit and builds the options the caller edits. Save merges the caller's choices with the
 * declaration, rewrites plugin enablement, saves the document and then writes IndustryPack.json.
 * The open edit in _edit is state shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Machine.Configuration;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.Services;

[Singleton]
public sealed class IndustryPackCfgService
{
    /// <summary>
    /// Ids with either prefix count as managed, so ApplyPluginEnablement resets them to disabled
    /// before re-enabling what the pack needs.
    /// </summary>
    public const string RecipePluginPrefix = "Plugin.Recipe.";
    public const string ProcessPluginPrefix = "Plugin.Process.";

    private readonly ICfgFile _cfgFile;
    private readonly IMachineDocument _document;
    /// <summary>
    /// Edit session on the machine document. LoadMachineDeclaration opens it when none exists,
    /// LoadOptions replaces it, and ApplyPluginEnablement stores a copy of it after each save.
    /// </summary>
    private MachineDefinitionEdit? _edit;
    private readonly IPluginCatalog _pluginCatalog;
    private readonly IPluginDependencyGraph _pluginDependencies;
    private readonly IIndustryPackService _industryPackService;

    public IndustryPackCfgService(
        ICfgFile cfgFile,
        IMachineDocument document,
        IPluginCatalog pluginCatalog,
        IPluginDependencyGraph pluginDependencies,
        IIndustryPackService industryPackService)
    {
        _cfgFile = cfgFile;
        _document = document;
        _pluginCatalog = pluginCatalog;
        _pluginDependencies = pluginDependencies;
        _industryPackService = industryPackService;
    }

    public MachineIndustryDeclarationOptions LoadMachineDeclaration()
    {
        _edit ??= _document.BeginEdit();
        return _edit.Definition.GetSection<MachineIndustryDeclarationOptions>("MachineIndustry");
    }

    public IndustryPackOptions LoadOptions()
    {
        // Always starts a new edit, replacing any earlier one, so the declaration read below and a
        // later Save both use this session.
        _edit = _document.BeginEdit();
        IndustryPackOptions options = _cfgFile.Load<IndustryPackOptions>("IndustryPack.json");

        MachineIndustryDeclarationOptions decl = LoadMachineDeclaration();
        // A machine declaration overrides the file: its primary pack and its required recipe
        // plugin replace what IndustryPack.json holds, when each is non-blank.
        if (MachineIndustryDeclaration.IsDeclared(decl))
        {
            var primary = MachineIndustryDeclaration.TryResolvePrimaryPackId(decl.IndustryPackIds);
            if (!string.IsNullOrWhiteSpace(primary))
            {
                options.CurrentPackId = primary;
            }

            if (!string.IsNullOrWhiteSpace(decl.RequiredRecipePluginId))
            {
                options.ActiveRecipePluginId = decl.RequiredRecipePluginId;
            }
        }

        // Normalization runs after the override, so a declared but unknown pack id still falls
        // back to the service's current pack.
        options.CurrentPackId = NormalizePack(options.CurrentPackId);
        EnsureDictionaries(options);
        options.ActiveRecipePluginId = NormalizeRecipePluginId(options.ActiveRecipePluginId);
        // For General every platform feature is switched on before defaults run, overriding any
        // stored choices.
        if (IndustryPackEnablement.IsGeneral(options.CurrentPackId))
        {
            MarkAllFeatures(options, true);
        }

        IndustryPackEnablement.EnsureFeatureDefaults(options);
        // Motion is forced on last, so neither stored choices nor defaults can leave it off in the
        // returned options; nothing is written back here.
        options.EnabledPlatformFeatures["Motion"] = true;
        return options;
    }

    /// <summary>
    /// Lists the catalog plugins that provide recipes, ordered by LoadOrder and then by id ignoring
    /// case; NormalizeRecipePluginId accepts only ids from this list.
    /// </summary>
    public IReadOnlyList<PluginCatalogItem> GetRecipePlugins()
        => _pluginCatalog.Items
            .Where(item => IsRecipeProvidingPlugin(item.Metadata.Id))
            .OrderBy(item => item.Metadata.LoadOrder)
            .ThenBy(item => item.Metadata.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// The declaration wins over the arguments here too: a declared primary pack replaces packId,
    /// and a declared recipe plugin replaces activeRecipePluginId. Throws InvalidOperationException
    /// when no valid recipe plugin remains, before either store is written.
    /// </summary>
    public void Save(
        string packId,
        IReadOnlyDictionary<string, bool> enabledFeatures,
        string? activeRecipePluginId)
    {
        string normalizedPack = NormalizePack(packId);
        IndustryPackOptions options = _cfgFile.Load<IndustryPackOptions>("IndustryPack.json");
        EnsureDictionaries(options);

        // LoadMachineDeclaration also opens an edit when none exists, which ApplyPluginEnablement
        // requires later.
        MachineIndustryDeclarationOptions decl = LoadMachineDeclaration();
        if (MachineIndustryDeclaration.IsDeclared(decl))
        {
            var primary = MachineIndustryDeclaration.TryResolvePrimaryPackId(decl.IndustryPackIds);
            if (!string.IsNullOrWhiteSpace(primary))
            {
                normalizedPack = NormalizePack(primary);
            }

            if (!string.IsNullOrWhiteSpace(decl.RequiredRecipePluginId))
            {
                activeRecipePluginId = decl.RequiredRecipePluginId;
            }
        }

        // Must be set before ApplyFeatureSelections, which reads options.CurrentPackId to decide
        // each feature.
        options.CurrentPackId = normalizedPack;

        if (IndustryPackEnablement.IsGeneral(normalizedPack))
        {
            MarkAllFeatures(options, true);
        }
        else
        {
            ApplyFeatureSelections(options, enabledFeatures);
        }

        options.ActiveRecipePluginId = NormalizeRecipePluginId(activeRecipePluginId);
        if (string.IsNullOrEmpty(options.ActiveRecipePluginId))
        {
            throw new InvalidOperationException("每个机型必须选择一个有效的配方插件。");
        }

        // The machine document is saved inside this call, before IndustryPack.json below; if the
        // document save throws, the file keeps its old contents.
        ApplyPluginEnablement(options, normalizedPack);
        _cfgFile.Save("IndustryPack.json", options);
    }

    public static IReadOnlyList<string> GetManagedPluginIds(IPluginCatalog pluginCatalog)
        => pluginCatalog.Items
            .Where(item => IsManagedPlugin(item.Metadata.Id))
            .Select(item => item.Metadata.Id)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(id => id, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Rewrites the Plugins section in passes where later writes win. First every managed plugin is
    /// switched off. Then feature plugins follow their feature's state, and semiconductor and 3C
    /// plugins follow whether the pack matches. Finally the recipe plugin and its dependencies are
    /// switched on. Unmanaged plugins keep their setting. Example: under Semiconductor, a plugin
    /// that matches both a disabled feature and IsSemiconductorPlugin ends up enabled.
    /// </summary>
    private void ApplyPluginEnablement(IndustryPackOptions industryOptions, string packId)
    {
        MachineDefinitionEdit edit = _edit
            ?? throw new InvalidOperationException("请先加载行业配置。");
        BRAVANIA.Core.Cfg.Options.PluginEnablementOptions pluginOptions =
            edit.Definition.GetSection<BRAVANIA.Core.Cfg.Options.PluginEnablementOptions>("Plugins");

        foreach (string pluginId in GetManagedPluginIds(_pluginCatalog))
        {
            pluginOptions.EnabledById[pluginId] = false;
        }

        foreach (PlatformFeatureDef feature in IndustryPackEnablement.Features)
        {
            var enabled = IndustryPackEnablement.IsFeatureEnabled(feature.FeatureId, packId, industryOptions.EnabledPlatformFeatures);
            foreach (PluginCatalogItem item in _pluginCatalog.Items.Where(item => feature.MatchesPlugin(item.Metadata.Id)))
            {
                pluginOptions.EnabledById[item.Metadata.Id] = enabled;
            }
        }

        var semiconductorEnabled = IndustryPackEnablement.IsSemiconductor(packId);
        foreach (PluginCatalogItem item in _pluginCatalog.Items.Where(item => IndustryPackEnablement.IsSemiconductorPlugin(item.Metadata.Id)))
        {
            pluginOptions.EnabledById[item.Metadata.Id] = semiconductorEnabled;
        }

        var electronicEnabled = IndustryPackEnablement.IsElectronics3C(packId);
        foreach (PluginCatalogItem item in _pluginCatalog.Items.Where(item => IndustryPackEnablement.IsElectronics3CPlugin(item.Metadata.Id)))
        {
            pluginOptions.EnabledById[item.Metadata.Id] = electronicEnabled;
        }

        if (!string.IsNullOrEmpty(industryOptions.ActiveRecipePluginId))
        {
            EnablePluginAndDependencies(industryOptions.ActiveRecipePluginId, pluginOptions);
        }

        edit.Definition.SetSection("Plugins", pluginOptions);
        // The record copy keeps the same Definition and carries the Baseline returned by Save into
        // _edit for later calls.
        _edit = edit with { Baseline = _document.Save(edit) };
    }

    /// <summary>
    /// Breadth-first walk from pluginId through the dependency graph that enables each id once. The
    /// case-insensitive visited set ends cycles: if A depends on B and B depends on A, each is
    /// enabled once. An id missing from the catalog is still enabled, but its dependencies are not
    /// followed.
    /// </summary>
    private void EnablePluginAndDependencies(string pluginId, BRAVANIA.Core.Cfg.Options.PluginEnablementOptions pluginOptions)
    {
        Queue<string> pending = new Queue<string>();
        HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        pending.Enqueue(pluginId);

        while (pending.Count > 0)
        {
            string current = pending.Dequeue();
            if (!visited.Add(current))
            {
                continue;
            }

            pluginOptions.EnabledById[current] = true;

            PluginCatalogItem? catalogItem = _pluginCatalog.Items.FirstOrDefault(candidate =>
                string.Equals(candidate.Metadata.Id, current, StringComparison.OrdinalIgnoreCase));
            if (catalogItem is null)
            {
                continue;
            }

            foreach (string dependencyId in _pluginDependencies.GetDependencies(catalogItem.Metadata.Id))
            {
                pending.Enqueue(dependencyId);
            }
        }
    }

    private static bool IsManagedPlugin(string pluginId)
        => pluginId.StartsWith(RecipePluginPrefix, StringComparison.OrdinalIgnoreCase)
            || pluginId.StartsWith(ProcessPluginPrefix, StringComparison.OrdinalIgnoreCase)
            || IndustryPackEnablement.IsSemiconductorPlugin(pluginId)
            || IndustryPackEnablement.IsElectronics3CPlugin(pluginId)
            || IndustryPackEnablement.Features.Any(f => f.MatchesPlugin(pluginId));

    /// <summary>
    /// Every feature gets a stored flag from IsFeatureEnabled for the current pack, so features
    /// missing from enabledFeatures still receive a value.
    /// </summary>
    private static void ApplyFeatureSelections(IndustryPackOptions options, IReadOnlyDictionary<string, bool> enabledFeatures)
    {
        foreach (PlatformFeatureDef feature in IndustryPackEnablement.Features)
        {
            options.EnabledPlatformFeatures[feature.FeatureId] = IndustryPackEnablement.IsFeatureEnabled(
                feature.FeatureId,
                options.CurrentPackId,
                enabledFeatures);
        }
    }

    private static void MarkAllFeatures(IndustryPackOptions options, bool enabled)
    {
        foreach (PlatformFeatureDef feature in IndustryPackEnablement.Features)
        {
            options.EnabledPlatformFeatures[feature.FeatureId] = enabled;
        }
    }

    /// <summary>
    /// Blank input yields an empty string. The two Plugin.Recipe vacuum plasma ids are mapped to
    /// Plugin.Process.VacPlasma, and any id is kept only if GetRecipePlugins lists it, ignoring
    /// case. Example: Plugin.Recipe.VacPlasma becomes Plugin.Process.VacPlasma if the catalog has
    /// it, and empty otherwise.
    /// </summary>
    private string NormalizeRecipePluginId(string? pluginId)
    {
        if (string.IsNullOrWhiteSpace(pluginId))
        {
            return string.Empty;
        }

        if (string.Equals(pluginId, "Plugin.Recipe.VacuumPlasma", StringComparison.OrdinalIgnoreCase)
            || string.Equals(pluginId, "Plugin.Recipe.VacPlasma", StringComparison.OrdinalIgnoreCase))
        {
            pluginId = "Plugin.Process.VacPlasma";
        }

        return GetRecipePlugins().Any(item => string.Equals(item.Metadata.Id, pluginId, StringComparison.OrdinalIgnoreCase))
            ? pluginId
            : string.Empty;
    }

    /// <summary>
    /// Plugin.Process.VacPlasma counts as a recipe plugin despite its prefix, while the two
    /// Plugin.Recipe vacuum plasma ids are excluded despite theirs; any other id qualifies by the
    /// Recipe prefix.
    /// </summary>
    private static bool IsRecipeProvidingPlugin(string pluginId)
    {
        if (string.Equals(pluginId, "Plugin.Process.VacPlasma", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(pluginId, "Plugin.Recipe.VacuumPlasma", StringComparison.OrdinalIgnoreCase)
            || string.Equals(pluginId, "Plugin.Recipe.VacPlasma", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return pluginId.StartsWith(RecipePluginPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keeps a known id as given and otherwise falls back to the service's current pack, so null,
    /// blank and unknown ids all resolve the same way.
    /// </summary>
    private string NormalizePack(string? packId)
    {
        if (!string.IsNullOrWhiteSpace(packId) && _industryPackService.Packs.Any(p => string.Equals(p.PackId, packId, StringComparison.OrdinalIgnoreCase)))
        {
            return packId;
        }

        return _industryPackService.CurrentPackId;
    }

    /// <summary>
    /// Replaces a null feature dictionary so that later indexer writes have a target.
    /// </summary>
    private static void EnsureDictionaries(IndustryPackOptions options)
    {
        options.EnabledPlatformFeatures ??= new();
    }
}
