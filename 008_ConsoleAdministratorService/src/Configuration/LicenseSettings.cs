/*
 * Holds a product name and whether license operations are allowed. The constructors give an empty
 * product with operations disallowed, a copy of another instance, or explicit values.
 */
namespace ConsoleAdministratorService.Configuration
{
    public class LicenseSettings
    {
        public LicenseSettings()
        {
        }

        /// <summary>
        /// settings must not be null; both values are copied from it.
        /// </summary>
        public LicenseSettings(LicenseSettings settings)
        {
            this.Product = settings.Product;
            this.AllowLicenseOperations = settings.AllowLicenseOperations;
        }

        public LicenseSettings(string product, bool allowLicenseOperations)
        {
            this.Product = product;
            this.AllowLicenseOperations = allowLicenseOperations;
        }

        public bool AllowLicenseOperations { get; set; }
        public string Product { get; set; } = "";
    }
}
