/*
 * Describes the Plasma industry pack with constant values only, and is registered as a singleton
 * both as itself and as IIndustryPackDef.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.Definitions;

/// <summary>
/// 等離子 (Plasma) 工業包
/// </summary>
[Singleton, Singleton<IIndustryPackDef>]
public sealed class PlasmaPackDef : IIndustryPackDef
{
    public string PackId => "Plasma";
    public string NameKey => "IndustryPack.Plasma";
    public string DescriptionKey => "IndustryPack.PlasmaDesc";
    public string Icon => "Bolt";
    /// <summary>
    /// Each read returns the constant 20.
    /// </summary>
    public int Order => 20;
}
