/*
 * Describes the 3C electronics industry pack by id, localization keys and icon name; its Order of
 * 15 sorts it after General and Semiconductor.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.Definitions;

[Singleton]
[Singleton<IIndustryPackDef>]
public sealed class Electronics3CPackDef : IIndustryPackDef
{
    public string PackId => "3C";

    public string NameKey => "IndustryPack.Electronics3C";

    public string DescriptionKey => "IndustryPack.Electronics3CDesc";

    public string Icon => "WorkOrder";

    public int Order => 15;
}
