using System;
using System.IO;
using System.Windows.Forms;

namespace DataManager
{
    internal static class Program
    {
        /// <summary>
        /// Reads the server URL, shows the splash while the app home is prepared and the forms are
        /// loaded, checks the program's version, then opens the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            StartupUtils.updateClientPreferences();

            StartupInfo startupInfo;
            using (SplashScreen splash = new SplashScreen())
            {
                splash.ShowDialog();
                startupInfo = (StartupInfo)splash.Tag;
            }
            if (startupInfo == null)
            {
                return;
            }
            AppEventLog.assignLogFile(new FileInfo(Path.Combine(startupInfo.appdir.FullName, "DataManager.log")));

            VersionChecker.doVersionCheck();
            Application.Run(new MainForm(startupInfo));
        }
    }
}
