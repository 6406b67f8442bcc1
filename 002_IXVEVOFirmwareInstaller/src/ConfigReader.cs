using System;
using System.IO;
using System.Xml;

namespace IXVEVO.FirmwareInstaller
{
    /// <summary>
    /// Reads the package's HPFIConfig.xml: a FirmwareCollectionPackage element holding Name,
    /// PackageVersion and UpgradeCode.
    /// </summary>
    class ConfigReader
    {
        const string CONFIGFILENAME = "HPFIConfig.xml";

        public string PackageName { get; private set; }
        public Version PackageVersion { get; private set; }
        public string UpgradeCode { get; private set; }

        /// <summary>
        /// Returns false when the file is missing or cannot be read or parsed, or lets that
        /// exception out when throwOnError is set.
        /// </summary>
        public bool Load(string folder, bool throwOnError)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(Path.Combine(folder, CONFIGFILENAME));

                var package = doc.SelectSingleNode("/FirmwareCollectionPackage");
                PackageName = package.SelectSingleNode("Name").InnerText;
                PackageVersion = new Version(package.SelectSingleNode("PackageVersion").InnerText);
                UpgradeCode = package.SelectSingleNode("UpgradeCode").InnerText;
                return true;
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return false;
            }
        }
    }
}
