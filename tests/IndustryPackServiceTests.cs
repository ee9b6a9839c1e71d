/*
 * Tests the industry-pack service through a started module host: the fixed pack order, how the
 * start-up pack is chosen, tag visibility, and what a pack switch saves, publishes and logs.
 */
using BRAVANIA.Plugin.SDK.IndustryPack;
using Prism.Events;

namespace Plugin.Platform.IndustryPack.Tests;

public sealed class IndustryPackServiceTests
{
    /// <summary>
    /// Case one: the first non-blank declared pack, Plasma, beats the saved 3C. Case two: nothing
    /// is declared, so the saved id is matched ignoring case. Case three: an unknown saved id with
    /// no declaration falls back to General.
    /// </summary>
    [Theory]
    [InlineData("3C", """[ " ", "Plasma" ]""", "Plasma")]
    [InlineData("semiconductor", "[]", "Semiconductor")]
    [InlineData("Unknown", "[]", "General")]
    public void Packs_are_ordered_and_the_start_up_pack_comes_from_declaration_then_saved_choice(
        string savedPack, string declaredPacks, string expectedPack)
    {
        using var host = new ModuleHost()
            .Write("IndustryPack.json", $$"""{ "CurrentPackId": "{{savedPack}}" }""")
            .Write("Machine.json", $$"""{ "MachineIndustry": { "IndustryPackIds": {{declaredPacks}} } }""")
            .Start();
        var service = host.Resolve<IIndustryPackService>();

        Assert.Equal(["General", "Semiconductor", "3C", "Plasma"], service.Packs.Select(p => p.PackId));
        Assert.Equal(expectedPack, service.CurrentPackId, ignoreCase: true);
    }

    [Fact]
    public void Tagged_items_are_visible_for_the_current_and_declared_packs_and_all_under_General()
    {
        using var host = new ModuleHost()
            .Write("Machine.json", """{ "MachineIndustry": { "IndustryPackIds": [ "Semiconductor", "3C" ] } }""")
            .Start();
        var service = host.Resolve<IIndustryPackService>();

        // Null or empty tags count as untagged and are always visible. At start the current pack
        // is the first declared one, Semiconductor.
        Assert.True(service.IsVisible(null));
        Assert.True(service.IsVisible([]));
        Assert.True(service.IsVisible(["semiconductor"]));
        // One matching tag is enough: 3c matches the declared 3C ignoring case, while Plasma alone
        // matches neither the current nor a declared pack.
        Assert.True(service.IsVisible(["Plasma", "3c"]));
        Assert.False(service.IsVisible(["Plasma"]));

        // Under General any tagged item shows, even one for a pack the machine does not declare.
        service.SetCurrentPack("General");
        Assert.True(service.IsVisible(["Plasma"]));
    }

    [Fact]
    public void Switching_pack_saves_publishes_and_logs_once()
    {
        using var host = new ModuleHost().Start();
        var service = host.Resolve<IIndustryPackService>();
        var published = new List<string>();
        host.Events.GetEvent<PubSubEvent<IndustryPackChangedEvent>>().Subscribe(e => published.Add(e.PackId));

        service.SetCurrentPack("Plasma");
        Assert.Equal("Plasma", host.Saved().CurrentPackId);
        // The file is overwritten before a second switch to the same pack in other casing; the
        // unchanged file, single event and single log line show that switch did nothing.
        host.Write("IndustryPack.json", "{}");
        service.SetCurrentPack("PLASMA");

        Assert.Equal("Plasma", service.CurrentPackId);
        Assert.Equal(["Plasma"], published);
        Assert.Single(host.Log, line => line.Contains("Plasma"));
        Assert.Equal("{}", host.Read("IndustryPack.json"));
    }
}
