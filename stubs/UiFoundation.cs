// Stand-in of the host platform's UI foundation: the view's base class, localisation (the host's
// own is not rebuilt, so the fallback text is given) and the MVVM helpers the view model calls.
using System.Reflection;
using System.Windows.Input;

namespace BRAVANIA.UI.Foundation
{
    public class ThemedUserControl : System.Windows.Controls.UserControl
    {
    }
}

namespace BRAVANIA.UI.Foundation.Localization
{
    public interface ILocalizationService
    {
        void RegisterResourceProviders(string prefix, Assembly assembly);
    }

    public static class Loc
    {
        public static string T(string key, string fallback) => fallback;
    }
}

namespace BRAVANIA.UI.Foundation.Mvvm
{
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }

    public sealed class RelayCommand(Action execute, Func<bool>? canExecute = null) : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object? parameter) => execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class RelayCommand<T>(Action<T> execute) : ICommand
    {
        /// <summary>Always executable, so the state never changes.</summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => execute((T)parameter!);
    }
}
