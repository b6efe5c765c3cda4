/*
 * Holds license settings: a product name and whether license operations are allowed.
 */
namespace Cyvavex.CAS.Common.Messages.Tsm.Model
{
    public class LicenseConfigurationModel
    {
        public string Product { get; set; }
        public bool AllowLicenseOperations { get; set; }
    }
}
