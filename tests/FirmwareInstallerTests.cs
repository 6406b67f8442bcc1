/*
 * Tests the firmware installer end to end. Each test instance builds a throwaway package folder
 * holding two installers made by wixl and a copy of this assembly as the version DLL, and a test
 * can write the config file. The installer is then run under mono, and the installers are
 * inspected with msiinfo and the DLL through its bytes. Run starts a tool, captures its output and
 * asserts its exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace IXVEVO.FirmwareInstaller.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own package folder, which
    /// Dispose removes again.
    /// </summary>
    public class FirmwareInstallerTests : IDisposable
    {
        const string UpgradeCode = "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}";

        static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        readonly string package = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N"));
        readonly string[] msis;

        /// <summary>
        /// Builds a package: both installers made with wixl from the test data, HPFIVersion.dll
        /// taken from this assembly, and no HPFIConfig.xml yet.
        /// </summary>
        public FirmwareInstallerTests()
        {
            // The sources folder holds the file that wixl packs into both installers; it is
            // deleted after the build, so the only copy of the executable is inside the
            // installers.
            string sources = Path.Combine(package, "sources");
            Directory.CreateDirectory(sources);
            Directory.CreateDirectory(Path.Combine(package, "Manageability"));
            File.WriteAllText(Path.Combine(sources, "HPFirmwareInstaller.exe"), "installer");
            msis = new[] { "HPFirmwareInstaller.msi", "HPFirmwareInstaller64.msi" }.Select(n => Path.Combine(package, "Manageability", n)).ToArray();
            string wxs = Path.Combine(Output, "data", "HPFirmwareInstaller.wxs");
            Run("wixl", sources, "-o", msis[0], wxs);
            Run("wixl", sources, "-a", "x64", "-o", msis[1], wxs);
            Directory.Delete(sources, true);
            // The test assembly serves as the DLL because it is a real executable image with a
            // version resource that the installer can stamp.
            File.Copy(typeof(FirmwareInstallerTests).Assembly.Location, Path.Combine(package, "HPFIVersion.dll"));
        }

        public void Dispose()
        {
            Directory.Delete(package, true);
        }

        static string Run(string program, string workingDirectory, params string[] args)
        {
            return Run(0, program, workingDirectory, args);
        }

        static string Run(int exitCode, string program, string workingDirectory, params string[] args)
        {
            var info = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\""))) { WorkingDirectory = workingDirectory, UseShellExecute = false, RedirectStandardOutput = true };
            // The working directory goes first on PATH, so tools placed there are found before any
            // others of the same name.
            info.EnvironmentVariables["PATH"] = workingDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit so that a full pipe cannot block
                // the child; carriage returns are removed so assertions can match on \n alone.
                string output = process.StandardOutput.ReadToEnd().Replace("\r", "");
                process.WaitForExit();
                Assert.True(process.ExitCode == exitCode, program + " exited with " + process.ExitCode + ": " + output);
                return output;
            }
        }

        /// <summary>Runs the installer the way the README does: from stubs/, with stubs/ on PATH.</summary>
        string RunInstaller(int exitCode = 0)
        {
            string stubs = Output;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) stubs = Path.GetDirectoryName(stubs);
            return Run(exitCode, "mono", Path.Combine(stubs, "stubs"), Path.Combine(Output, "IXVEVOFirmwareInstaller.exe"), package);
        }

        void WriteConfig(string upgradeCode)
        {
            File.WriteAllText(Path.Combine(package, "HPFIConfig.xml"),
                "<FirmwareCollectionPackage><Name>Dock G5/G6</Name><PackageVersion>1.2.3.4</PackageVersion><UpgradeCode>" + upgradeCode + "</UpgradeCode></FirmwareCollectionPackage>");
        }

        static Dictionary<string, string> Properties(string msi)
        {
            // Skips the three header lines of the exported table and maps the first column of each
            // remaining row to its second.
            return Run("msiinfo", ".", "export", msi, "Property").Split('\n').Skip(3).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]);
        }

        static string Revision(string msi)
        {
            return Run("msiinfo", ".", "suminfo", msi).Split('\n').Single(l => l.StartsWith("Revision number"));
        }

        [Fact]
        public void StampsBothInstallersAndTheDllThenUnpacksTheInstallerBesideThePackage()
        {
            // The code is written without braces and in lower case; the stamped installers must
            // still carry the braced upper-case constant.
            WriteConfig(UpgradeCode.Trim('{', '}').ToLower());
            // Product codes and revisions are taken before the run and added to after it; four
            // distinct values mean that both installers got new ones and that the two differ from
            // each other.
            var productCodes = msis.Select(m => Properties(m)["ProductCode"]).ToList();
            var revisions = msis.Select(Revision).ToList();

            string output = RunInstaller();

            Assert.EndsWith("Done.", output.Trim());
            foreach (string msi in msis)
            {
                var properties = Properties(msi);
                // The slash in the configured name appears as & in the stamped properties.
                Assert.Equal("Dock G5&G6 Firmware Installer", properties["ProductName"]);
                Assert.Equal("Dock G5&G6", properties["DEVICE_NAME"]);
                Assert.Equal("1.2.3.4", properties["ProductVersion"]);
                Assert.Equal(UpgradeCode, properties["UpgradeCode"]);
                productCodes.Add(properties["ProductCode"]);
                revisions.Add(Revision(msi));
                Assert.Contains("DEVICE_NAME_TBD\tFIRMWAREINSTALLER\tDock G5&G6\n", Run("msiinfo", ".", "export", msi, "Directory"));
                // Because the export must end right after its header with this row, the Upgrade
                // table holds exactly one row, with the package version in the VersionMax column.
                Assert.EndsWith("Upgrade\tUpgradeCode\tVersionMin\tVersionMax\tLanguage\tAttributes\n" + UpgradeCode + "\t\t1.2.3.4\t\t257\t\tISACTIONPROP1\n", Run("msiinfo", ".", "export", msi, "Upgrade"));
            }
            Assert.Equal(4, productCodes.Distinct().Count());
            Assert.Equal(4, revisions.Distinct().Count());

            // The fixed file info after its signature: struct version, then 1.2 and 3.4 as two
            // little-endian DWORDs of minor/major and revision/build.
            byte[] dll = File.ReadAllBytes(Path.Combine(package, "HPFIVersion.dll"));
            // First throws when the signature is missing; the range stops four bytes early so that
            // i + 3 stays inside the array.
            int at = Enumerable.Range(0, dll.Length - 4).First(i => dll[i] == 0xbd && dll[i + 1] == 0x04 && dll[i + 2] == 0xef && dll[i + 3] == 0xfe);
            Assert.Equal(new byte[] { 2, 0, 1, 0, 4, 0, 3, 0 }, dll.Skip(at + 8).Take(8));

            Assert.Equal("installer", File.ReadAllText(Path.Combine(package, "HPFirmwareInstaller.exe")));
            Assert.False(Directory.Exists(Path.Combine(package, "Extract")));
        }

        [Fact]
        public void WithoutConfigOrWithAnUpgradeCodeThatIsNoGuidNothingChanges()
        {
            byte[] before = File.ReadAllBytes(msis[0]);

            Assert.Contains("Could not find HPFIConfig.xml in " + package, RunInstaller());

            WriteConfig("not-a-guid");
            Assert.Contains("Upgrade code not-a-guid in HPFIConfig.xml is not a GUID", RunInstaller());
            // Neither rejected run may have changed the first installer's bytes.
            Assert.Equal(before, File.ReadAllBytes(msis[0]));
        }

        [Fact]
        public void AnInstallerThatCannotBeEditedStopsTheRunBeforeTheDllAndTheUnpacking()
        {
            WriteConfig(UpgradeCode);
            File.WriteAllText(msis[1], "not an installer");
            string dll = Path.Combine(package, "HPFIVersion.dll");
            byte[] before = File.ReadAllBytes(dll);

            // Exit code 1 is expected because the second installer is no longer a valid database.
            string output = RunInstaller(1);

            Assert.Matches(@"Unable to run WiRunSQL\.vbs on \S+HPFirmwareInstaller64\.msi\. Error Code: 1", output);
            Assert.DoesNotContain("Done.", output);
            // The failure stops the run before the DLL is stamped or the executable is unpacked.
            Assert.Equal(before, File.ReadAllBytes(dll));
            Assert.False(File.Exists(Path.Combine(package, "HPFirmwareInstaller.exe")));
        }
    }
}
