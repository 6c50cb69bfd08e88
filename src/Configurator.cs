/*
 * Declares the contracts shared across the configurator: a message-box abstraction mirroring four
 * WPF MessageBox.Show overloads, with a default that forwards each call to WPF; an empty port
 * marker that Port implements; view, view-model and device interfaces; and the SetupN numbering
 * whose integer values DataFeeder.SetChangeingSetup writes to the device.
 */
using System.Windows;
using System.Windows.Forms;

namespace Configurator
{
    /// <summary>
    /// DataFeeder shows every error through a static field of this type, so assigning another
    /// implementation to that field replaces all of its dialogs.
    /// </summary>
    public interface IMessageBox
    {
        MessageBoxResult Show(string messageBoxText);
        MessageBoxResult Show(string messageBoxText, string caption);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage boxImage);
    }

    /// <summary>
    /// DataFeeder's default box: each overload calls the WPF MessageBox.Show of the same shape.
    /// </summary>
    public class DefaultMessageBox : IMessageBox
    {
        public MessageBoxResult Show(string messageBoxText) => System.Windows.MessageBox.Show(messageBoxText);

        public MessageBoxResult Show(string messageBoxText, string caption) => System.Windows.MessageBox.Show(messageBoxText, caption);

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => System.Windows.MessageBox.Show(messageBoxText, caption, button);

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage boxImage) => System.Windows.MessageBox.Show(messageBoxText, caption, button, boxImage);
    }

    public interface IPort
    {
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
    /// SetChangeingSetup casts these to int and writes them as they are, so the numeric values
    /// matter: passing Undefined writes 0.
    /// </summary>
    public enum SetupN
    {
        Undefined = 0,
        Setup1 = 1,
        Setup2 = 2,
    }

}
