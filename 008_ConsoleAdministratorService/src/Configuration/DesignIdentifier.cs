/*
 * Pairs a design file name with its file hash. The constructor sets both, and either can be
 * reassigned later.
 */
namespace ConsoleAdministratorService.Configuration
{
    public class DesignIdentifier
    {
        public DesignIdentifier(string designFileName, string fileHash)
        {
            DesignFileName = designFileName;
            DesignFileHash = fileHash;
        }
        public string DesignFileName { get; set; }

        public string DesignFileHash { get; set; }
    }
}
