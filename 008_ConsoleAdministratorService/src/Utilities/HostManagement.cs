using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvavex.CAS.Common.Messages.Client;
using NLog;

namespace ConsoleAdministratorService.Utilities
{
    /// <summary>
    /// Writes the host entries ("address name") that a client app sends into the system hosts file,
    /// replacing earlier entries for the same names.
    /// </summary>
    internal static class HostManagement
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal static string HostsPath = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts")
            : "/etc/hosts";

        internal static void Update(UpdateHostRequest request)
        {
            var names = new HashSet<string>(request.HostEntries.Select(HostName), StringComparer.OrdinalIgnoreCase);
            try
            {
                var lines = File.Exists(HostsPath) ? File.ReadAllLines(HostsPath).ToList() : new List<string>();
                lines.RemoveAll(line => !line.TrimStart().StartsWith("#") && names.Contains(HostName(line)));
                lines.AddRange(request.HostEntries);
                File.WriteAllLines(HostsPath, lines);
                Logger.Info("Updated hosts file. Entries=" + request.HostEntries.Count);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to update hosts file " + HostsPath);
            }
        }

        private static string HostName(string entry)
        {
            var parts = entry.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1] : "";
        }
    }
}
