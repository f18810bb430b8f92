/*
 * Runs the installer code against the registry and the file system in three ways.
 * InstallingConditions, RegistryFunctions and InternalFunctions are called directly. The
 * InstallSilent executable is started in a child Mono process with an msiexec stub first on PATH.
 * InstallSMail's Main is invoked in this process while a Windows Forms timer clicks through its
 * dialogs. Each test class derives from InstallerRegistry, which deletes the LocalMachine and
 * Users subtrees the installers touch both before and after every test. Results are checked
 * through exit codes, registry keys left behind, and the German text of dialogs and log files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using InstallSilent;
using InstallSMail;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The installer's registry, emptied before and after each test.
    /// </summary>
    public abstract class InstallerRegistry : IDisposable
    {
        /// <summary>
        /// Uninstall entries here live under the WoW6432Node view of HKLM\Software, which is where
        /// these tests seed and check them.
        /// </summary>
        protected const string Uninstall = @"Software\WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// The letters in these names match the letters the mapping functions give these product
        /// codes, as the tests show with "DO" and the "&lt;N&gt;" log line.
        /// </summary>
        protected const string ProductN = "{7BF695F3-9048-433C-B27F-6C62CB5E0273}";
        protected const string ProductO = "{15486FE8-D345-420E-8C25-11B208954723}";
        /// <summary>
        /// Four levels up from the test assembly folder is the root that holds the stubs folder.
        /// </summary>
        protected static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(InstallerRegistry).Assembly.Location), "../../../.."));

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test
        /// starts and ends with these subtrees gone.
        /// </summary>
        protected InstallerRegistry()
        {
            Clean();
        }

        public void Dispose()
        {
            Clean();
        }

        /// <summary>
        /// Creates the key and any missing parents. A value is written only when a name is given,
        /// so callers can create bare keys.
        /// </summary>
        protected static void Set(RegistryKey hive, string key, string name = null, string value = null)
        {
            using (var created = hive.CreateSubKey(key))
            {
                if (name != null)
                {
                    created.SetValue(name, value);
                }
            }
        }

        protected static bool Exists(RegistryKey hive, string key)
        {
            using (var opened = hive.OpenSubKey(key))
            {
                return opened != null;
            }
        }

        /// <summary>
        /// Passing false lets DeleteSubKeyTree skip keys that do not exist instead of throwing.
        /// </summary>
        private static void Clean()
        {
            foreach (var key in new[] { @"Software\WoW6432Node", @"Software\Microsoft\Office", @"Software\Microsoft\Windows" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }

            // The cleanup test seeds a per-user add-in key under this HKEY_USERS subkey.
            Registry.Users.DeleteSubKeyTree("S-1-5-21-7", false);
        }
    }

    public class InstallerChecksTests : InstallerRegistry
    {
        [Fact]
        public void OsCheckPassesUnderTheUnameStandIn()
        {
            Assert.Equal(10, Environment.OSVersion.Version.Major);
            // An empty string from GetNotSupportedOsVersion means the OS version 10 reported here
            // is accepted.
            Assert.Equal("", InstallingConditions.GetNotSupportedOsVersion());
        }

        [Fact]
        public void OfficeVersionIsTheHighestWithAPath()
        {
            Assert.Equal("", InstallingConditions.GetInstalledOfficeVersion());
            const string root = @"Software\WoW6432Node\Microsoft\Office\{0}.0\Outlook\InstallRoot";
            // Version 16 has an empty Path and is skipped. Of 14 and 15, the higher wins, and the
            // keys are written out of order so creation order cannot decide the result.
            Set(Registry.LocalMachine, string.Format(root, 16), "Path", "");
            Set(Registry.LocalMachine, string.Format(root, 14), "Path", @"C:\Office14\");
            Set(Registry.LocalMachine, string.Format(root, 15), "Path", @"C:\Office15\");
            Assert.Equal("15", InstallingConditions.GetInstalledOfficeVersion());
        }

        [Fact]
        public void EarlierVersionsFoundAndMappedBothWays()
        {
            // Both implementations must agree. The product codes mapped to D and O give "DO", and
            // a code outside the table adds nothing.
            Assert.Equal("", RegistryFunctions.FindInstalledPreVersions());
            Set(Registry.LocalMachine, Uninstall + @"\" + ProductO);
            Set(Registry.LocalMachine, Uninstall + @"\{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}");
            Set(Registry.LocalMachine, Uninstall + @"\{00000000-0000-0000-0000-000000000000}");
            Assert.Equal("DO", RegistryFunctions.FindInstalledPreVersions());
            Assert.Equal("DO", InternalFunctions.FindInstalledPreVersions());
            // Every letter from A to O round-trips through its GUID in both implementations.
            foreach (var letter in "ABCDEFGHIJKLMNO")
            {
                var guid = RegistryFunctions.MapLetterToGuid(letter);
                Assert.Equal(letter.ToString(), RegistryFunctions.MapGuidToLetter(guid));
                Assert.Equal(letter.ToString(), InternalFunctions.MapGuidToLetter(guid));
            }

            // P lies past the table and maps to "". The lowercase product code also finds no
            // letter, so GUID matching is case-sensitive.
            Assert.Equal("", RegistryFunctions.MapLetterToGuid('P'));
            Assert.Equal("", RegistryFunctions.MapGuidToLetter(ProductO.ToLowerInvariant()));
        }

        [Fact]
        public void CleanupRemovesMatchingAddinAndUninstallKeysOnly()
        {
            const string addins = @"Software\Microsoft\Office\Outlook\Addins\";
            const string wowAddins = @"Software\Wow6432Node\Microsoft\Office\Outlook\Addins\";
            const string plainUninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
            Set(Registry.Users, @"S-1-5-21-7\" + addins + "TorderelEmailV14.Connect");
            Set(Registry.Users, @"S-1-5-21-7\" + addins + "Other.Connect");
            Set(Registry.LocalMachine, addins + "torderelemailv15.Connect");
            Set(Registry.LocalMachine, wowAddins + "TorderelEmailV16.Connect");
            Set(Registry.LocalMachine, plainUninstall + "{A}", "DisplayName", "TORDEREL E-Mail-Verschlüsselung");
            Set(Registry.LocalMachine, plainUninstall + "{B}", "DisplayName", "Another product");
            Set(Registry.LocalMachine, plainUninstall + "{C}");
            Set(Registry.LocalMachine, Uninstall + @"\" + ProductN, "DisplayName", "Renamed");

            // Cleanup for version letter N returns 0. It removes add-in keys whose names match
            // regardless of case under HKEY_USERS and both HKLM views, and uninstall entries whose
            // DisplayName matches {A}'s. It also removes N's own uninstall key even though its
            // DisplayName is "Renamed". {B}, {C} and Other.Connect must survive.
            Assert.Equal(0, RegistryFunctions.FindAndCleanupRestOfInstalledPreVersions("N"));

            Assert.False(Exists(Registry.Users, @"S-1-5-21-7\" + addins + "TorderelEmailV14.Connect"));
            Assert.True(Exists(Registry.Users, @"S-1-5-21-7\" + addins + "Other.Connect"));
            Assert.False(Exists(Registry.LocalMachine, addins + "torderelemailv15.Connect"));
            Assert.False(Exists(Registry.LocalMachine, wowAddins + "TorderelEmailV16.Connect"));
            Assert.False(Exists(Registry.LocalMachine, plainUninstall + "{A}"));
            Assert.True(Exists(Registry.LocalMachine, plainUninstall + "{B}"));
            Assert.True(Exists(Registry.LocalMachine, plainUninstall + "{C}"));
            Assert.False(Exists(Registry.LocalMachine, Uninstall + @"\" + ProductN));
        }

        [Fact]
        public void InstallationCheckAndUninstallEntry()
        {
            // Without the add-in key and the uninstall entry, both calls return 8; once both
            // exist, both return 0.
            Assert.Equal(8, RegistryFunctions.CheckInstallation());
            Assert.Equal(8, RegistryFunctions.SetSeppMailUninstallEntries());
            Set(Registry.LocalMachine, @"Software\WoW6432Node\SEPPmail\OutlookAddin");
            Set(Registry.LocalMachine, Uninstall + @"\" + ProductO, "UninstallString", "MsiExec.exe /I" + ProductO);
            Assert.Equal(0, RegistryFunctions.CheckInstallation());
            Assert.Equal(0, RegistryFunctions.SetSeppMailUninstallEntries());
            using (var entry = Registry.LocalMachine.OpenSubKey(Uninstall + @"\" + ProductO))
            {
                // The stored UninstallString is rewritten from /I to /X with /qn, and NoModify is
                // set to 1.
                Assert.Equal("MsiExec.exe /X" + ProductO + " /qn", entry.GetValue("UninstallString"));
                Assert.Equal(1, entry.GetValue("NoModify"));
            }
        }
    }

    public class InstallSilentRunTests : InstallerRegistry
    {
        /// <summary>
        /// A fresh folder per test instance keeps the copied executable, package and logs of
        /// different runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private int Run(string package)
        {
            // Copies the InstallSilent assembly as InstallSilent.exe next to an Addin.msi holding
            // the given text. It then runs it under Mono with the logs folder as the only
            // argument.
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            File.Copy(typeof(RegistryFunctions).Assembly.Location, Path.Combine(folder, "InstallSilent.exe"));
            File.WriteAllText(Path.Combine(folder, "Addin.msi"), package);
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", Path.Combine(folder, "InstallSilent.exe"), Path.Combine(folder, "logs"))) { UseShellExecute = false };
            // Putting the stubs folder first on the child's PATH makes the installer find the stub
            // msiexec before any other.
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "msiexec") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Run writes its logs as TORRIVO_Inst_&lt;name&gt;.log; 2v3 is the installer's own log and
        /// 3v3 the package install log.
        /// </summary>
        private string Log(string name) => File.ReadAllText(Path.Combine(folder, "logs", "TORRIVO_Inst_" + name + ".log"));

        [Fact]
        public void RemovesTheEarlierVersionAndInstallsThePackage()
        {
            // Seeds an entry for the earlier version N so the run has something to remove before
            // installing the stub package.
            Set(Registry.LocalMachine, Uninstall + @"\" + ProductN, "DisplayName", "TORDEREL E-Mail-Verschlüsselung 1.0.16");
            Assert.Equal(0, Run(File.ReadAllText(Path.Combine(Root, "stubs", "msiexec", "AddIn.msi"))));
            Assert.False(Exists(Registry.LocalMachine, Uninstall + @"\" + ProductN));
            Assert.True(Exists(Registry.LocalMachine, @"Software\WoW6432Node\SEPPmail\OutlookAddin"));
            using (var entry = Registry.LocalMachine.OpenSubKey(Uninstall + @"\" + ProductO))
            {
                // The new entry for O carries the stub package's version and a quiet /X uninstall
                // string.
                Assert.Equal("1.0.17", entry.GetValue("DisplayVersion"));
                Assert.Equal("MsiExec.exe /X" + ProductO + " /qn", entry.GetValue("UninstallString"));
            }

            Assert.Contains("Gefundene Vorversionen: <N>", Log("2v3"));
            Assert.Contains("Exit: 0", Log("2v3"));
            Assert.Contains("Installation completed successfully", Log("3v3"));
        }

        [Fact]
        public void AFailingPackageEndsWith8()
        {
            // Text that is not a valid package ends the run with 8, records it in both logs and
            // leaves the add-in key uncreated.
            Assert.Equal(8, Run("not a package"));
            Assert.Contains("Exit: 8", Log("2v3"));
            Assert.Contains("not valid", Log("3v3"));
            Assert.False(Exists(Registry.LocalMachine, @"Software\WoW6432Node\SEPPmail\OutlookAddin"));
        }

        [Fact]
        public void NothingIsTouchedWhileOutlookRuns()
        {
            Set(Registry.LocalMachine, Uninstall + @"\" + ProductN);
            // Mono cannot start a program whose path holds a backslash, as the temp path does.
            var outlook = Path.Combine(Path.GetDirectoryName(typeof(InstallSilentRunTests).Assembly.Location), "Outlook");
            // A copy of sleep under that name stands in as a running process for the installer's
            // check.
            File.Copy("/bin/sleep", outlook, true);
            Process.Start("chmod", "+x \"" + outlook + "\"").WaitForExit();
            using (var running = Process.Start(outlook, "30"))
            {
                try
                {
                    // With that process running, the installer stops with 8 before touching N's
                    // entry and logs why.
                    Assert.Equal(8, Run("[SEPPmail\\OutlookAddin]"));
                }
                finally
                {
                    // The child is killed in finally so a failed assertion does not leave it
                    // running for 30 seconds.
                    running.Kill();
                    running.WaitForExit();
                }
            }

            Assert.True(Exists(Registry.LocalMachine, Uninstall + @"\" + ProductN));
            Assert.Contains("Outlook läuft noch", Log("2v3"));
        }
    }

    public class InstallSMailTests : InstallerRegistry
    {
        /// <summary>
        /// The installer assembly is kept only to reach its entry point.
        /// </summary>
        private static readonly Assembly Installer = typeof(InstallingConditions).Assembly;

        /// <summary>
        /// Runs the installer's Main in this process; a timer clicks the given button in the main
        /// dialog and OK in the Finish dialog, whose text and log box it reads first.
        /// </summary>
        private static int Run(string click, out string closing, out string logs, params string[] args)
        {
            string text = null, shown = null;
            // A Windows Forms timer ticks on this thread while Main's dialogs run their message
            // loops, so it can click their buttons without any cross-thread calls.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied first because a click can close a form and change the
                // collection during the loop.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is Finish)
                    {
                        // Label and log box are read before the click, since clicking the single
                        // button closes the dialog.
                        text = form.Controls.OfType<Label>().Single().Text;
                        shown = form.Controls.OfType<TextBox>().SingleOrDefault()?.Text;
                        form.Controls.OfType<Button>().Single().PerformClick();
                    }
                    else if (form is frmMain)
                    {
                        form.Controls.OfType<Button>().Single(b => b.Text == click).PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                // The args array is wrapped in an object array so that it reaches Main as its one
                // string[] parameter.
                return (int)Installer.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // The out values are set in finally so they are filled even if Main throws.
                // Disposing the timer stops it from clicking forms in later tests.
                timer.Dispose();
                closing = text;
                logs = shown;
            }
        }

        private static void SeedOutlook()
        {
            // A non-empty Path under 16.0 is enough for the 32-bit version check to pass.
            Set(Registry.LocalMachine, @"Software\WoW6432Node\Microsoft\Office\16.0\Outlook\InstallRoot", "Path", @"C:\Office16\");
        }

        [Fact]
        public void HelpEndsWithCode1()
        {
            // /? ends with code 1, and the closing text lists the exit codes, including 7.
            Assert.Equal(1, Run(null, out var closing, out _, "/?"));
            Assert.Contains("7   Keine 32-Bit Outlook-Version erkannt", closing);
        }

        [Fact]
        public void WithoutOutlookEndsWithCode7()
        {
            Assert.Equal(7, Run(null, out var closing, out _));
            Assert.Contains("keine 32-Bit Outlook-Version", closing);
        }

        [Fact]
        public void CancelInTheMainDialogEndsWithCode2AndALog()
        {
            SeedOutlook();
            // Cancel in the main dialog ends with 2 and shows no log box, but the 1v3 log in the
            // temp folder still records the exit.
            Assert.Equal(2, Run("Abbrechen", out var closing, out var logs));
            Assert.Equal("Die Installation wurde abgebrochen.", closing);
            Assert.Null(logs);
            Assert.Contains("Exit: 2", ReadShared(Path.Combine(Path.GetTempPath(), "TORRIVO_Inst_1v3.log")));
        }

        [Fact]
        public void AFailedInstallShowsTheLogsAndDeletesThem()
        {
            SeedOutlook();
            var worker = Path.Combine(Path.GetTempPath(), "TORRIVO_Inst_2v3.log");
            // A leftover 2v3 log is seeded so the test can check that its text is shown and the
            // file then deleted.
            File.WriteAllText(worker, "worker log");
            // No InstallSilent.exe lies beside the test host, so the install is aborted.
            Assert.Equal(8, Run("Installieren", out var closing, out var logs));
            Assert.Contains("Die Installation war fehlerhaft", closing);
            Assert.Contains("worker log", logs);
            Assert.Contains("Das Programm wurde nicht gefunden.", logs);
            Assert.False(File.Exists(worker));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "TORRIVO_Inst_1v3.log")));
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite allows reading while another handle may still hold the log open
            // for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
