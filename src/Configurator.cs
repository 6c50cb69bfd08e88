using System.Windows;
using System.Windows.Forms;

namespace Configurator
{
    /// <summary>
    /// Mirrors the WPF MessageBox overloads so DataFeeder.MessageBox can be replaced without
    /// touching callers.
    /// </summary>
    public interface IMessageBox
    {
        MessageBoxResult Show(string messageBoxText);
        MessageBoxResult Show(string messageBoxText, string caption);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage boxImage);
    }

    public interface IViewModel
    {
        bool Visible { get; set; }
        void Read();
        void Write();
        void Init();
    }

    public interface IView
    {
        string Title { get; }
        void Close();
        IViewModel ViewModel { get; }
        void SetSize(double Width, double Height);
    }

    public interface IDevice
    {
        IView[] Views { get; }
        void CloseViews();
        void InitViews(IView[] views);
        int SelectedViewIndex { get; set; }
    }
    /// <summary>
    /// The numeric values are what DataFeeder writes to the set-selector register 109.
    /// </summary>
    public enum SetupN
    {
        Undefined = 0,
        Setup1 = 1,
        Setup2 = 2,
    }

}
