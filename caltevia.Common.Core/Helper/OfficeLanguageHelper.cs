/*
 * Sets a thread's UI culture to the language Office shows, read from the registry. The lookup goes
 * from the CLSID key of the application's Application object to its PROGID default value, takes the
 * version number from that value, and opens the current user's LanguageResources key for that
 * version. The keys opened are closed when the method returns or throws.
 * TrySetCurrentUICultureFromOfficeRegistry wraps the setter and reports failure instead of
 * throwing. RegistryKeyNotFoundException is thrown with the registry path that could not be
 * opened.
 */
using System.Runtime.CompilerServices;

namespace caltevia.Common.Core.Helper {
    using Microsoft.Win32;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    
    public static partial class OfficeLanguageHelper {

        /// <summary>
        /// Class IDs of the Application objects, indexed by OfficeApplication.
        /// </summary>
        private static readonly string[] ApplicationClassIds = {
            "{000209FF-0000-0000-C000-000000000046}", "{00024500-0000-0000-C000-000000000046}",
            "{91493441-5A91-11CF-8700-00AA0060263B}", "{0006F03A-0000-0000-C000-000000000046}"
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TrySetCurrentUICultureFromOfficeRegistry(this Thread thread, OfficeApplication baseOfficeApplication) {
            try {
                thread.SetCurrentUICultureFromOfficeRegistry(baseOfficeApplication);
                return true;
            }
            catch {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCurrentUICultureFromOfficeRegistry(this Thread thread, OfficeApplication baseOfficeApplication) {
            thread.CurrentUICulture = GetUICultureFromRegistry(baseOfficeApplication);
        }

        public partial class RegistryKeyNotFoundException : Exception {
            private string mRegistryPath;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RegistryKeyNotFoundException(string registryPath)
                : base(string.Format("Registry key not found: {0}", registryPath)) {
                RegistryPath = registryPath;
            }

            public string RegistryPath {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return mRegistryPath;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set {
                    mRegistryPath = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CultureInfo GetUICultureFromRegistry(OfficeApplication baseOfficeApplication) {
            var regKeyAppGuidPath = string.Format(@"CLSID\{0}", ApplicationClassIds[(int)baseOfficeApplication]);
            using var regKeyAppGuid = Registry.ClassesRoot.OpenSubKey(regKeyAppGuidPath, false);

            if (regKeyAppGuid == null) {
                throw new RegistryKeyNotFoundException(regKeyAppGuidPath);
            }

            using var regKeyAppVersion = regKeyAppGuid.OpenSubKey(@"PROGID", false);

            if (regKeyAppVersion == null) {
                throw new RegistryKeyNotFoundException(Path.Combine(regKeyAppGuidPath, "PROGID"));
            }

            // Takes the first digit run and any dotted digit parts after it from the PROGID
            // default value; for example "Name.App.16" yields "16", which names the version key
            // below.
            var regExInstalledOfficeVersion = Regex.Match(regKeyAppVersion.GetValue(string.Empty).ToString(), @"(([0-9]+)(\.?[0-9]+)*)");

            var regKeyLangResSubPath = string.Format(@"Software\Microsoft\Office\{0}\Common\LanguageResources", regExInstalledOfficeVersion.Value);

            using var regKeyLangRes = Registry.CurrentUser.OpenSubKey(regKeyLangResSubPath, false);

            if (regKeyLangRes == null) {
                throw new RegistryKeyNotFoundException(regKeyLangResSubPath);
            }

            var regKeyValueNames = regKeyLangRes.GetValueNames();

            // UIFallback wins over UILanguage when both exist; it is read as a numeric locale ID,
            // and a value that fails to parse leaves 0.
            if (regKeyValueNames.Contains("UIFallback")) {
                int localeID;
                int.TryParse(regKeyLangRes.GetValue("UIFallback", 0).ToString(), out localeID);
                return new CultureInfo(localeID);
            }

            if (regKeyValueNames.Contains("UILanguage")) {
                // UILanguage is read as a culture name rather than as a number.
                return new CultureInfo(regKeyLangRes.GetValue("UILanguage", string.Empty).ToString());
            }
            // Null when neither value exists; SetCurrentUICultureFromOfficeRegistry then throws
            // when it assigns the result.
            return null;
        }
    }
}
