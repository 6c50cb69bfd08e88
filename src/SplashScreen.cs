using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace splashscreen
{
    /// <summary>
    /// A borderless, centred form showing the background image. It runs on a thread of its own, so
    /// it stays drawn while the caller's thread sleeps or works.
    /// </summary>
    public class SplashScreen : Form
    {
        public static readonly SplashScreen Instance = new SplashScreen();
        private static Thread thread;

        private SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        public static void SetBackgroundImage(Image image)
        {
            Instance.BackgroundImage = image;
            Instance.ClientSize = image.Size;
        }

        public static void BeginDisplay()
        {
            thread = new Thread(() => Application.Run(Instance));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Closes the splash and waits for its thread to end, so the process can exit.
        /// </summary>
        public static void EndDisplay()
        {
            Instance.Invoke(new MethodInvoker(Instance.Close));
            thread.Join();
        }
    }
}
