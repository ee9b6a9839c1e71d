/*
 * Holds the active industry pack for the running machine and decides which tagged items are
 * visible. The constructor sorts the injected pack definitions and reads the machine definition's
 * declared pack ids. It then picks the current pack, preferring the declaration over
 * IndustryPack.json. SetCurrentPack changes the pack at runtime, persists it and publishes
 * IndustryPackChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Machine.Configuration;
using BRAVANIA.Plugin.SDK.IndustryPack;

namespace Plugin.Platform.IndustryPack.Services;

public sealed class IndustryPackService : IIndustryPackService
{
    private readonly ICfgFile _cfgFile;
    private readonly IEventAggregator _eventBus;
    private readonly ILogService _logger;
    private readonly IReadOnlyList<IIndustryPackDef> _packs;
    private readonly IReadOnlyCollection<string> _devicePackIds;
    private string _currentPackId;

    public IndustryPackService(
        ICfgFile cfgFile,
        IActiveMachineDefinition definition,
        IEnumerable<IIndustryPackDef> packs,
        IEventAggregator eventBus,
        ILogService logger)
    {
        _cfgFile = cfgFile;
        _eventBus = eventBus;
        _logger = logger;
        // Sorted by Order and then by id ignoring case; Normalize's fallback to the first pack
        // depends on this order.
        _packs = packs.OrderBy(p => p.Order).ThenBy(p => p.PackId, StringComparer.OrdinalIgnoreCase).ToList();

        IndustryPackOptions systemOptions = _cfgFile.Load<IndustryPackOptions>("IndustryPack.json");
        MachineIndustryDeclarationOptions deviceDeclaration =
            definition.Capture().GetSection<MachineIndustryDeclarationOptions>("MachineIndustry");
        // Read once here and then used by IsVisible.
        _devicePackIds = deviceDeclaration.IndustryPackIds;

        string? deviceChoice = MachineIndustryDeclaration.TryResolvePrimaryPackId(deviceDeclaration.IndustryPackIds);
        _currentPackId = !string.IsNullOrWhiteSpace(deviceChoice)
            ? Normalize(deviceChoice)
            : Normalize(systemOptions.CurrentPackId);
    }

    public string CurrentPackId => _currentPackId;

    public IReadOnlyList<IIndustryPackDef> Packs => _packs;

    /// <summary>
    /// Untagged items are always visible, and under General every item is visible. Otherwise a tag
    /// must equal the current pack or any device-declared pack, ignoring case. Example: with
    /// Semiconductor current and 3C declared, tags [3C] give true.
    /// </summary>
    public bool IsVisible(IReadOnlyCollection<string>? tags)
    {
        if (tags is null || tags.Count == 0)
            return true;
        if (string.Equals(_currentPackId, "General", StringComparison.OrdinalIgnoreCase))
            return true;
        if (tags.Any(t => string.Equals(t, _currentPackId, StringComparison.OrdinalIgnoreCase)))
            return true;

        return tags.Any(t => _devicePackIds.Any(d => string.Equals(t, d, StringComparison.OrdinalIgnoreCase)));
    }

    public void SetCurrentPack(string packId)
    {
        // Compared after normalization, so an unknown id that resolves to the current pack saves
        // nothing and publishes no event.
        string normalized = Normalize(packId);
        if (string.Equals(normalized, _currentPackId, StringComparison.OrdinalIgnoreCase))
            return;

        _currentPackId = normalized;

        // Reloads the file and changes only CurrentPackId, keeping its other settings.
        IndustryPackOptions options = _cfgFile.Load<IndustryPackOptions>("IndustryPack.json");
        options.CurrentPackId = normalized;
        _cfgFile.Save("IndustryPack.json", options);

        _eventBus?.GetEvent<PubSubEvent<IndustryPackChangedEvent>>().Publish(new IndustryPackChangedEvent(normalized));
        _logger?.Info($"行业包切换为 {normalized}");
    }

    /// <summary>
    /// Returns a known id unchanged, in the caller's casing. Otherwise it returns General if that
    /// pack is defined, else the first sorted pack, else the literal General when there are no
    /// packs.
    /// </summary>
    private string Normalize(string? packId)
    {
        if (!string.IsNullOrWhiteSpace(packId) && _packs.Any(p => string.Equals(p.PackId, packId, StringComparison.OrdinalIgnoreCase)))
            return packId;

        return _packs.FirstOrDefault(p => string.Equals(p.PackId, "General", StringComparison.OrdinalIgnoreCase))?.PackId
            ?? _packs.FirstOrDefault()?.PackId
            ?? "General";
    }
}
