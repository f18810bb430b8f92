/*
 * Maps Office version information to OfficeVersion values from version text, from a major number,
 * or from the Version property of an Office Application object read through late binding. Object
 * lookups go Object, then Application, then Version, and results are cached per application hash
 * code. When a property getter throws during late binding, the call raises ArgumentException;
 * other errors are logged and give Unknown.
 */
using System.Runtime.CompilerServices;
using caltevia.Common.Core.Logging;

namespace caltevia.Common.Core.Helper {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    
    public static class OfficeVersionHelper {
        private static readonly ILogWrapper Log = LogProvider.Current;
        /// <summary>
        /// Static and shared by all callers; an entry is never replaced, so the first result stored
        /// for a hash code is reused.
        /// </summary>
        private static Dictionary<int, OfficeVersion> _cachedAppHashToOfcVersion = new Dictionary<int, OfficeVersion>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OfficeVersion GetOfficeVersionFromVersionString(string version) {
            // Dotted text is parsed: "16.0.4266.1001" gives major 16 and "15.0.1" gives 15, while
            // text without a dot gives Unknown without parsing.
            if (version.Contains("."))
                return GetOfficeVersionFromMajorVersionNumber(Version.Parse(version).Major);
            else
                return OfficeVersion.Unknown;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OfficeVersion GetOfficeVersionFromMajorVersionNumber(int majorVersion) {
            if (Enum.IsDefined(typeof(OfficeVersion), majorVersion)) {
                return (OfficeVersion)Enum.ToObject(typeof(OfficeVersion), majorVersion);
            }
            // Reached only for numbers the enum does not define: 9 or less is Older, 17 or more is
            // Newer, and 10 to 16 is Unknown.
            if (majorVersion <= 9)
                return OfficeVersion.Older;

            if (majorVersion >= 17)
                return OfficeVersion.Newer;

            return OfficeVersion.Unknown;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OfficeVersion GetOfficeVersionFromApplication(object applicationObject) {
            try {
                int appHashCode = applicationObject.GetHashCode();
                OfficeVersion version;
                if (_cachedAppHashToOfcVersion.TryGetValue(appHashCode, out version)) {
                    return version;
                }
                version = GetOfficeVersionFromVersionString((string)applicationObject.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, applicationObject, null));
                _cachedAppHashToOfcVersion.Add(appHashCode, version);
                return version;
            }
            catch (TargetInvocationException) {
                throw new ArgumentException("Param officeObject is not valid.", "officeObject");
            }
            catch (Exception exception) {
                Log.Error(exception, "Couldn't get Office version from application");
            }
            return OfficeVersion.Unknown;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OfficeVersion GetOfficeVersionFromObject(object officeObject) {
            try {
                // An ArgumentException thrown by GetOfficeVersionFromApplication lands in the
                // general catch below, so only a failing Application getter is rethrown.
                return GetOfficeVersionFromApplication(officeObject.GetType().InvokeMember("Application", BindingFlags.GetProperty, null, officeObject, null));
            }
            catch (TargetInvocationException) {
                throw new ArgumentException("Param officeObject is not valid.", "officeObject");
            }
            catch (Exception exception) {
                Log.Error(exception, "Couldn't get Office version from object");
            }
            return OfficeVersion.Unknown;
        }
    }
}
