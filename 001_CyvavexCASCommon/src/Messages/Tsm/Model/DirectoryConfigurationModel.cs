/*
 * Holds the default directory paths and a crossmute file path with its text. Each starts as an
 * empty string, never null.
 */
namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class DirectoryConfigurationModel
    {
        public string AudioRecordingDirectory { get; set; } = "";
        public string ImageDirectory { get; set; } = "";
        public string SoundsDirectory { get; set; } = "";
        public string GpsDirectory { get; set; } = "";
        public string CrossmutePath { get; set; } = "";
        public string CrossmuteFileContents { get; set; } = "";

        public DirectoryConfigurationModel()
        {
            // no-op
        }

        /// <summary>
        /// Copies each string reference, which is enough because strings are immutable. The source
        /// must not be null.
        /// </summary>
        public DirectoryConfigurationModel(DirectoryConfigurationModel model)
        {
            AudioRecordingDirectory = model.AudioRecordingDirectory;
            ImageDirectory = model.ImageDirectory;
            SoundsDirectory = model.SoundsDirectory;
            GpsDirectory = model.GpsDirectory;
            CrossmutePath = model.CrossmutePath;
            CrossmuteFileContents = model.CrossmuteFileContents;
        }
    }
}
