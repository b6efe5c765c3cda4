using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ConsoleAdministratorService.Utilities
{
    /// <summary>
    /// Reads the newest log file of each application from the shared log folder, for TSM log requests.
    /// </summary>
    internal class LogFileUtility
    {
        internal static readonly string LogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "Logs");

        internal byte[] GetServiceLog() => ReadNewest("ConsoleAdministratorService*.log");

        internal byte[] GetServiceGuiLog() => ReadNewest("ConsoleAdministratorTool*.log");

        internal byte[] GetCSoftLog(string lastLaunchedFile) => ReadNewest("CSoft_" + Path.GetFileNameWithoutExtension(lastLaunchedFile ?? "") + "*.log");

        internal byte[] GetConsoleLauncherLog() => ReadNewest("ConsoleLauncher*.log");

        internal byte[] GetConsoleConfigurationToolLog() => ReadNewest("ConsoleConfigurationTool*.log");

        private static byte[] ReadNewest(string pattern)
        {
            var newest = Directory.Exists(LogDirectory)
                ? new DirectoryInfo(LogDirectory).GetFiles(pattern).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                : null;
            if (newest == null)
            {
                return Encoding.ASCII.GetBytes("Error: No log found");
            }
            using (var stream = new FileStream(newest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
