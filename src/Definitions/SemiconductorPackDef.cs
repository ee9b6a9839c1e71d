/*
 * Describes the Semiconductor industry pack by id, localization keys and icon name; Order 10
 * places it between General (0) and 3C (15) when packs are sorted.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.Definitions;

[Singleton]
[Singleton<IIndustryPackDef>]
public sealed class SemiconductorPackDef : IIndustryPackDef
{
    public string PackId => "Semiconductor";

    public string NameKey => "IndustryPack.Semiconductor";

    public string DescriptionKey => "IndustryPack.SemiconductorDesc";

    public string Icon => "Chip";

    public int Order => 10;
}
