/*
 * Holds launch options: CMS launch and auto-login settings, whether local designs are shown and
 * several file paths. The four path properties are written only while SerializePaths is true, and
 * a null or empty auto-login password is left out. The copy constructor fills the nested CMS
 * settings created by the field initializer, so the copy shares no nested objects with its source.
 * ToString gives a short summary for logging.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Utilities;
using Cyvavex.CAS.Common.Utilities.Definitions;

namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class LauncherConfigurationModel
    {
        /// <summary>
        /// ExpandableObjectConverter lets a PropertyGrid show the nested settings as an expandable
        /// node. It does not change the XML.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CMSLauncherSettings CMSLaunchSettings { get; set; } = new CMSLauncherSettings();

        /// <summary>
        /// XmlIgnore keeps the flag out of the XML. It only switches the four ShouldSerialize
        /// methods below.
        /// </summary>
        [XmlIgnore]
        public bool SerializePaths { get; set; } = true;

        public string DefaultFile { get; set; } = "";

        /// <summary>
        /// File CAS or Launcher launched last
        /// </summary>
        public string LastLaunchedFile { get; set; } = "";

        public string LastWrittenDesignArchive { get; set; } = "";

        /// <summary>
        /// Location of custom launch.exe for launching CAS
        /// </summary>
        public string ExecutablePath { get; set; } = "";

        public LauncherConfigurationModel()
        {
        }

        /// <summary>
        /// The source and its CMSLaunchSettings and AutoLogin must not be null. SerializePaths in
        /// the copy starts at true whatever the source holds.
        /// </summary>
        public LauncherConfigurationModel(LauncherConfigurationModel model)
        {
            // Values go into the nested object created by this instance's initializer rather than
            // taking the source's reference.
            CMSLaunchSettings.Enabled = model.CMSLaunchSettings.Enabled;
            CMSLaunchSettings.Login = model.CMSLaunchSettings.Login;
            CMSLaunchSettings.AutoLogin.Username = model.CMSLaunchSettings.AutoLogin.Username;
            CMSLaunchSettings.AutoLogin.Password = model.CMSLaunchSettings.AutoLogin.Password;
            CMSLaunchSettings.FailoverBehavior = model.CMSLaunchSettings.FailoverBehavior;

            ShowLocalDesigns = model.ShowLocalDesigns;
            DefaultFile = model.DefaultFile;
            LastLaunchedFile = model.LastLaunchedFile;
            LastWrittenDesignArchive = model.LastWrittenDesignArchive;
            ExecutablePath = model.ExecutablePath;
        }

        public bool ShowLocalDesigns { get; set; }

        /// <summary>
        /// When SerializePaths is false, XmlSerializer leaves out this element, and the same holds
        /// for the three methods below.
        /// </summary>
        public bool ShouldSerializeDefaultFile()
        {
            return SerializePaths;
        }

        public bool ShouldSerializeLastLaunchedFile()
        {
            return SerializePaths;
        }

        public bool ShouldSerializeLastWrittenDesignArchive()
        {
            return SerializePaths;
        }

        public bool ShouldSerializeExecutablePath()
        {
            return SerializePaths;
        }

        /// <summary>
        /// With Enabled false this gives "UseCMSDesign=False ShowLocalDesigns=False". With true, a
        /// "{ Login=...}, " part naming the login option comes first.
        /// </summary>
        public override string ToString()
        {
            var output = string.Format("UseCMSDesign={0} ",
                CMSLaunchSettings.Enabled);
            if (CMSLaunchSettings.Enabled)
            {
                output += "{ Login=" + Utilities.General.GetDescription(CMSLaunchSettings.Login) +
                          "}, ";
            }

            output += string.Format("ShowLocalDesigns={0}", ShowLocalDesigns);

            return output;
        }

        public class CMSLauncherSettings
        {
            public bool Enabled { get; set; }
            public LoginOption Login { get; set; }
            public FailoverBehaviorSetting FailoverBehavior { get; set; }

            /// <summary>
            /// Created by its initializer, so AutoLogin is never null on a new instance.
            /// </summary>
            [TypeConverter(typeof(ExpandableObjectConverter))]
            public AutoLoginSettings AutoLogin { get; set; } = new AutoLoginSettings();

            public class AutoLoginSettings
            {
                public string Username { get; set; } = "";
                public string Password { get; set; } = "";

                /// <summary>
                /// A null or empty password leaves out the element, so an unset password is never
                /// written as an empty value.
                /// </summary>
                public bool ShouldSerializePassword()
                {
                    return !string.IsNullOrEmpty(Password);
                }
            }
        }
    }
}
