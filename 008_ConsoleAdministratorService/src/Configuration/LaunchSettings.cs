/*
 * Holds how the console launcher starts the C-Soft runtime: the default and last launched files,
 * the executable path, the last written design archive, login behaviour and credentials, the
 * failover setting, local designs and the CMS design management flag. The constructor looks for
 * csoftruntime.exe one folder above the running assembly and falls back to a fixed path under
 * Program Files (x86). Merging follows the other settings classes. The instance copy takes values
 * as they are. The per-model copies take strings only when non-empty and different, take flags and
 * enums whenever they differ, and report a change. Each RequiresConsoleLauncherRestart must run
 * before the copy whose effect it predicts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyvavex.CAS.Common.Messages.Tsm.Model;
using Cyvavex.CAS.Common.Utilities.Definitions;
using Linq = System.Linq.Enumerable;

namespace ConsoleAdministratorService.Configuration
{
    public class LaunchSettings
    {
        #region private variables
        //Default CSoft file.
        private string                      defaultFile                 = string.Empty;

        //The last launched file that is used.
        private string                      lastLaunchedFile            = string.Empty;

        //The file path of the c-soft executable.
        private string                      executablePath              = string.Empty;

        //Filepath to the local written design archive.
        private string                      lastWrittenDesignArchive    = string.Empty;

        /// <summary>
        /// Defaults to automatic login under the username below. Password has no default and stays
        /// null until set.
        /// </summary>
        private LoginOption                 loginBehavior               = LoginOption.AutoLogin;
        private string                      username                    = "cms_client";

#endregion private variables

        #region public properties
        public string DefaultFile { get => defaultFile; set => defaultFile = value; }
        public string LastLaunchedFile { get => lastLaunchedFile; set => lastLaunchedFile = value; }
        public string ExecutablePath { get => executablePath; set => executablePath = value;}
        public string LastWrittenDesignArchive { get => lastWrittenDesignArchive; set => lastWrittenDesignArchive = value; }
        public LoginOption LoginBehavior { get => loginBehavior; set => loginBehavior = value; }
        public string Username { get => username; set => username = value; }

        /// <summary>
        /// Starts as an empty list, so it is non-null unless a caller or the instance copy replaces
        /// it.
        /// </summary>
        public List<String> LocalDesigns { get; set; } = new List<string>();

        #endregion public properties

        #region constructors

        public LaunchSettings()
        {
            // Location is the full path of the running assembly. GetDirectoryName strips the file
            // name, and GetParent then moves one level up. Example: an assembly in C:\App\Service
            // gives C:\App\csoftruntime.exe.
            string currentAppFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            this.executablePath = Path.Combine(Directory.GetParent(currentAppFolder).FullName, @"csoftruntime.exe");
            // The fallback is used only when the first candidate is missing. The fallback path is
            // not checked, so executablePath can name a file that does not exist.
            if (!System.IO.File.Exists(executablePath))
            {
                this.executablePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                                    @"Example Vendor\C-Soft\csoftruntime.exe");
            }
        }
        #endregion constructors

        /// <summary>
        /// Stored as an int. The models supply FailoverBehavior as an enum, which is cast to int
        /// when it is compared and copied.
        /// </summary>
        public int FailOverBehaviorSetting { get; set; }

        public bool UseCMSDesignManagement { get; set; }

        public string Password { get; set; }

        public bool ShowLocalDesigns { get; set; }

        #region copies

        /// <summary>
        /// Copies every launch value except LastLaunchedFile and ExecutablePath, and takes
        /// DefaultFile only when overrideDefaultFile is true. Values are taken even when null or
        /// empty. LocalDesigns is assigned by reference, so both objects then share one list.
        /// </summary>
        internal void CopyValidParameters(LaunchSettings settings, bool overrideDefaultFile)
        {
            if (settings != null)
            {
                if (overrideDefaultFile)
                {
                    defaultFile = settings.defaultFile;
                }

                lastWrittenDesignArchive = settings.lastWrittenDesignArchive;
                ShowLocalDesigns = settings.ShowLocalDesigns;
                UseCMSDesignManagement = settings.UseCMSDesignManagement;
                this.loginBehavior = settings.loginBehavior;
                this.FailOverBehaviorSetting = settings.FailOverBehaviorSetting;
                this.username = settings.username;
                this.Password = settings.Password;
                LocalDesigns = settings.LocalDesigns;
            }
        }

        /// <summary>
        /// Updates the settings within this object to match the values within the provided model and will
        /// return whether any of the settings changed.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal bool CopyValidParameters(LauncherConfigurationModel settings)
        {
            // Reads CMSLaunchSettings and its AutoLogin without null checks, so the model must
            // carry both. Unlike the Client overload, this one also takes the four file and path
            // values.
            bool changed = false;
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.DefaultFile) && settings.DefaultFile != DefaultFile)
                {
                    DefaultFile = settings.DefaultFile;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.LastLaunchedFile) && settings.LastLaunchedFile != LastLaunchedFile)
                {
                    LastLaunchedFile = settings.LastLaunchedFile;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.ExecutablePath) && settings.ExecutablePath != ExecutablePath)
                {
                    ExecutablePath = settings.ExecutablePath;
                    changed = true;
                }

                if(!string.IsNullOrEmpty(settings.LastWrittenDesignArchive) && settings.LastWrittenDesignArchive != LastWrittenDesignArchive)
                {
                    LastWrittenDesignArchive = settings.LastWrittenDesignArchive;
                    changed = true;
                }

                if (settings.ShowLocalDesigns != ShowLocalDesigns)
                {
                    ShowLocalDesigns = settings.ShowLocalDesigns;
                    changed = true;
                }

                // The model's CMS enabled flag maps onto UseCMSDesignManagement.
                if ( settings.CMSLaunchSettings.Enabled != UseCMSDesignManagement)
                {
                    UseCMSDesignManagement = settings.CMSLaunchSettings.Enabled;
                    changed = true;
                }

                if (settings.CMSLaunchSettings.Login != LoginBehavior)
                {
                    LoginBehavior = settings.CMSLaunchSettings.Login;
                    changed = true;
                }

                // Empty credentials count as not sent, so a model cannot blank the username or
                // password.
                if (!string.IsNullOrEmpty(settings.CMSLaunchSettings.AutoLogin.Username) && settings.CMSLaunchSettings.AutoLogin.Username != Username)
                {
                    Username = settings.CMSLaunchSettings.AutoLogin.Username;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(settings.CMSLaunchSettings.AutoLogin.Password) && settings.CMSLaunchSettings.AutoLogin.Password != Password)
                {
                    Password = settings.CMSLaunchSettings.AutoLogin.Password;
                    changed = true;
                }

                // The enum is compared by its integer value. For example, a member with value 2
                // against a stored 2 counts as unchanged.
                if((int)settings.CMSLaunchSettings.FailoverBehavior != FailOverBehaviorSetting)
                {
                    FailOverBehaviorSetting = (int)settings.CMSLaunchSettings.FailoverBehavior;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Covers only the launcher-facing fields. Differences in DefaultFile, LastLaunchedFile,
        /// ExecutablePath or LastWrittenDesignArchive do not make it true. The else-if chain stops
        /// at the first difference, and the result is the same whichever field differs. Call it
        /// before CopyValidParameters, because after the copy nothing differs and it returns false.
        /// </summary>
        internal bool RequiresConsoleLauncherRestart(LauncherConfigurationModel model)
        {
            bool requiresConsoleLauncherRestart = false;
            if (model != null)
            {
                if (model.ShowLocalDesigns != ShowLocalDesigns)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (model.CMSLaunchSettings.Enabled != UseCMSDesignManagement)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (model.CMSLaunchSettings.Login != LoginBehavior)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Username) && model.CMSLaunchSettings.AutoLogin.Username != Username)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Password) && model.CMSLaunchSettings.AutoLogin.Password != Password)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if ((int)model.CMSLaunchSettings.FailoverBehavior != FailOverBehaviorSetting)
                {
                    requiresConsoleLauncherRestart = true;
                }
            }

            return requiresConsoleLauncherRestart;
        }

        /// <summary>
        /// Copies the parameters for the class that interchanges between client and service.
        /// </summary>
        /// <param name="model"></param>
        /// <returns>True, if any of the settings changed</returns>
        internal bool CopyValidParameters(Cyvavex.CAS.Common.Messages.Client.Model.LauncherConfigurationModel model)
        {
            // Reads only the launcher-facing fields; the Client model's file and path values are
            // not used. CMSLaunchSettings and AutoLogin must be present.
            bool changed = false;
            if (model != null)
            {
                if (model.ShowLocalDesigns != ShowLocalDesigns)
                {
                    ShowLocalDesigns = model.ShowLocalDesigns;
                    changed = true;
                }

                if (model.CMSLaunchSettings.Enabled != UseCMSDesignManagement)
                {
                    UseCMSDesignManagement = model.CMSLaunchSettings.Enabled;
                    changed = true;
                }

                if (model.CMSLaunchSettings.Login != LoginBehavior)
                {
                    LoginBehavior = model.CMSLaunchSettings.Login;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Username) && model.CMSLaunchSettings.AutoLogin.Username != Username)
                {
                    Username = model.CMSLaunchSettings.AutoLogin.Username;
                    changed = true;
                }

                if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Password) && model.CMSLaunchSettings.AutoLogin.Password != Password)
                {
                    Password = model.CMSLaunchSettings.AutoLogin.Password;
                    changed = true;
                }

                if ((int)model.CMSLaunchSettings.FailoverBehavior != FailOverBehaviorSetting)
                {
                    FailOverBehaviorSetting = (int)model.CMSLaunchSettings.FailoverBehavior;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Same checks and order as the TSM overload, applied to the Client model.
        /// </summary>
        internal bool RequiresConsoleLauncherRestart(Cyvavex.CAS.Common.Messages.Client.Model.LauncherConfigurationModel model)
        {
            bool requiresConsoleLauncherRestart = false;
            if (model != null)
            {
                if (model.ShowLocalDesigns != ShowLocalDesigns)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (model.CMSLaunchSettings.Enabled != UseCMSDesignManagement)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (model.CMSLaunchSettings.Login != LoginBehavior)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Username) && model.CMSLaunchSettings.AutoLogin.Username != Username)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if (!string.IsNullOrEmpty(model.CMSLaunchSettings.AutoLogin.Password) && model.CMSLaunchSettings.AutoLogin.Password != Password)
                {
                    requiresConsoleLauncherRestart = true;
                }
                else if ((int)model.CMSLaunchSettings.FailoverBehavior != FailOverBehaviorSetting)
                {
                    requiresConsoleLauncherRestart = true;
                }
            }

            return requiresConsoleLauncherRestart;
        }

        #endregion

        /// <summary>
        /// Example: ShowLocalDesigns false with UseCMSDesignManagement true gives true, and both
        /// false gives false.
        /// </summary>
        internal bool UseConsoleLauncher { get { return UseCMSDesignManagement || ShowLocalDesigns; } }
    }
}
