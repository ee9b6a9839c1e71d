/*
 * Tests the settings-page view model and the configuration service behind it. It covers how the
 * page opens from saved options, how choosing packs drives feature switches, and what a save
 * writes to IndustryPack.json and the machine's plugin enablement. It also covers refused saves,
 * the lock from a machine declaration, mapping of old recipe ids and fallbacks when loading
 * options.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Plugin.Platform.IndustryPack.Services;
using Plugin.Platform.IndustryPack.ViewModels;
using Prism.Events;

namespace Plugin.Platform.IndustryPack.Tests;

public sealed class SettingsPageTests
{
    /// <summary>
    /// Returns the host unstarted so callers can write more files, such as Machine.json, before
    /// Start.
    /// </summary>
    private static ModuleHost WithSaved(string packId, string features, string recipe) => new ModuleHost()
        .Write("IndustryPack.json", $$"""
            { "CurrentPackId": "{{packId}}", "EnabledPlatformFeatures": {{features}}, "ActiveRecipePluginId": "{{recipe}}" }
            """);

    private static Dictionary<string, bool> Switches(IndustryPackSelectionViewModel page)
        => page.Features.ToDictionary(f => f.FeatureId, f => f.IsEnabled);

    /// <summary>
    /// Selects a pack the way the view does, by executing the select command with that pack's item.
    /// </summary>
    private static void Choose(IndustryPackSelectionViewModel page, string packId)
        => page.SelectPackCommand.Execute(page.Packs.Single(p => p.PackId == packId));

    [Fact]
    public void Page_opens_with_the_saved_choice_and_pack_defaults()
    {
        // The saved recipe id is lower case, yet the page selects Plugin.Recipe.Beta, so that
        // match ignores case.
        using var host = WithSaved("Semiconductor", """{ "Vision": true }""", "plugin.recipe.beta").Start();
        var page = host.Resolve<IndustryPackSelectionViewModel>();

        Assert.Equal("Semiconductor", page.SelectedPack!.PackId);
        Assert.Equal(["Semiconductor"], page.Packs.Where(p => p.IsExpanded && p.IsSelected).Select(p => p.PackId));
        // Only Vision was saved, but Motion and SecsGem are expected on as well, taken from the
        // defaults for Semiconductor.
        Assert.Equal(new Dictionary<string, bool> { ["Motion"] = true, ["Vision"] = true, ["SecsGem"] = true }, Switches(page));
        // Recipe plugins are expected ordered by LoadOrder, then by id ignoring case: VacPlasma
        // (1), then alpha and Beta (both 5). Ordinal order would put Beta first. RecipeCore and
        // Plugin.Recipe.VacPlasma are not offered.
        Assert.Equal(
            ["Plugin.Process.VacPlasma", "Plugin.Recipe.alpha", "Plugin.Recipe.Beta"],
            page.RecipePlugins.Select(p => p.PluginId));
        Assert.Equal("Plugin.Recipe.Beta", page.SelectedRecipePlugin!.PluginId);
        Assert.False(page.IsLockedByMachine);
        Assert.True(page.SaveCommand.CanExecute(null));
    }

    [Fact]
    public void Choosing_General_locks_every_feature_on_and_leaving_it_only_unlocks()
    {
        using var host = WithSaved("Semiconductor", """{ "Vision": false }""", "Plugin.Recipe.Beta").Start();
        var page = host.Resolve<IndustryPackSelectionViewModel>();

        Choose(page, "General");
        // Choosing a pack both selects and expands it, and clears both flags on every other pack.
        Assert.Equal(["General"], page.Packs.Where(p => p.IsExpanded || p.IsSelected).Select(p => p.PackId));
        Assert.All(page.Features, f => Assert.True(f.IsEnabled && !f.CanEdit));

        // Leaving General makes the switches editable again but keeps them all on, rather than
        // restoring the saved Vision false.
        Choose(page, "3C");
        Assert.Equal(["3C"], page.Packs.Where(p => p.IsExpanded || p.IsSelected).Select(p => p.PackId));
        Assert.All(page.Features, f => Assert.True(f.IsEnabled && f.CanEdit));
    }

    [Fact]
    public void Saving_from_the_page_writes_the_choice_switches_plugins_and_the_pack_and_warns()
    {
        using var host = WithSaved("Semiconductor", "{}", "Plugin.Recipe.Beta").Start();
        var page = host.Resolve<IndustryPackSelectionViewModel>();
        var toasts = new List<ToastMessage>();
        host.Events.GetEvent<PubSubEvent<ToastMessage>>().Subscribe(toasts.Add);

        // Trace: 3C is chosen, SecsGem is switched off and Vision on, and the recipe stays the
        // saved Beta.
        Choose(page, "3C");
        page.Features.Single(f => f.FeatureId == "SecsGem").IsEnabled = false;
        page.Features.Single(f => f.FeatureId == "Vision").IsEnabled = true;
        page.SaveCommand.Execute(null);

        IndustryPackOptions saved = host.Saved();
        Assert.Equal(("3C", "Plugin.Recipe.Beta"), (saved.CurrentPackId, saved.ActiveRecipePluginId));
        Assert.Equal(new Dictionary<string, bool> { ["Motion"] = true, ["Vision"] = true, ["SecsGem"] = false }, saved.EnabledPlatformFeatures);
        // Expected machine map: Plugin.Other is kept. Feature plugins follow their switches. Beta
        // is on with its dependency RecipeCore, and RecipeCore's dependency EqpSemi is on even
        // though 3C is chosen. Eqp3C is on for the pack. Every other recipe or process plugin is
        // off.
        Assert.Equal(
            new Dictionary<string, bool>
            {
                ["Plugin.Other"] = true,
                ["Plugin.Automation.SecsGem"] = false,
                ["Plugin.Industry.Eqp3C"] = true,
                ["Plugin.Industry.EqpSemi"] = true,
                ["Plugin.Motion"] = true,
                ["Plugin.Process.VacPlasma"] = false,
                ["Plugin.Recipe.alpha"] = false,
                ["Plugin.Recipe.Beta"] = true,
                ["Plugin.Recipe.VacPlasma"] = false,
                ["Plugin.Shared.RecipeCore"] = true,
                ["Plugin.Vision"] = true
            },
            host.MachinePlugins());
        Assert.Equal("3C", host.Resolve<IIndustryPackService>().CurrentPackId);
        // Exactly one toast, a warning, is expected from the save.
        Assert.Equal(ToastLevel.Warning, Assert.Single(toasts).Level);
    }

    /// <summary>
    /// Both a null recipe and a plugin that is not offered as a recipe throw. Comparing both files
    /// to their text before the call shows nothing was written.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("Plugin.Shared.RecipeCore")]
    public void Saving_without_a_valid_recipe_plugin_is_refused_and_changes_nothing(string? recipe)
    {
        using var host = WithSaved("Semiconductor", "{}", "Plugin.Recipe.Beta").Start();
        string options = host.Read("IndustryPack.json");
        string machine = host.Read("Machine.json");

        Assert.Throws<InvalidOperationException>(() =>
            host.Resolve<IndustryPackCfgService>().Save("3C", new Dictionary<string, bool>(), recipe));

        Assert.Equal(options, host.Read("IndustryPack.json"));
        Assert.Equal(machine, host.Read("Machine.json"));
    }

    [Fact]
    public void Machine_declaration_locks_the_page_and_wins_over_saved_choice_and_caller()
    {
        using var host = WithSaved("Semiconductor", "{}", "Plugin.Recipe.Beta").Write("Machine.json", """
            { "MachineIndustry": { "IndustryPackIds": [ "3C" ], "RequiredRecipePluginId": "Plugin.Recipe.alpha" } }
            """).Start();
        var page = host.Resolve<IndustryPackSelectionViewModel>();

        Choose(page, "General");
        Assert.True(page.IsLockedByMachine);
        Assert.Equal("3C", page.SelectedPack!.PackId);
        Assert.Equal("Plugin.Recipe.alpha", page.SelectedRecipePlugin!.PluginId);

        host.Resolve<IndustryPackCfgService>().Save("General", new Dictionary<string, bool>(), "Plugin.Recipe.Beta");
        IndustryPackOptions saved = host.Saved();
        Assert.Equal(("3C", "Plugin.Recipe.alpha"), (saved.CurrentPackId, saved.ActiveRecipePluginId));
    }

    /// <summary>
    /// Both old ids are expected to be saved as Plugin.Process.VacPlasma and enabled in the machine
    /// file.
    /// </summary>
    [Theory]
    [InlineData("Plugin.Recipe.VacuumPlasma")]
    [InlineData("Plugin.Recipe.VacPlasma")]
    public void Old_recipe_ids_are_saved_as_the_vacuum_plasma_process_plugin(string oldId)
    {
        using var host = new ModuleHost().Start();

        host.Resolve<IndustryPackCfgService>().Save("3C", new Dictionary<string, bool>(), oldId);

        Assert.Equal("Plugin.Process.VacPlasma", host.Saved().ActiveRecipePluginId);
        Assert.True(host.MachinePlugins()["Plugin.Process.VacPlasma"]);
    }

    /// <summary>
    /// Case one: the saved Motion false is forced to true, the saved SecsGem false is kept, and the
    /// missing Vision comes out false. Case two: under General all three are true whatever was
    /// saved.
    /// </summary>
    [Theory]
    [InlineData("Semiconductor", """{ "Motion": false, "SecsGem": false }""", false, false)]
    [InlineData("General", """{ "Vision": false, "SecsGem": false }""", true, true)]
    public void Loaded_options_keep_saved_switches_force_Motion_and_turn_everything_on_for_General(
        string packId, string features, bool vision, bool secsGem)
    {
        using var host = WithSaved(packId, features, "Plugin.Recipe.Beta").Start();

        IndustryPackOptions options = host.Resolve<IndustryPackCfgService>().LoadOptions();

        Assert.Equal(
            new Dictionary<string, bool> { ["Motion"] = true, ["Vision"] = vision, ["SecsGem"] = secsGem },
            options.EnabledPlatformFeatures);
    }

    [Theory]
    [InlineData(" ")]
    [InlineData("Unknown")]
    public void A_blank_or_unknown_saved_pack_falls_back_to_the_current_pack(string savedPack)
    {
        using var host = new ModuleHost().Start();
        // The service is switched to Plasma first, so the fallback is seen to be the service's
        // current pack and not General.
        host.Resolve<IIndustryPackService>().SetCurrentPack("Plasma");
        host.Write("IndustryPack.json", $$"""{ "CurrentPackId": "{{savedPack}}" }""");

        Assert.Equal("Plasma", host.Resolve<IndustryPackCfgService>().LoadOptions().CurrentPackId);
    }
}
