/*
 * Reports whether the two setup steps named in StepIds are configured. The IndustryPack step is
 * always reported as configured, with the number of known packs. The MachineType step reads
 * App.json and counts as configured only when CurrentMachineType is not blank.
 */
using System.Collections.Generic;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Core.Cfg.Options;
using BRAVANIA.Plugin.SDK.CfgCenter;
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.CfgCenter;

[Singleton<ICfgStepStatusProvider>]
public sealed class SystemCfgStepStatusProvider : ICfgStepStatusProvider
{
    private readonly ICfgFile _cfgFile;
    private readonly IIndustryPackService _industry;

    public IReadOnlyCollection<string> StepIds { get; } = new[] { "IndustryPack", "MachineType" };

    public SystemCfgStepStatusProvider(ICfgFile cfgFile, IIndustryPackService industry)
    {
        _cfgFile = cfgFile;
        _industry = industry;
    }

    /// <summary>
    /// Any step id other than the two listed falls through to NotConfigured rather than throwing.
    /// </summary>
    public CfgStepStatusResult GetStatus(string stepId) => stepId switch
    {
        "IndustryPack" => CfgStepStatusResult.Configured(stepId, _industry.Packs.Count),
        "MachineType" => MachineStatus(),
        _ => CfgStepStatusResult.NotConfigured(stepId)
    };

    private CfgStepStatusResult MachineStatus()
    {
        AppOptions options = _cfgFile.Load<AppOptions>("App.json");
        return string.IsNullOrWhiteSpace(options.CurrentMachineType)
            ? CfgStepStatusResult.NotConfigured("MachineType")
            : CfgStepStatusResult.Configured("MachineType", 0);
    }
}
