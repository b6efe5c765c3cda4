using System.IO;
using System.Xml;

namespace ConsoleAdministratorService.Utilities
{
    public static class DeviceImage
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static string GetVersion()
        {
            string version = "N/A";

            if (Directory.Exists(@"C:\ImageInformation"))
            {
                string xmlPath = @"C:\ImageInformation\Information.xml";

                if (File.Exists(xmlPath))
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(xmlPath);
                        XmlNode productNode = doc.SelectSingleNode("Version");
                        if (productNode.HasChildNodes)
                        {
                            version = productNode.ChildNodes[0].Value;
                        }
                    }
                    catch (XmlException e)
                    {
                        Logger.Error(e, "Error reading Information.xml");
                    }
                }
            }

            return version;
        }
    }
}
