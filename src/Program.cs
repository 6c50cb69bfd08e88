/*
 * Keeps the application's global state: the project file name, the loaded XML project and the
 * registered ports. Its entry point sets WinForms rendering options and shows a splash screen
 * unless told to skip it.
 */
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Configurator.Properties;

namespace Configurator
{
    internal static class Program
    {
        public static string projectFileName;

        public static List<Port> ports = new List<Port>();
        public static XmlDocument project;

        /// <summary>
        /// Uses the same case-insensitive, first-match-or-null lookup as Port.getPort.
        /// </summary>
        public static Port getPort(string name)
        {
            for (int i = 0; i < ports.Count; i++)
            {
                if (string.Compare(ports[i].portname, name, true) == 0)
                    return ports[i];
            }
            return null;
        }

        [System.STAThread]
        static void Main(string[] args)
        {
            bool skipSplash = false;

            if (args.Length > 0)
            {
                // Only the first argument is checked, and the comparison is case-sensitive.
                if (args[0] == "skipsplash")
                    skipSplash = true;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            splashscreen.SplashScreen.Instance.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 0);
            splashscreen.SplashScreen.SetBackgroundImage(Resources.JALMENEX);
            if (!skipSplash)
                splashscreen.SplashScreen.BeginDisplay();

            // Runs whether or not the splash is shown, so startup always pauses for 1.5 seconds.
            System.Threading.Thread.Sleep(1500);

            if (!skipSplash)
                splashscreen.SplashScreen.EndDisplay();
        }
    }
}
