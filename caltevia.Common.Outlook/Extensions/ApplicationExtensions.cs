/*
 * Reads version and language data from the running Outlook application, mapping its Version string
 * through OfficeVersionHelper and a LanguageSettings entry to a CultureInfo.
 */
using System;
using System.Globalization;
using caltevia.Common.Core;
using caltevia.Common.Core.Helper;

namespace caltevia.Common.Outlook.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public static class ApplicationExtensions
    {
        /// <summary>
        /// Gets the <see cref="OfficeVersion"/> enum corresponding to the version string reported by <paramref name="application"/>.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OfficeVersion GetOfficeVersion(this Outlook._Application application)
        {
            // The raw Version string is passed on unchanged; how it maps onto OfficeVersion is
            // left to OfficeVersionHelper.
            return OfficeVersionHelper.GetOfficeVersionFromVersionString(application.Version);
        }

        /// <summary>
        /// Gets the <see cref="CultureInfo"/> corresponding to the UserUI LCID reported by the <paramref name="outlookApplication"/>.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.Globalization.CultureInfo GetCulture(this Microsoft.Office.Interop.Outlook._Application outlookApplication, Microsoft.Office.Core.MsoAppLanguageID msoAppLanguageId = Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI)
        {
            using (var comHelper = new COMHelper())
            {
                var languageSettings = outlookApplication.LanguageSettings;
                comHelper.Add(languageSettings);
                // LanguageID yields an LCID for the requested language kind, by default the UI
                // language; CultureInfo throws CultureNotFoundException when that LCID is not
                // supported.
                return new System.Globalization.CultureInfo(languageSettings.LanguageID[msoAppLanguageId]);
            }
        }
    }
}
