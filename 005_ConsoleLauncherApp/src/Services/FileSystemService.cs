/*
 * Reports whether the file at a fixed path under C:\TIPRO exists on the local disk.
 */
using System.IO;

namespace Console_Launcher_App.Services
{
    internal static class FileSystemService
    {
        internal static bool IsTiproInstalled()
        {
            var path = @"C:\TIPRO\MID40\ChangeMe.exe";
            return File.Exists(path);  
        }
    }
}
