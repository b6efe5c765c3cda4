/*
 * Holds two password strings, one for the TSM connection settings and one for the launch settings.
 * Both the field initializers and the constructor assign each one a fixed default.
 */
namespace ConsoleAdministratorService.Configuration
{
    public class ProtectedDataPasswords
    {
        private string _tsmConnectionSettingsPassword = "admin";
        private string _launchSettingsPassword = "password";

        public ProtectedDataPasswords()
        {
            _tsmConnectionSettingsPassword = "admin";
            _launchSettingsPassword = "password";
        }

        public string TsmConnectionSettingsPassword
        {
            get { return _tsmConnectionSettingsPassword; }
            set { _tsmConnectionSettingsPassword = value; }
        }

        public string LaunchSettingsPassword
        {
            get { return _launchSettingsPassword; }
            set { _launchSettingsPassword = value; }
        }

    }
}
