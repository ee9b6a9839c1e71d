/*
 * Code-behind for the industry pack settings page, which only connects the XAML to its view model.
 * The module's settings factory uses the constructor that takes a view model, which sets it as the
 * DataContext.
 */
using System.Windows.Controls;
using BRAVANIA.UI.Foundation;
using Plugin.Platform.IndustryPack.ViewModels;
using Plugin.Platform.IndustryPack.CfgCenter;

namespace Plugin.Platform.IndustryPack.Views;

/// <summary>
/// 行业包选择界面。机型声明行业时锁定选择；否则由用户在此选择。纯 UI。
/// </summary>
public partial class IndustryPackSelectionView : ThemedUserControl
{
    /// <summary>创建默认行业包选择视图。</summary>
    public IndustryPackSelectionView()
    {
        // Builds the XAML tree. The overload below calls this before it assigns the DataContext.
        InitializeComponent();
    }

    /// <summary>使用显式 ViewModel 创建行业包选择视图。</summary>
    /// <param name="viewModel">行业包选择 ViewModel。</param>
    public IndustryPackSelectionView(IndustryPackSelectionViewModel viewModel) : this()
    {
        // The view model is not disposed here. It is a container singleton shared by every
        // instance of this view.
        DataContext = viewModel;
    }
}
