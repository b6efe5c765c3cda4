using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace ConsoleAdministratorService.Utilities
{
    /// <summary>
    /// Keeps a design archive (.tda, a zip) in the design archive folder and extracts the design
    /// it holds into the design data folder.
    /// </summary>
    public class DesignFileManager : FileManager
    {
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cyvavex Communications", "C-Soft");
        private static readonly string DataDirectory = Path.Combine(Root, "DesignData");
        private static readonly string ArchiveDirectory = Path.Combine(Root, "Designs");
        private static readonly string ExtractDirectory = Path.Combine(ArchiveDirectory, "Extract");

        public DesignFileManager(string fileName)
            : base(Path.IsPathRooted(fileName) ? fileName : Path.Combine(ArchiveDirectory, fileName))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_fullPath));
        }

        /// <summary>
        /// Closes a pending write, extracts the archive and moves its files into the design data
        /// folder. Returns the path of the design file, or "" when the archive cannot be read.
        /// </summary>
        internal string ExtractTdaFile()
        {
            _fileStream?.Close();
            _fileStream = null;
            try
            {
                Directory.CreateDirectory(ExtractDirectory);
                Directory.CreateDirectory(DataDirectory);
                new FastZip().ExtractZip(_fullPath, ExtractDirectory, null);
                string design = "";
                foreach (var file in Directory.GetFiles(ExtractDirectory, "*", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    var target = Path.Combine(DataDirectory, Path.GetFileName(file));
                    System.IO.File.Move(file, target, true);
                    if (design == "")
                    {
                        design = target;
                    }
                }
                Logger.Info("Extracted " + _fullPath + " Design=" + design);
                return design;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Unable to extract " + _fullPath);
                return "";
            }
        }

        /// <summary>
        /// Removes what an extraction left behind.
        /// </summary>
        internal static void Cleanup()
        {
            if (Directory.Exists(ExtractDirectory))
            {
                Directory.Delete(ExtractDirectory, true);
            }
        }
    }
}
