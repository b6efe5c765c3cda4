using NLog;
using System;
using System.IO;

namespace ConsoleAdministratorService.Utilities
{
    internal static class DesignDataFileManager
    {
        internal static void DeleteAllCposiFiles(ILogger logger)
        {
            string[] files = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "DesignData"), "cposi_*.txt");
            foreach (string filename in files)
            {
                try
                {
                    File.Delete(filename);
                }
                catch (IOException e)
                {
                    logger.Error(e, "Unable to delete file " + filename);
                }
            }
        }

        internal static void DeleteCposiFile(ILogger logger, string designName)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft", "DesignData");
            var filename = "cposi_" + designName + ".txt";
            var file = Path.Combine(path, filename);
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    logger.Error(e, "Unable to delete file " + file);
                }
            }
        }
    }
}
