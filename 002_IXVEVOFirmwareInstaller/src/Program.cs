/*
 * Stamps a 32-bit and a 64-bit Windows Installer package and a version dll with identity values
 * read from a config file, then unpacks the 32-bit package's files into the package folder. Main
 * resolves the package folder from the first argument or the parent directory. It then checks that
 * the two helper scripts, the config, both MSIs and the dll exist. After that it edits each MSI
 * through RunMsiSql, which starts cscript through RunProcess. The dll is patched by
 * WriteDllVersion only after every MSI edit has succeeded, and extraction through msiexec runs
 * last, so a failed step returns before later steps run.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IXVEVO.FirmwareInstaller
{
    class Program
    {
        /// <summary>
        /// Both package names are looked up in the Manageability subfolder of the package path;
        /// only the 32-bit one is extracted at the end.
        /// </summary>
        const string MSIFILENAME_32 = "HPFirmwareInstaller.msi";
        const string MSIFILENAME_64 = "HPFirmwareInstaller64.msi";
        const string DLLVERSION = "HPFIVersion.dll";
        /// <summary>
        /// The two script names are resolved against the current working directory, not the package
        /// path, so the tool must be started from the folder that holds them.
        /// </summary>
        const string WIRUNSQL = "WiRunSQL.vbs";
        const string WISUMINF = "WiSumInf.vbs";

        static void Main(string[] args)
        {
            string installPackagePath;
            if (args.Length == 0)
            {
                Console.WriteLine("No parameter passed. Assuming MSI is back one directory.");
                // GetFullPath below turns this into the parent of the current working directory.
                installPackagePath = "..";
            }
            else
            {
                installPackagePath = args[0];
            }

            try
            {
                // GetFullPath throws on a malformed path; the exception is caught and the run ends
                // before any file is touched.
                installPackagePath = Path.GetFullPath(installPackagePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Invalid path passed. Exception: {0}", e.Message);
                return;
            }

            var wiRunSqlPath = Path.GetFullPath(WIRUNSQL);
            if (!File.Exists(wiRunSqlPath))
            {
                Console.WriteLine("{0} was not found", wiRunSqlPath);
                return;
            }

            var wiSumInfPath = Path.GetFullPath(WISUMINF);
            if (!File.Exists(wiSumInfPath))
            {
                Console.WriteLine("{0} was not found", wiSumInfPath);
                return;
            }

            // load Hpfi config file
            var hpfiConfig = new ConfigReader();
            // Every check up to the dll lookup only reads, so an early return here or below leaves
            // all files unchanged.
            if (!hpfiConfig.Load(installPackagePath, false))
            {
                Console.WriteLine("Could not find HPFIConfig.xml in {0}", installPackagePath);
                return;
            }
            Console.WriteLine("Install package path: {0}", installPackagePath);

            // find the two msi files
            var msi32Path = Path.Combine(installPackagePath + "\\Manageability", MSIFILENAME_32);
            if (!File.Exists(msi32Path))
            {
                Console.WriteLine("{0} was not found", msi32Path);
                return;
            }
            var msi64Path = Path.Combine(installPackagePath + "\\Manageability", MSIFILENAME_64);
            if (!File.Exists(msi64Path))
            {
                Console.WriteLine("{0} was not found", msi64Path);
                return;
            }

            // find HPFIVersion.dll
            var dllPath = Path.Combine(installPackagePath, DLLVERSION);
            if (!File.Exists(dllPath))
            {
                Console.WriteLine("{0} was not found", dllPath);
                return;
            }

            // get embedding info
            var packageName = hpfiConfig.PackageName;
            // The name becomes a folder name in the MSI and in the extracted path, where a slash
            // would act as a directory separator.
            packageName = packageName.Replace("/", "&");
            var packageVersion = hpfiConfig.PackageVersion.ToString();
            // Product and package codes are new on every run and differ between the two packages,
            // while the upgrade code from the config is shared by both.
            var prod32Code = GenerateGuid();
            var prod64Code = GenerateGuid();
            var package32Code = GenerateGuid();
            var package64Code = GenerateGuid();
            Guid upgradeCode;
            // Parsing rejects a value that is not a GUID and lets WrapGuid write it in one braced
            // upper-case form.
            if (!Guid.TryParse(hpfiConfig.UpgradeCode, out upgradeCode))
            {
                Console.WriteLine("Upgrade code {0} in HPFIConfig.xml is not a GUID", hpfiConfig.UpgradeCode);
                return;
            }
            var upgradeCodeString = WrapGuid(upgradeCode.ToString());

            // embedding info
            Console.WriteLine("Embedding product name: {0}", packageName);
            // Each statement runs as its own cscript process in this order. A failure exits inside
            // RunMsiSql and leaves the earlier edits in place.
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Property set Value='{packageName} Firmware Installer' where Property='ProductName'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Property set Value='{packageName} Firmware Installer' where Property='ProductName'");
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Property set Value='{packageName}' where Property='DEVICE_NAME'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Property set Value='{packageName}' where Property='DEVICE_NAME'");
            // The DEVICE_NAME_TBD directory entry takes the package name as its folder name, which
            // is why the extracted files are later sought under a folder named after packageName.
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Directory set DefaultDir='{packageName}' where Directory='DEVICE_NAME_TBD'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Directory set DefaultDir='{packageName}' where Directory='DEVICE_NAME_TBD'");

            Console.WriteLine("Embedding product version: {0}", packageVersion);
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Property set Value='{packageVersion}' where Property='ProductVersion'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Property set Value='{packageVersion}' where Property='ProductVersion'");

            Console.WriteLine("Embedding upgrade code: {0}", upgradeCodeString);
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Property set Value='{upgradeCodeString}' where Property='UpgradeCode'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Property set Value='{upgradeCodeString}' where Property='UpgradeCode'");
            // The row keyed by the all-zero code is removed, and a row with the real upgrade code
            // is inserted, using the new version as VersionMax and ISACTIONPROP1 as the action
            // property.
            RunMsiSql(wiRunSqlPath, msi32Path, $"delete from Upgrade where UpgradeCode='{{00000000-0000-0000-0000-000000000000}}'");
            RunMsiSql(wiRunSqlPath, msi64Path, $"delete from Upgrade where UpgradeCode='{{00000000-0000-0000-0000-000000000000}}'");
            RunMsiSql(wiRunSqlPath, msi32Path, $"insert into Upgrade(UpgradeCode, VersionMax, Attributes, ActionProperty) values('{upgradeCodeString}', '{packageVersion}', '257', 'ISACTIONPROP1')");
            RunMsiSql(wiRunSqlPath, msi64Path, $"insert into Upgrade(UpgradeCode, VersionMax, Attributes, ActionProperty) values('{upgradeCodeString}', '{packageVersion}', '257', 'ISACTIONPROP1')");

            Console.WriteLine("Embedding product code for x86: {0}", prod32Code);
            RunMsiSql(wiRunSqlPath, msi32Path, $"update Property set Value='{prod32Code}' where Property='ProductCode'");

            Console.WriteLine("Embedding product code for x64: {0}", prod64Code);
            RunMsiSql(wiRunSqlPath, msi64Path, $"update Property set Value='{prod64Code}' where Property='ProductCode'");

            Console.WriteLine("Embedding package code for x86: {0}", package32Code);
            // WiSumInf takes property=value pairs; property 9 of the summary information stream is
            // where Windows Installer keeps the package code.
            RunMsiSql(wiSumInfPath, msi32Path, $"9={package32Code}");

            Console.WriteLine("Embedding package code for x64: {0}", package64Code);
            RunMsiSql(wiSumInfPath, msi64Path, $"9={package64Code}");

            // embedding version resources
            if (!WriteDllVersion(dllPath, packageVersion))
            {
                Console.WriteLine("Unable to update version dll.");
                return;
            }

            // extract HPFirmwareInstaller.exe from msi
            Console.WriteLine("Extracting HPFirmwareInstaller.exe");
            var extractedFilesPath = Path.Combine(installPackagePath, "Extract");
            // msiexec /a does an administrative install, unpacking the package's files under
            // TARGETDIR, and /qn suppresses all UI. A non-zero exit stops the run before anything
            // is moved.
            var processResult = RunProcess("msiexec", $"/a \"{msi32Path}\" /qn TARGETDIR=\"{extractedFilesPath}\"");
            if (processResult != 0)
            {
                Console.WriteLine("Unable to extract files from MSI. Error Code: {0}", processResult);
                return;
            }

            var extractedExePath = Path.Combine(extractedFilesPath, "ProgramFilesDynamic", "IXVEVO", "IXVEVO Firmware Installer", packageName);
            if (!Directory.Exists(extractedExePath))
            {
                Console.WriteLine("Error finding extracted files from MSI. Expected extract path: {0}", extractedExePath);
                return;
            }

            // Top-level files and folders are moved into the package path, replacing any existing
            // ones with the same name.
            foreach (var file in Directory.GetFiles(extractedExePath))
            {
                var dstPath = Path.Combine(installPackagePath, Path.GetFileName(file));
                if (File.Exists(dstPath))
                {
                    File.Delete(dstPath);
                }
                File.Move(file, dstPath);
            }
            foreach (var dir in Directory.GetDirectories(extractedExePath))
            {
                var dstDir = Path.Combine(installPackagePath, Path.GetFileName(dir));
                if (Directory.Exists(dstDir))
                {
                    Directory.Delete(dstDir, true);
                }
                Directory.Move(dir, dstDir);
            }

            // The whole Extract folder is removed, including anything outside extractedExePath.
            Directory.Delete(extractedFilesPath, true);

            Console.WriteLine("Done.");
        }

        static int RunProcess(string fileName, string arguments)
        {
            // Output is redirected and no window is created, so the child's output does not reach
            // this console; the call blocks until the child exits and returns its exit code.
            var processInfo = new ProcessStartInfo(fileName, arguments);
            processInfo.RedirectStandardOutput = true;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            var proc = new Process { StartInfo = processInfo };
            proc.Start();
            proc.WaitForExit();
            return proc.ExitCode;
        }

        static int RunMsiSql(string scriptPath, string msiPath, string scriptArgs)
        {
            // Each part is wrapped in double quotes so that paths with spaces stay single
            // arguments. The script receives the MSI path first and the SQL statement or property
            // pair second.
            var cmd = $"\"{scriptPath}\" \"{msiPath}\" \"{scriptArgs}\"";
            var processResult = RunProcess("cscript.exe", cmd);
            // A failed edit stops the run here, before the dll is stamped or anything is extracted.
            if (processResult != 0)
            {
                Console.WriteLine("Unable to run {0} on {1}. Error Code: {2}", Path.GetFileName(scriptPath), msiPath, processResult);
                Environment.Exit(processResult);
            }
            // Any non-zero result has already ended the process, so this line only ever returns 0.
            return processResult;
        }

        private static string WrapGuid(string guid)
        {
            // Guid.ToString gives the lower-case hyphenated form, and this wraps it in braces and
            // upper-cases it for the MSI tables.
            return "{" + guid.ToUpper() + "}";
        }

        private static string GenerateGuid()
        {
            return WrapGuid(Guid.NewGuid().ToString());
        }

        private static bool WriteDllVersion(string filename, string version)
        {
            byte[] pattern = { 0xbd, 0x04, 0xef, 0xfe }; // HEX PATTERN
            // An empty version splits into one empty part, so two zero bytes are written and then
            // TryParse fails on the first part and returns false.
            string[] ver_str = version.Split('.');
            using FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);

            // Search for pattern in file
            do
            {
                // The conditions short-circuit, so a mismatch consumes only the bytes read so far
                // and the next pass starts right after them; a full match leaves the position just
                // past the pattern.
                if (fs.ReadByte() == pattern[0] && fs.ReadByte() == pattern[1] && fs.ReadByte() == pattern[2] && fs.ReadByte() == pattern[3])
                {
                    break;
                }
            } while (fs.Position < fs.Length - 1);
            // This passes only when at least 13 bytes remain after the stop point. A search that
            // reached the end without a match fails here, as does a match too close to the end.
            if (fs.Position > fs.Length - 1 - 12)
            {
                Console.WriteLine("Error finding HEAD pattern in : {0}", filename);
                return false;
            }

            fs.Position += 4;
            if (ver_str.Length > 1)
            {
                int j;
                if (Int32.TryParse(ver_str[1], out j))
                {
                    fs.WriteByte((byte)(j & 0xFF));
                    fs.WriteByte((byte)((j >> 8) & 0xFF));
                }
                else
                {
                    Console.WriteLine("Error convert version from string to int");
                    return false;
                }
            }
            else
            {
                fs.WriteByte(0x00);
                fs.WriteByte(0x00);
            }

            if (ver_str.Length > 0)
            {
                int j;
                if (Int32.TryParse(ver_str[0], out j))
                {
                    fs.WriteByte((byte)(j & 0xFF));
                    fs.WriteByte((byte)((j >> 8) & 0xFF));
                }
                else
                {
                    Console.WriteLine("Error convert version from string to int");
                    return false;
                }
            }
            else
            {
                fs.WriteByte(0x00);
                fs.WriteByte(0x00);
            }

            if (ver_str.Length > 3)
            {
                int j;
                if (Int32.TryParse(ver_str[3], out j))
                {
                    fs.WriteByte((byte)(j & 0xFF));
                    fs.WriteByte((byte)((j >> 8) & 0xFF));
                }
                else
                {
                    Console.WriteLine("Error convert version from string to int");
                    return false;
                }
            }
            else
            {
                fs.WriteByte(0x00);
                fs.WriteByte(0x00);
            }

            if (ver_str.Length > 2)
            {
                int j;
                if (Int32.TryParse(ver_str[2], out j))
                {
                    fs.WriteByte((byte)(j & 0xFF));
                    fs.WriteByte((byte)((j >> 8) & 0xFF));
                }
                else
                {
                    Console.WriteLine("Error convert version from string to int");
                    return false;
                }
            }
            else
            {
                fs.WriteByte(0x00);
                fs.WriteByte(0x00);
            }

            // Flush pushes the writes to the file before returning true, and the using declaration
            // closes the stream on every return path.
            fs.Flush();

            return true;
        }
    }
}
