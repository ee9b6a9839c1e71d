/*
 * Defines the industry pack and platform feature rules: which pack IDs count as General,
 * Semiconductor or 3C, which plugins belong only to the Semiconductor or 3C packs, and whether
 * each platform feature is on. The feature list shown to users is the built-in catalog plus
 * SECS/GEM appended at the end. IsFeatureEnabled settles a single feature from the pack and any
 * stored switches. EnsureFeatureDefaults uses it to fill in switches that are missing from the
 * options. All ID comparisons ignore case.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;

namespace Plugin.Platform.IndustryPack;

/// <summary>
/// 行业包与平台特性可见性规则。
/// </summary>
internal static class IndustryPackEnablement
{
    /// <summary>3C/电子行业包标识。</summary>
    public const string Electronics3C = "3C";

    /// <summary>平台 SECS/GEM 特性标识。</summary>
    public const string SecsGemFeatureId = "SecsGem";

    /// <summary>通用行业包（全部特性可用）。</summary>
    public static bool IsGeneral(string packId) => string.Equals(packId, "General", StringComparison.OrdinalIgnoreCase);

    /// <summary>半导体行业包。</summary>
    public static bool IsSemiconductor(string packId) => string.Equals(packId, "Semiconductor", StringComparison.OrdinalIgnoreCase);

    /// <summary>3C/电子行业包。</summary>
    public static bool IsElectronics3C(string packId) => string.Equals(packId, Electronics3C, StringComparison.OrdinalIgnoreCase);

    /// <summary>SECS/GEM 平台特性定义。</summary>
    public static readonly PlatformFeatureDef SecsGemFeature = new(
        SecsGemFeatureId,
        "IndustryPack.Feature.SecsGem",
        "IndustryPack.Feature.SecsGemDesc",
        "SecsGem",
        25,
        ["Plugin.Automation.SecsGem"]);

    /// <summary>
    /// 产品展示用平台特性列表：在内置特性之后追加 SECS/GEM。
    /// </summary>
    public static IReadOnlyList<PlatformFeatureDef> Features { get; } =
        [.. PlatformFeatureCatalog.Features, SecsGemFeature];

    /// <summary>半导体行业包专用插件 ID（其余行业包禁用）。</summary>
    public static readonly string[] SemiconductorPluginIds =
        ["Plugin.Industry.EqpSemi", "Plugin.Device.LoadPort", "Plugin.Device.Aligner",
            "Plugin.Device.WaferRobot", "Plugin.Component.WaferStation"];

    /// <summary>3C 行业包专用插件 ID。</summary>
    public static readonly string[] Electronics3CPluginIds =
        ["Plugin.Industry.Eqp3C", "Plugin.FlowNodes.Production"];

    /// <summary>插件是否为半导体行业包专用插件。</summary>
    public static bool IsSemiconductorPlugin(string pluginId) =>
        SemiconductorPluginIds.Contains(pluginId, StringComparer.OrdinalIgnoreCase);

    /// <summary>插件是否为 3C 行业包专用插件。</summary>
    public static bool IsElectronics3CPlugin(string pluginId) =>
        Electronics3CPluginIds.Contains(pluginId, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 特性当前是否可用：Motion 与通用包始终可用；其余按已选开关，未设置时半导体/3C 默认开启 SECS/GEM。
    /// </summary>
    public static bool IsFeatureEnabled(
        string featureId,
        string packId,
        IReadOnlyDictionary<string, bool>? selectedFeatures)
    {
        // Motion is on for every pack, and General turns on every feature, even one the stored
        // switches mark false.
        if (string.Equals(featureId, "Motion", StringComparison.OrdinalIgnoreCase) || IsGeneral(packId))
        {
            return true;
        }

        // A stored switch for this feature decides the result and overrides the pack default, so a
        // Semiconductor pack can still have SECS/GEM turned off.
        if (selectedFeatures != null && selectedFeatures.TryGetValue(featureId, out var enabled))
        {
            return enabled;
        }

        // With no stored switch, only SECS/GEM defaults to on, and only for Semiconductor or 3C.
        // For example, "SecsGem" with pack "Plasma" gives false.
        return string.Equals(featureId, SecsGemFeatureId, StringComparison.OrdinalIgnoreCase)
               && (IsSemiconductor(packId) || IsElectronics3C(packId));
    }

    /// <summary>为缺失的特性开关补齐当前包的默认值。</summary>
    public static void EnsureFeatureDefaults(IndustryPackOptions options)
    {
        // Entries that already exist are kept. Each missing feature gets the default for the
        // current pack.
        foreach (var feature in Features)
        {
            if (options.EnabledPlatformFeatures.ContainsKey(feature.FeatureId))
            {
                continue;
            }

            // The feature's key is absent here, so the lookup inside IsFeatureEnabled falls
            // through to the pack default rules.
            options.EnabledPlatformFeatures[feature.FeatureId] =
                IsFeatureEnabled(feature.FeatureId, options.CurrentPackId, options.EnabledPlatformFeatures);
        }
    }
}
