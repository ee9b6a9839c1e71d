/*
 * Describes the General industry pack, the id IndustryPackService falls back to for unknown packs;
 * Order 0 sorts it ahead of Semiconductor and 3C.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Platform.IndustryPack.Definitions;

[Singleton]
[Singleton<IIndustryPackDef>]
public sealed class GeneralPackDef : IIndustryPackDef
{
    public string PackId => "General";

    public string NameKey => "IndustryPack.General";

    public string DescriptionKey => "IndustryPack.GeneralDesc";

    public string Icon => "Factory";

    public int Order => 0;
}
