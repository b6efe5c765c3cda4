using System;
using System.Diagnostics;
using System.IO;
using ConsoleAdministratorService.Utilities;

namespace ConsoleAdministratorService.Controllers
{
    /// <summary>
    /// Keeps an installer sent by TSM in the installer folder and launches it.
    /// </summary>
    public class FirmwareFileManager : FileManager
    {
        private static readonly string InstallerDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "Installers");

        public FirmwareFileManager(string fileName)
            : base(Path.Combine(InstallerDirectory, Path.GetFileName(fileName)))
        {
            Directory.CreateDirectory(InstallerDirectory);
        }

        /// <summary>
        /// Starts the installer; returns whether it was started.
        /// </summary>
        internal bool RunInstaller()
        {
            try
            {
                Logger.Info("Running installer " + _fullPath);
                return Process.Start(new ProcessStartInfo(_fullPath) { UseShellExecute = true }) != null;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to run installer " + _fullPath);
                return false;
            }
        }
    }
}
