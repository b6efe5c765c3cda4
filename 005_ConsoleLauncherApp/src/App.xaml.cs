/*
 * Runs a single copy of the application by claiming a named mutex at startup. The first copy opens
 * the main window and keeps any command-line arguments, and the exit code is logged when the
 * application ends.
 */
using System;
using System.Threading;
using System.Windows;

namespace Console_Launcher_App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced while the process runs.
        /// </summary>
        private static Mutex _mutex;

        private readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        public static string[] Args { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // Asks for initial ownership; createdNew comes back false when another process already
            // created this name.
            _mutex = new Mutex(true, "Console Launcher App", out createdNew);
            if (!createdNew)
            {
                logger.Warn("Another instance of this application is already running... shutting down");
                Application.Current.Shutdown();
                return;
            }

            // Set only after the mutex check, so a duplicate copy shuts down without opening the
            // main window.
            StartupUri = new Uri("/Views/MainWindow.xaml", UriKind.Relative);

            // Args stays null, not an empty array, when no arguments are passed.
            if (e.Args.Length != 0)
                Args = e.Args;

            base.OnStartup(e);
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            logger.Info("Application exited with code = {0}", e.ApplicationExitCode);
        }
    }
}
