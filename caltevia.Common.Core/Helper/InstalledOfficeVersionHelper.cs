/*
 * Finds the installed version of an Office application by reading the executable path from the
 * registry and then that executable's file version. The path comes from the InstallRoot default
 * value under the 16.0 key, tried first in the current-user hive and then in the local-machine
 * hive. The file's major version is then mapped to an OfficeVersion by OfficeVersionHelper.
 * Failures along the way are logged rather than thrown and end in major version 0.
 */
using System.Runtime.CompilerServices;
using caltevia.Common.Core.Logging;

namespace caltevia.Common.Core.Helper {
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    
    public class InstalledOfficeVersionHelper {

        private static readonly ILogWrapper Log = LogProvider.Current;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OfficeVersion GetInstalledOfficeVersion(OfficeApplication officeApplication) {
            return OfficeVersionHelper.GetOfficeVersionFromMajorVersionNumber(GetInstalledOfficeMajorVersion(GetCurrentUserExecutableRegistryKey(officeApplication)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCurrentUserExecutableRegistryKey(OfficeApplication officeApplication) {
            string officeExe;

            // Only Word, Excel, PowerPoint and Outlook map to an executable name; any other value
            // throws ArgumentOutOfRangeException before the registry is read.
            switch (officeApplication) {
                case OfficeApplication.Word:
                    officeExe = "WINWORD.EXE";
                    break;

                case OfficeApplication.Excel:
                    officeExe = "EXCEL.EXE";
                    break;

                case OfficeApplication.PowerPoint:
                    officeExe = "POWERPNT.EXE";
                    break;

                case OfficeApplication.Outlook:
                    officeExe = "OUTLOOK.EXE";
                    break;

                default:
                    throw new ArgumentOutOfRangeException("officeApplication");
            }


            // A missing default value makes ToString throw inside the try, so it is logged and the
            // local-machine lookup still runs.
            try {
                using (var rkApp = Registry.CurrentUser.OpenSubKey(string.Format("SOFTWARE\\Microsoft\\Office\\16.0\\{0}\\InstallRoot", officeExe), false)) {
                    if (rkApp != null) {
                        return rkApp.GetValue(string.Empty).ToString();
                    }
                }
            }

            catch (Exception ex) {
                Log.Error("Error while getting Office Version", ex);
            }

            try {
                using (var rkApp = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\Microsoft\\Office\\16.0\\{0}\\InstallRoot", officeExe), false)) {
                    if (rkApp != null) {
                        return rkApp.GetValue(string.Empty).ToString();
                    }
                }
            }

            catch (Exception ex) {
                Log.Error("Error while getting Office Version", ex);

            }
            // Null when neither hive has the key; File.Exists then returns false for it, giving
            // major version 0.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetInstalledOfficeMajorVersion(string executablePath) {
            var majorVersion = 0;

            if (File.Exists(executablePath)) {
                try {
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(executablePath);
                    // Only the major part is used, so a file version of 16.0.x.y yields 16.
                    majorVersion = fileVersionInfo.FileMajorPart;
                }
                catch (Exception exception) {
                    Log.Error("Could not get File version from " + executablePath, exception);
                }
            }
            return majorVersion;
        }
    }
}
