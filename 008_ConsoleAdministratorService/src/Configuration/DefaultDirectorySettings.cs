/*
 * Holds the paths C-Soft uses for audio recordings, images, sounds, GPS design data and the
 * crossmute file, plus the crossmute file's text. The constructor roots the defaults under the
 * common application data folder. Values arrive either from another instance, copied as they are,
 * or from the TSM or Client DirectoryConfigurationModel. From a model, a field is taken only if it
 * is non-empty and different, and the method reports whether anything changed. The RequiresRestart
 * overloads apply the same per-field test through Differs on the current values, so they must be
 * called before the matching copy.
 */
using System;
using System.IO;
using Cyvavex.CAS.Common.Messages.Tsm.Model;

namespace ConsoleAdministratorService.Configuration
{
    public class DefaultDirectorySettings
    {
        public DefaultDirectorySettings()
        {
            // The base string ends with a backslash, and Path.Combine appends each relative part
            // to it. For example, with CommonApplicationData at C:\ProgramData, images resolve to
            // C:\ProgramData\Example Vendor\C-Soft\Media\Images.
            var dynamicProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Example Vendor\C-Soft\";

            AudioRecordingDirectory = Path.Combine(dynamicProgramData, @"Audio Archive");
            ImageDirectory = Path.Combine(dynamicProgramData, @"Media\Images");
            SoundsDirectory = Path.Combine(dynamicProgramData, @"Media\Sounds");
            GpsDirectory = Path.Combine(dynamicProgramData, @"DesignData");
            // CrossmutePath names a single file inside the design data folder, not a folder.
            CrossmutePath = Path.Combine(dynamicProgramData, @"DesignData\csoft_crossmutes.txt");
        }

        public string AudioRecordingDirectory { get; set; }

        public string ImageDirectory { get; set; }

        public string SoundsDirectory { get; set; }

        public string GpsDirectory { get; set; }

        public string CrossmutePath { get; set; }

        /// <summary>
        /// Has no default, so it stays null until a model supplies non-empty text.
        /// </summary>
        public string CrossmuteFileContents { get; set; }

        /// <summary>
        /// Copies the five paths as they are, including null or empty ones. It does not copy
        /// CrossmuteFileContents.
        /// </summary>
        internal void CopyValidParameters(DefaultDirectorySettings newSettings)
        {
            if (newSettings != null)
            {
                AudioRecordingDirectory = newSettings.AudioRecordingDirectory;
                ImageDirectory = newSettings.ImageDirectory;
                SoundsDirectory = newSettings.SoundsDirectory;
                GpsDirectory = newSettings.GpsDirectory;
                CrossmutePath = newSettings.CrossmutePath;
            }
        }

        /// <summary>
        /// Updates the settings within this object to match the values within the provided config and will
        /// return whether any of the settings changed.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal bool CopyValidParameters(DirectoryConfigurationModel settings)
        {
            // A null or empty incoming value means the field was not sent, so the current value is
            // kept; a model therefore cannot clear a path. Each field is checked on its own, and
            // changed is true if any one is replaced. A null model returns false.
            bool changed = false;
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.AudioRecordingDirectory) && settings.AudioRecordingDirectory != AudioRecordingDirectory)
                {
                    AudioRecordingDirectory = settings.AudioRecordingDirectory;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.ImageDirectory) && settings.ImageDirectory != ImageDirectory)
                {
                    ImageDirectory = settings.ImageDirectory;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.SoundsDirectory) && settings.SoundsDirectory != SoundsDirectory)
                {
                    SoundsDirectory = settings.SoundsDirectory;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.GpsDirectory) && settings.GpsDirectory != GpsDirectory)
                {
                    GpsDirectory = settings.GpsDirectory;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.CrossmutePath) && settings.CrossmutePath != CrossmutePath)
                {
                    CrossmutePath = settings.CrossmutePath;
                    changed = true;
                }

                // Unlike the instance copy, this also takes the crossmute file text.
                if(!string.IsNullOrEmpty(settings.CrossmuteFileContents) && settings.CrossmuteFileContents != CrossmuteFileContents)
                {
                    CrossmuteFileContents = settings.CrossmuteFileContents;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// The same rule as CopyValidParameters: an empty value is not sent and keeps the current one.
        /// </summary>
        private static bool Differs(string current, string incoming)
        {
            // Example: with current "A", an incoming "" gives false, "B" gives true and "A" gives
            // false.
            return !string.IsNullOrEmpty(incoming) && incoming != current;
        }

        /// <summary>
        /// Stops at the first differing field. defaultDirectorySettings must not be null. Call it
        /// before CopyValidParameters, because after a copy every sent field matches and the result
        /// is false.
        /// </summary>
        internal bool RequiresRestart(DirectoryConfigurationModel defaultDirectorySettings)
        {
            return Differs(AudioRecordingDirectory, defaultDirectorySettings.AudioRecordingDirectory) ||
                Differs(ImageDirectory, defaultDirectorySettings.ImageDirectory) ||
                Differs(SoundsDirectory, defaultDirectorySettings.SoundsDirectory) ||
                Differs(GpsDirectory, defaultDirectorySettings.GpsDirectory) ||
                Differs(CrossmutePath, defaultDirectorySettings.CrossmutePath) ||
                Differs(CrossmuteFileContents, defaultDirectorySettings.CrossmuteFileContents);
        }

        /// <summary>
        /// Applies the same rules as the TSM overload. dcm must not be null.
        /// </summary>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Client.Model.DirectoryConfigurationModel dcm)
        {
            bool changed = false;
            if (!string.IsNullOrEmpty(dcm.AudioRecordingDirectory) && dcm.AudioRecordingDirectory != AudioRecordingDirectory)
            {
                AudioRecordingDirectory = dcm.AudioRecordingDirectory;
                changed = true;
            }

            if (!string.IsNullOrEmpty(dcm.ImageDirectory) && dcm.ImageDirectory != ImageDirectory)
            {
                ImageDirectory = dcm.ImageDirectory;
                changed = true;
            }

            if (!string.IsNullOrEmpty(dcm.SoundsDirectory) && dcm.SoundsDirectory != SoundsDirectory)
            {
                SoundsDirectory = dcm.SoundsDirectory;
                changed = true;
            }

            if (!string.IsNullOrEmpty(dcm.GpsDirectory) && dcm.GpsDirectory != GpsDirectory)
            {
                GpsDirectory = dcm.GpsDirectory;
                changed = true;
            }

            if (!string.IsNullOrEmpty(dcm.CrossmutePath) && dcm.CrossmutePath != CrossmutePath)
            {
                CrossmutePath = dcm.CrossmutePath;
                changed = true;
            }

            if(!string.IsNullOrEmpty(dcm.CrossmuteFileContents) && dcm.CrossmuteFileContents != CrossmuteFileContents)
            {
                CrossmuteFileContents = dcm.CrossmuteFileContents;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Same per-field test as the TSM overload, applied to the Client model's fields.
        /// </summary>
        internal bool RequiresRestart(Cyvavex.CAS.Common.Messages.Client.Model.DirectoryConfigurationModel defaultDirectorySettings)
        {
            return Differs(AudioRecordingDirectory, defaultDirectorySettings.AudioRecordingDirectory) ||
                Differs(ImageDirectory, defaultDirectorySettings.ImageDirectory) ||
                Differs(SoundsDirectory, defaultDirectorySettings.SoundsDirectory) ||
                Differs(GpsDirectory, defaultDirectorySettings.GpsDirectory) ||
                Differs(CrossmutePath, defaultDirectorySettings.CrossmutePath) ||
                Differs(CrossmuteFileContents, defaultDirectorySettings.CrossmuteFileContents);
        }
    }
}
