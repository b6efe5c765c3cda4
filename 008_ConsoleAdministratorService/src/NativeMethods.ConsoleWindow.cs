using System;

namespace ConsoleAdministratorService
{
    partial class NativeMethods
    {
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        /// <summary>
        /// Gets the handle of console window.
        /// </summary>
        /// <returns>The handle to console.</returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Shows/hides the console window.
        /// </summary>
        /// <param name="hWnd">Handle to console.</param>
        /// <param name="nCmdShow">Switch to show or hide.</param>
        /// <returns>True if operation succcess; Otherwise False.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Switch to show or hide console window.
        /// </summary>
        /// <param name="show">To show if True; To hide if False.</param>
        internal static void ShowWindow(bool show)
        {
            ShowWindow(GetConsoleWindow(), (show) ? SW_SHOW : SW_HIDE);
        }
    }
}
