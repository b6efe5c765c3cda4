/*
 * Holds directory paths for audio recordings, images, sounds and GPS data, plus a crossmute file
 * path and that file's contents as text.
 */
namespace Cyvavex.CAS.Common.Messages.Client.Model
{
    public class DirectoryConfigurationModel
	{
        public string AudioRecordingDirectory { get; set; }
        public string ImageDirectory { get; set; }
        public string SoundsDirectory { get; set; }
        public string GpsDirectory { get; set; }
        public string CrossmutePath { get; set; }
        public string CrossmuteFileContents { get; set; }
    }
}
