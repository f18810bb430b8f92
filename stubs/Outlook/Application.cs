/*
 * Stand-in for Outlook's Application, Inspector and Explorer (Microsoft.Office.Interop.Outlook)
 * and for the language settings of Office (Microsoft.Office.Core), kept in memory: the host sets
 * the version and the language ids, and the inspector last activated is the active one.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Version { get; }

        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
    }

    public interface _Inspector
    {
    }

    public interface _Explorer
    {
    }

    public class Application : _Application
    {
        private Inspector activeInspector;

        public Application(string version)
        {
            Version = version;
            LanguageSettings = new Microsoft.Office.Core.LanguageSettings();
        }

        public string Version { get; }

        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }

        public Inspector ActiveInspector()
        {
            return activeInspector;
        }

        internal void Activate(Inspector inspector)
        {
            activeInspector = inspector;
        }
    }

    public class Inspector : _Inspector
    {
        public Inspector(Application application, object currentItem)
        {
            Application = application;
            CurrentItem = currentItem;
        }

        public Application Application { get; }

        public object CurrentItem { get; }

        public void Activate()
        {
            Application.Activate(this);
        }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public class LanguageSettings
    {
        /// <summary>
        /// The LCID for each kind of language.
        /// </summary>
        public Dictionary<MsoAppLanguageID, int> LanguageID { get; } = new Dictionary<MsoAppLanguageID, int>();
    }
}
