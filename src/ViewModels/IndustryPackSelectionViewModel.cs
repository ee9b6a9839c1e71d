/*
 * Holds the state of the industry pack settings page. The constructor reads the machine
 * declaration and the saved options once, then builds three lists: the packs, the platform
 * features with their starting on/off state, and the recipe plugins with the active one marked.
 * Selecting a pack updates the accordion flags, applies the General lock that forces every feature
 * on and read-only, and refreshes whether saving is allowed. Saving requires both a pack and a
 * selected recipe plugin. It writes the pack, the feature switches and the plugin through the
 * config service, then tells the pack service to switch and shows a toast. Dispose detaches the
 * plugin change handlers.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Events;
using BRAVANIA.Core.Cfg;
using BRAVANIA.Core.Events;
using BRAVANIA.UI.Foundation.Mvvm;
using BRAVANIA.UI.Foundation.Localization;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.IndustryPack;
using Plugin.Platform.IndustryPack.CfgCenter;
using Plugin.Platform.IndustryPack.Services;

namespace Plugin.Platform.IndustryPack.ViewModels;

/// <summary>
/// 行业包选择 ViewModel。机型声明行业时锁定选择；否则可在此配置行业、平台特性与配方插件。
/// </summary>
public sealed class IndustryPackSelectionViewModel : ObservableObject, IDisposable
{
    private readonly IIndustryPackService _service;
    private readonly IndustryPackCfgService _configurationService;
    private readonly IEventAggregator? _toast;
    private readonly RelayCommand _saveCommand;
    private readonly RelayCommand<IndustryPackOptionViewModel?> _selectPackCommand;
    private IndustryPackOptionViewModel? _selectedPack;

    /// <summary>
    /// 初始化行业包选择 ViewModel。
    /// </summary>
    /// <param name="service">行业包服务。</param>
    /// <param name="configurationService">行业包配置服务。</param>
    /// <param name="toast">事件聚合器（用于提示）。</param>
    public IndustryPackSelectionViewModel(
        IIndustryPackService service,
        IndustryPackCfgService configurationService,
        IEventAggregator? toast = null)
    {
        _service = service;
        _configurationService = configurationService;
        _toast = toast;
        // Fixed for the lifetime of the view model. If the machine declaration changes later, the
        // page only reflects it once the view model is rebuilt.
        IsLockedByMachine = MachineIndustryDeclaration.IsDeclared(_configurationService.LoadMachineDeclaration());
        // The starting feature states and the plugin mark come from this snapshot of the saved
        // options, not from the pack that ends up selected below.
        var options = _configurationService.LoadOptions();
        Packs = new ObservableCollection<IndustryPackOptionViewModel>(
            service.Packs.Select(p => new IndustryPackOptionViewModel(p)));
        // Features are shown sorted by their Order value. SECS/GEM uses order 25, so it takes its
        // place among the built-in features rather than always coming last.
        Features = new ObservableCollection<PlatformFeatureOptionViewModel>(
            IndustryPackEnablement.Features
                .OrderBy(f => f.Order)
                .Select(f => new PlatformFeatureOptionViewModel(
                    f,
                    IndustryPackEnablement.IsFeatureEnabled(
                        f.FeatureId,
                        options.CurrentPackId,
                        options.EnabledPlatformFeatures))));
        // A plugin starts selected when its ID matches the saved active plugin, ignoring case. If
        // nothing matches, no plugin is selected and saving stays disabled.
        RecipePlugins = new ObservableCollection<RecipePluginOptionViewModel>(
            _configurationService.GetRecipePlugins().Select(p => new RecipePluginOptionViewModel(
                p,
                string.Equals(p.Metadata.Id, options.ActiveRecipePluginId, StringComparison.OrdinalIgnoreCase))));
        // Created after the collections are filled, because CanSave reads SelectedPack and
        // RecipePlugins.
        _saveCommand = new RelayCommand(Save, CanSave);
        _selectPackCommand = new RelayCommand<IndustryPackOptionViewModel?>(SelectPack);
        // Lets SelectedRecipePlugin and the save state follow a plugin being ticked. Dispose
        // detaches these same handlers.
        foreach (var plugin in RecipePlugins)
        {
            plugin.PropertyChanged += OnRecipePluginPropertyChanged;
        }

        // 选中当前配置的行业，找不到时选中第一项。
        _selectedPack = Packs.FirstOrDefault(p =>
                            string.Equals(p.PackId, options.CurrentPackId, StringComparison.OrdinalIgnoreCase))
                        ?? Packs.FirstOrDefault();
        // Stays null when the service lists no packs. In that case nothing is highlighted and
        // CanSave returns false.
        if (_selectedPack != null)
        {
            _selectedPack.IsExpanded = true;
            _selectedPack.IsSelected = true;
        }

        // Runs last so that a saved General pack forces every feature on over the values loaded
        // above.
        ApplyGeneralLockState();
    }

    /// <summary>行业包列表（可折叠列表形式）。</summary>
    public ObservableCollection<IndustryPackOptionViewModel> Packs { get; }

    /// <summary>平台特性开关列表。</summary>
    public ObservableCollection<PlatformFeatureOptionViewModel> Features { get; }

    /// <summary>设备内核配方插件列表；安装包可含多个插件，运行时只启用选中的一个。</summary>
    public ObservableCollection<RecipePluginOptionViewModel> RecipePlugins { get; }

    /// <summary>列表当前选中项。</summary>
    public IndustryPackOptionViewModel? SelectedPack
    {
        get => _selectedPack;
        set
        {
            // SetProperty returns false for the same reference, so selecting the current pack
            // again does nothing.
            if (SetProperty(ref _selectedPack, value))
            {
                // Accordion behavior: only the chosen row is expanded and highlighted, and
                // choosing null collapses every row.
                foreach (var pack in Packs)
                {
                    pack.IsExpanded = ReferenceEquals(pack, value);
                    pack.IsSelected = ReferenceEquals(pack, value);
                }

                // Moving away from General unlocks the features but leaves them at the true value
                // that General forced.
                ApplyGeneralLockState();
                OnPropertyChanged(nameof(CurrentPackName));
                // CanSave depends on SelectedPack, so the command has to re-evaluate after every
                // change.
                _saveCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>保存命令（切换行业包）。</summary>
    public ICommand SaveCommand => _saveCommand;

    /// <summary>选择行业包命令（机型锁定时无效）。</summary>
    public ICommand SelectPackCommand => _selectPackCommand;

    /// <summary>当前显示行业包名称。</summary>
    public string CurrentPackName => SelectedPack?.Name ?? _service.CurrentPackId;

    /// <summary>是否由机型定义决定行业并禁用本机选择。</summary>
    public bool IsLockedByMachine { get; }

    /// <summary>当前机型是否允许在本界面选择行业。</summary>
    public bool CanSelectIndustry => !IsLockedByMachine;

    /// <summary>状态说明文案。</summary>
    public string StatusMessage => IsLockedByMachine
        ? Loc.T(
            "IndustryPack.MachineLockedSubtitle",
            "当前机型已写死行业与制程，无需再选。")
        : Loc.T(
            "IndustryPack.Subtitle",
            "选择后当前界面立即更新；插件加载与导航在保存并重启后完全生效。");

    /// <summary>当前选择是否为通用行业（特性全部可用且不可在此编辑）。</summary>
    public bool IsGeneralSelected =>
        SelectedPack != null && IndustryPackEnablement.IsGeneral(SelectedPack.PackId);

    /// <summary>当前选中的设备内核配方插件。</summary>
    public RecipePluginOptionViewModel? SelectedRecipePlugin =>
        RecipePlugins.FirstOrDefault(plugin => plugin.IsSelected);

    /// <summary>候选配方插件列表是否非空。</summary>
    public bool HasRecipePlugins => RecipePlugins.Count > 0;

    /// <summary>
    /// For example, a pack chosen with no recipe plugin ticked keeps the save button disabled.
    /// </summary>
    private bool CanSave() => SelectedPack != null && SelectedRecipePlugin != null;

    private void OnRecipePluginPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only selection changes affect SelectedRecipePlugin and CanSave, so other property
        // changes are ignored.
        if (e.PropertyName != nameof(RecipePluginOptionViewModel.IsSelected))
        {
            return;
        }

        OnPropertyChanged(nameof(SelectedRecipePlugin));
        _saveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>释放资源。</summary>
    public void Dispose()
    {
        // Removes the handlers added in the constructor, so the plugin option objects no longer
        // refer back to this view model.
        foreach (var plugin in RecipePlugins)
        {
            plugin.PropertyChanged -= OnRecipePluginPropertyChanged;
        }
    }
    private void SelectPack(IndustryPackOptionViewModel? pack)
    {
        // When the machine locks the selection, the command ignores every click. A null argument
        // is also ignored.
        if (IsLockedByMachine || pack == null) return;
        SelectedPack = pack;
    }

    /// <summary>持久化行业选择并通知核心切换。</summary>
    private void Save()
    {
        // Guards the dereferences below in case the command runs without a selection.
        if (SelectedPack is null)
        {
            return;
        }

        // Takes the displayed on/off state of every feature. Under General this is all true,
        // because of ApplyGeneralLockState.
        var features = Features.ToDictionary(
            f => f.FeatureId,
            f => f.IsEnabled,
            StringComparer.OrdinalIgnoreCase);
        // The options are saved before the pack service is told to switch. The plugin ID is null
        // if no recipe plugin is selected.
        _configurationService.Save(SelectedPack.PackId, features, SelectedRecipePlugin?.PluginId);
        _service.SetCurrentPack(SelectedPack.PackId);
        // A warning-level toast with a duration argument of 3000. It is skipped when no event
        // aggregator was supplied.
        _toast?.PublishToast(
            Loc.T("IndustryPack.SavedRestartToast", "行业包配置已保存；当前界面已更新，插件加载与导航在重启后完全生效"),
            BRAVANIA.Core.Abstractions.ToastLevel.Warning,
            3000);
        // CurrentPackName falls back to the service's CurrentPackId when no pack is selected, so
        // it is refreshed after the switch.
        OnPropertyChanged(nameof(CurrentPackName));
        _saveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>通用行业时特性全部可用且锁定；其他行业时解除锁定。</summary>
    private void ApplyGeneralLockState()
    {
        // Read once, so every feature gets the same lock state in this pass.
        var locked = IsGeneralSelected;
        foreach (var feature in Features)
        {
            feature.IsLockedByGeneral = locked;
            if (locked)
            {
                // Features are only forced on while locked. Unlocking does not change IsEnabled.
                feature.IsEnabled = true;
            }
        }

        // IsGeneralSelected is computed from SelectedPack, so it is raised here because this
        // method runs after every selection change.
        OnPropertyChanged(nameof(IsGeneralSelected));
    }
}

/// <summary>行业包选项 ViewModel（列表中一行）。</summary>
public sealed class IndustryPackOptionViewModel : ObservableObject
{
    private bool _isExpanded;
    private bool _isSelected;

    /// <summary>初始化行业包选项。</summary>
    public IndustryPackOptionViewModel(IIndustryPackDef definition)
    {
        PackId = definition.PackId;
        // The pack ID is passed as the default text for the name lookup.
        Name = Loc.T(definition.NameKey, definition.PackId);
        // An empty description key skips the lookup and gives an empty description.
        Description = string.IsNullOrEmpty(definition.DescriptionKey)
            ? string.Empty
            : Loc.T(definition.DescriptionKey, string.Empty);
        Icon = definition.Icon;
    }

    /// <summary>行业包 ID。</summary>
    public string PackId { get; }

    /// <summary>当前语言名称。</summary>
    public string Name { get; }

    /// <summary>当前语言说明。</summary>
    public string Description { get; }

    /// <summary>图标键。</summary>
    public string Icon { get; }

    /// <summary>是否展开（手风琴：仅当前选中项展开）。</summary>
    public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

    /// <summary>是否为当前选中行（高亮背景）。</summary>
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
}

/// <summary>平台特性选项（名称/说明本地化，可开关）。</summary>
public sealed class PlatformFeatureOptionViewModel : ObservableObject
{
    private bool _isEnabled;
    private bool _isLockedByGeneral;

    /// <summary>初始化平台特性选项。</summary>
    public PlatformFeatureOptionViewModel(PlatformFeatureDef definition, bool isEnabled)
    {
        FeatureId = definition.FeatureId;
        // The feature ID is the default text for the name, and the description defaults to empty.
        Name = Loc.T(definition.NameKey, definition.FeatureId);
        Description = Loc.T(definition.DescriptionKey, string.Empty);
        Icon = definition.Icon;
        _isEnabled = isEnabled;
    }

    /// <summary>特性 ID。</summary>
    public string FeatureId { get; }

    /// <summary>当前语言名称。</summary>
    public string Name { get; }

    /// <summary>当前语言说明。</summary>
    public string Description { get; }

    /// <summary>图标键。</summary>
    public string Icon { get; }

    /// <summary>是否启用。</summary>
    public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value); }

    /// <summary>通用行业时由“可选特性”切换为“全部可用”，锁定不可改。</summary>
    public bool IsLockedByGeneral
    {
        get => _isLockedByGeneral;
        set
        {
            // CanEdit is computed from this flag, so it is only re-announced when the flag
            // actually changes.
            if (SetProperty(ref _isLockedByGeneral, value))
            {
                OnPropertyChanged(nameof(CanEdit));
            }
        }
    }

    /// <summary>当前是否允许在本页编辑（通用行业时全部可用 → 不可编辑）。</summary>
    public bool CanEdit => !IsLockedByGeneral;
}

/// <summary>设备内核配方插件选项。</summary>
public sealed class RecipePluginOptionViewModel : ObservableObject
{
    private bool _isSelected;

    /// <summary>初始化配方插件选项。</summary>
    public RecipePluginOptionViewModel(PluginCatalogItem item, bool isSelected)
    {
        PluginId = item.Metadata.Id;
        // A blank metadata name falls back to the plugin ID, so the list never shows an empty
        // name.
        Name = string.IsNullOrWhiteSpace(item.Metadata.Name) ? item.Metadata.Id : item.Metadata.Name;
        Description = item.Metadata.Description;
        Version = item.Metadata.Version.ToString();
        // Localized from IsEffectiveEnabled at construction and not updated afterwards.
        EffectiveStatus = item.IsEffectiveEnabled
            ? Loc.T("IndustryPack.Plugin.EffectiveEnabled", "已启用")
            : Loc.T("IndustryPack.Plugin.EffectiveDisabled", "未启用");
        // A null reason is turned into an empty string, so HasDisabledReason and the bindings
        // never see null.
        DisabledReason = item.DisabledReason ?? string.Empty;
        _isSelected = isSelected;
    }

    /// <summary>插件 ID。</summary>
    public string PluginId { get; }

    /// <summary>插件显示名。</summary>
    public string Name { get; }

    /// <summary>插件说明。</summary>
    public string? Description { get; }

    /// <summary>插件版本。</summary>
    public string Version { get; }

    /// <summary>启用状态文本。</summary>
    public string EffectiveStatus { get; }

    /// <summary>禁用原因。</summary>
    public string DisabledReason { get; }

    /// <summary>是否有禁用原因。</summary>
    public bool HasDisabledReason => !string.IsNullOrWhiteSpace(DisabledReason);

    /// <summary>是否选中。</summary>
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
}
