/*
 * Plain data holder describing one drive by name, volume, drive type and sizes. The parameterless
 * constructor lets XmlSerializer rebuild it.
 */
using System.IO;

namespace Cyvavex.CAS.Common.Messages.Client
{
    public class DiskInformation
    {
        public string Name { get; set; }

        public string Volume { get; set; }

        /// <summary>
        /// This is System.IO.DriveType, so XmlSerializer writes it as the enum member's name.
        /// </summary>
        public DriveType DriveType { get; set; }

        public long TotalSize { get; set; }

        public long AvailableFreeSpace { get; set; }

        public DiskInformation() { }

        public DiskInformation(string name, string volume, DriveType driveType, long totalSize, long availableFreeSpace)
        {
            Name = name;
            Volume = volume;
            DriveType = driveType;
            TotalSize = totalSize;
            AvailableFreeSpace = availableFreeSpace;
        }
    }
}
