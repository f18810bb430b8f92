/*
 * Reads and edits the Windows registry for the add-in installer. It finds the newest Outlook
 * install root, detects earlier add-in releases by their MSI product codes in the Uninstall key,
 * removes them through msiexec, and sweeps leftover add-in and uninstall entries. It then confirms
 * the new install and rewrites its uninstall entry. Earlier releases travel between steps as a
 * string of one letter per product code: FindInstalledPreVersions builds it through
 * MapGuidToLetter, and UninstallPreVersions and FindAndCleanupRestOfInstalledPreVersions read it
 * back through MapLetterToGuid. Every registry path uses the WoW6432Node view when IsOs64Bit is
 * true, and each method catches its expected exceptions, logs them through Trace and reports
 * failure as false, an empty string or 8 instead of throwing.
 */
namespace InstallSilent
{
    using System;
    using System.Collections.Specialized;
    using Microsoft.Win32;

    public class RegistryFunctions
    {
        /// <summary>
        /// Returns true when pointers are 8 bytes wide, that is when the current process runs as
        /// 64-bit; every WoW6432Node path choice in this class depends on this answer.
        /// </summary>
        public static bool IsOs64Bit()
        {
            bool bOs64Bit = false;
            Trace.WriteFunctionStart(3);

            if (IntPtr.Size == 8)
            {
                bOs64Bit = true;
            }

            Trace.WriteFunctionEnd(3, bOs64Bit.ToString());
            return bOs64Bit;
        }

        public static string GetInstalledOfficeVersion()
        {
            // sErrMsg stays empty unless a catch fills it, and a non-empty value is what triggers
            // the error log line after the try; sKey names the step in progress so that line says
            // which registry call failed.
            string sErrMsg = "";
            string sKey = "";
            string sVersion = "";
            Trace.WriteFunctionStart(1);

            try
            {
                // Counts down from 16 to 12 so the first hit is the highest version; the empty
                // check below keeps that first hit even when older versions also have a Path.
                // Example: with keys for 15 and 14 both present the result is "15", and with none
                // it stays empty.
                for (int intNo = 16; intNo > 11; intNo--)
                {
                    // Example: on a 64-bit process intNo 16 gives
                    // Software\WoW6432Node\Microsoft\Office\16.0\Outlook\InstallRoot under HKLM.
                    string sRegPath = String.Format("Software{0}\\Microsoft\\Office\\{1}.0\\Outlook\\InstallRoot",
                      (IsOs64Bit() ? "\\WoW6432Node" : ""), intNo);

                    sKey = "OpenSubKey (" + sRegPath + ")";
                    using (RegistryKey rkInstallRoot = Registry.LocalMachine.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (rkInstallRoot != null)
                        {
                            sKey = "GetValue (Path)";
                            // A key without a Path value, or with an empty or non-string one, does
                            // not count as installed, because the as-cast yields null for
                            // non-strings.
                            if (!String.IsNullOrEmpty(rkInstallRoot.GetValue("Path") as string))
                            {
                                if (String.IsNullOrEmpty(sVersion))
                                {
                                    sVersion = intNo.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            // A caught exception stops the loop, and the version found so far, possibly empty, is
            // still returned.
            if (sErrMsg != "")
            {
                string s = "-> Fehler: " + sErrMsg;
                Trace.WriteLog(1, s);
            }

            Trace.WriteFunctionEnd(1, sVersion);
            return sVersion;
        }
        /// <summary>
        /// Builds the letter string of earlier releases whose product-code key exists under the
        /// Uninstall key, one letter per found code in list order; for example, finding only the
        /// fourth and the last listed codes yields "DO". It returns an empty string when nothing is
        /// found or the key is missing, and on a caught exception it returns the letters gathered
        /// so far.
        /// </summary>
        public static string FindInstalledPreVersions()
        {
            string sErrMsg = "";
            string sKey = "";
            Trace.WriteFunctionStart(2);

            StringCollection ListVersions = new StringCollection();
            string sFoundVersions = "";

            try
            {
                string sRegPath = @"Software\WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                // The first three codes, letters A to C, are searched only when IsOs64Bit is
                // false, in the non-WoW6432Node view.
                if (!IsOs64Bit())
                {
                    sRegPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

                    ListVersions.Add("{D94B674D-B1EC-4C35-A106-9B06570A8702}");
                    ListVersions.Add("{6611C686-26DE-47A1-B6C5-33BC201EBD5D}");
                    ListVersions.Add("{B8AC0CAC-D54C-42B3-8FC6-B2AB58A8891A}");
                }

                // Alle TORDEREL Versionen erajten Key-Codes
                ListVersions.Add("{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}");
                // Each code listed here must also appear in MapGuidToLetter; otherwise a found
                // code adds nothing to the result and is never uninstalled or cleaned up.
                ListVersions.Add("{2C004CE8-5581-4BD5-880E-D11CF4FB4397}");
                ListVersions.Add("{4C6C36F5-11A2-4F75-B92D-0CB030BD8649}");
                ListVersions.Add("{D885F21B-3369-4E06-9171-48B60091AB2A}");
                ListVersions.Add("{1ED3E7B9-EFC9-4222-A97A-BCB021E859C7}");
                ListVersions.Add("{826B155B-6FA6-4B9B-A490-B324FF350785}");
                ListVersions.Add("{0197499F-9E76-468C-98B8-774378F5374C}");
                ListVersions.Add("{5093DAC4-44F6-4D88-BCAD-E6EE265F74C9}");
                ListVersions.Add("{9CA0E28D-50F6-4204-84A4-57A27C51DB1B}");
                ListVersions.Add("{846FD584-4255-4F18-8977-9A18277B59AE}");
                ListVersions.Add("{7BF695F3-9048-433C-B27F-6C62CB5E0273}");
                ListVersions.Add("{15486FE8-D345-420E-8C25-11B208954723}");

                sKey = "OpenSubKey (" + sRegPath + ")";
                using RegistryKey rkUninstall = Registry.LocalMachine.OpenSubKey(sRegPath);
                if (rkUninstall != null)
                {
                    // Vorhanden sein könnende Vorversionen ermitteln
                    foreach (string sVersion in ListVersions)
                    {
                        sKey = "OpenSubKey (" + sVersion + ")";
                        // A subkey named exactly after the product code marks that release as
                        // installed; the subkey handle is only tested for null, and closed again,
                        // since the later steps remove that key.
                        using (RegistryKey rkVersion = rkUninstall.OpenSubKey(sVersion))
                        {
                            if (rkVersion != null)
                            {
                                sFoundVersions = sFoundVersions + MapGuidToLetter(sVersion);
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            if (sErrMsg != "")
            {
                string s = "-> Fehler: " + sErrMsg;
                Trace.WriteLog(2, s);
            }

            Trace.WriteFunctionEnd(2);
            return sFoundVersions;
        }

        /// <summary>
        /// Returns true only when no process named Outlook is listed. If the process list cannot be
        /// read, it also returns false, the same answer as for a running Outlook.
        /// </summary>
        public static bool IsOutlook32NotRunning()
        {
            string sErrMsg = "";
            bool ret = true;
            Trace.WriteFunctionStart(1);

            try
            {
                // Prüfen, ob Outlook32 läuft
                if (System.Diagnostics.Process.GetProcessesByName("Outlook").Length != 0)
                {
                    ret = false;
                }
            }
            catch (InvalidOperationException e)
            {
                ret = false;
                sErrMsg = String.Format("{0}", e.Message);
            }

            if (sErrMsg != "")
            {
                string s = "-> Fehler: " + sErrMsg;
                Trace.WriteLog(1, s);
            }

            Trace.WriteFunctionEnd(1, ret.ToString());
            return ret;
        }

        /// <summary>
        /// Runs msiexec for each letter in turn, and StartProcess waits for each run to end before
        /// the next starts. A failed removal sets the result to 8, but the loop goes on with the
        /// remaining letters; an empty string does nothing and returns 0. Example: "DO" runs two
        /// removals, and if only the second fails the result is 8.
        /// </summary>
        public static int UninstallPreVersions(string sInstalledPreVersions)
        {
            int ret = 0;
            Trace.WriteFunctionStart(1);

            // alle per Kürzel vermerkten Vorversionen deinstallieren
            for (int intHit = 0; intHit < sInstalledPreVersions.Length; intHit++)
            {
                string sGUID = MapLetterToGuid(sInstalledPreVersions[intHit]);

                Trace.WriteLog(1, "Vorversion <" + sGUID + "> deinstallieren...");
                // msiexec gets /x with the product code plus /quiet, so the removal runs without a
                // user interface.
                if (!ProcessFunctions.StartProcess(("msiexec.exe"), ("/x " + sGUID + " /quiet")))
                {
                    ret = 8;
                }
            }

            Trace.WriteFunctionEnd(1, ret.ToString());
            return ret;
        }

        /// <summary>
        /// Maps a product code to its one-letter tag by exact, case-sensitive string match; an
        /// unknown code gives an empty string. The table must stay the exact inverse of
        /// MapLetterToGuid, since letters produced here are turned back into codes there.
        /// </summary>
        public static string MapGuidToLetter(string sGUID)
        {
            string s = "";

            switch (sGUID)
            {
                case "{D94B674D-B1EC-4C35-A106-9B06570A8702}":
                    s = "A";
                    break;
                case "{6611C686-26DE-47A1-B6C5-33BC201EBD5D}":
                    s = "B";
                    break;
                case "{B8AC0CAC-D54C-42B3-8FC6-B2AB58A8891A}":
                    s = "C";
                    break;

                case "{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}":
                    s = "D";
                    break;
                case "{2C004CE8-5581-4BD5-880E-D11CF4FB4397}":
                    s = "E";
                    break;
                case "{4C6C36F5-11A2-4F75-B92D-0CB030BD8649}":
                    s = "F";
                    break;
                case "{D885F21B-3369-4E06-9171-48B60091AB2A}":
                    s = "G";
                    break;
                case "{1ED3E7B9-EFC9-4222-A97A-BCB021E859C7}":
                    s = "H";
                    break;
                case "{826B155B-6FA6-4B9B-A490-B324FF350785}":
                    s = "I";
                    break;
                case "{0197499F-9E76-468C-98B8-774378F5374C}":
                    s = "J";
                    break;
                case "{5093DAC4-44F6-4D88-BCAD-E6EE265F74C9}":
                    s = "K";
                    break;
                case "{9CA0E28D-50F6-4204-84A4-57A27C51DB1B}":
                    s = "L";
                    break;
                case "{846FD584-4255-4F18-8977-9A18277B59AE}":
                    s = "M";
                    break;
                case "{7BF695F3-9048-433C-B27F-6C62CB5E0273}":
                    s = "N";
                    break;
                case "{15486FE8-D345-420E-8C25-11B208954723}":
                    s = "O";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Inverse of MapGuidToLetter: only uppercase A to O are known, and any other character
        /// gives an empty string.
        /// </summary>
        public static string MapLetterToGuid(char cLetter)
        {
            string sGUID = "";

            switch (cLetter)
            {
                case 'A':
                    sGUID = "{D94B674D-B1EC-4C35-A106-9B06570A8702}";
                    break;
                case 'B':
                    sGUID = "{6611C686-26DE-47A1-B6C5-33BC201EBD5D}";
                    break;
                case 'C':
                    sGUID = "{B8AC0CAC-D54C-42B3-8FC6-B2AB58A8891A}";
                    break;
                case 'D':
                    sGUID = "{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}";
                    break;
                case 'E':
                    sGUID = "{2C004CE8-5581-4BD5-880E-D11CF4FB4397}";
                    break;
                case 'F':
                    sGUID = "{4C6C36F5-11A2-4F75-B92D-0CB030BD8649}";
                    break;
                case 'G':
                    sGUID = "{D885F21B-3369-4E06-9171-48B60091AB2A}";
                    break;
                case 'H':
                    sGUID = "{1ED3E7B9-EFC9-4222-A97A-BCB021E859C7}";
                    break;
                case 'I':
                    sGUID = "{826B155B-6FA6-4B9B-A490-B324FF350785}";
                    break;
                case 'J':
                    sGUID = "{0197499F-9E76-468C-98B8-774378F5374C}";
                    break;
                case 'K':
                    sGUID = "{5093DAC4-44F6-4D88-BCAD-E6EE265F74C9}";
                    break;
                case 'L':
                    sGUID = "{9CA0E28D-50F6-4204-84A4-57A27C51DB1B}";
                    break;
                case 'M':
                    sGUID = "{846FD584-4255-4F18-8977-9A18277B59AE}";
                    break;
                case 'N':
                    sGUID = "{7BF695F3-9048-433C-B27F-6C62CB5E0273}";
                    break;
                case 'O':
                    sGUID = "{15486FE8-D345-420E-8C25-11B208954723}";
                    break;

            }
            return sGUID;
        }

        /// <summary>
        /// Removes registry leftovers of earlier releases: add-in keys under every loaded user hive
        /// and under HKLM, Uninstall entries whose DisplayName matches the add-in, and finally the
        /// Uninstall key of each product code in the letter string. Returns 0, or 8 when the
        /// explicit deletion loop hits a caught exception. The helper sweeps log their own errors
        /// and their bool results are not used here, so they never change the result.
        /// </summary>
        public static int FindAndCleanupRestOfInstalledPreVersions(string sInstalledPreVersions)
        {
            int ret = 0;
            string sErrMsg = "";
            string sKey = "";
            Trace.WriteFunctionStart(2);

            try
            {
                sKey = "GetSubKeyNames ()";
                // Each subkey of HKEY_USERS is a loaded user hive, so the per-user add-in key is
                // tried under every one; hives without that key are skipped inside the helper.
                foreach (string sSubKey in Registry.Users.GetSubKeyNames())
                {
                    FindAndCleanKnownRegistryEntries(Registry.Users, sSubKey + "\\Software\\Microsoft\\Office\\Outlook\\Addins");
                }
                FindAndCleanKnownRegistryEntries(Registry.LocalMachine, @"Software\Microsoft\Office\Outlook\Addins");
                // Uninstall entries are matched by DisplayName, so entries under any key name are
                // caught, not only the listed product codes.
                FindAndCleanUnknownRegistryEntries(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall");

                // On a 64-bit process both registry views are swept: the plain one above and the
                // WoW6432Node one here.
                if (IsOs64Bit())
                {
                    FindAndCleanKnownRegistryEntries(Registry.LocalMachine, @"Software\Wow6432Node\Microsoft\Office\Outlook\Addins");
                    FindAndCleanUnknownRegistryEntries(Registry.LocalMachine, @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                }

                //Explizite Löschung der betroffenen Wurzelverzeichnisse in der Registry
                string sRegPath = @"Software\WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                if (!IsOs64Bit())
                {
                    sRegPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
                }
                // The explicit deletion uses only one view, chosen the same way as in
                // FindInstalledPreVersions, so each letter is looked up where it was found.
                for (int intHit = 0; intHit < sInstalledPreVersions.Length; intHit++)
                {
                    string sGUID = MapLetterToGuid(sInstalledPreVersions[intHit]);

                    sKey = "OpenSubKey (" + sRegPath + ")";
                    // The Uninstall key is reopened writable for every letter. A code whose key
                    // was already removed by the DisplayName sweep is skipped, because its subkey
                    // opens as null.
                    using (RegistryKey rkUninstall = Registry.LocalMachine.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (rkUninstall != null)
                        {
                            sKey = "OpenSubKey (" + sRegPath + "|" + sGUID + ")";
                            using (RegistryKey rkUninstallSubKey = rkUninstall.OpenSubKey(sGUID, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                if (rkUninstallSubKey != null)
                                {
                                    Trace.WriteLog(3, "Eintrag gefunden:<" + rkUninstall.Name + "\\" + sGUID + ">");
                                    sKey = "DeleteSubKeyTree (" + sRegPath + "|" + sGUID + ")";
                                    // DeleteSubKeyTree removes the entry with all its values and
                                    // subkeys; it runs through the parent handle, which was opened
                                    // writable.
                                    rkUninstall.DeleteSubKeyTree(sGUID);
                                    Trace.WriteLog(3, "Eintrag gelöscht:<" + rkUninstall.Name + "\\" + sGUID + ">");
                                }
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            // The first caught exception ends all remaining deletions and makes the result 8. The
            // error goes to WriteInfo, which writes only in trace mode.
            if (sErrMsg != "")
            {
                ret = 8;
                string sR = "-> Fehler: " + sErrMsg;
                Trace.WriteInfo(2, sR);
            }

            Trace.WriteFunctionEnd(2, ret.ToString());
            return ret;
        }

        /// <summary>
        /// Checks that the add-in's own key exists under HKLM, in the WoW6432Node view on a 64-bit
        /// process, and returns 0 if it does and 8 otherwise. The key is opened read-write, so a
        /// key that exists but cannot be opened for writing also ends in a caught exception and 8.
        /// </summary>
        public static int CheckInstallation()
        {
            string sErrMsg = "";
            string sKey = "";
            int ret = 8;
            Trace.WriteFunctionStart(2);

            try
            {
                // WoW6432Node is inserted only when IsOs64Bit is true, the same view choice as in
                // the other methods.
                string sRegPath = String.Format("SOFTWARE{0}\\SEPPmail\\OutlookAddin", (IsOs64Bit() ? "\\WoW6432Node" : ""));

                sKey = "OpenSubKey (" + sRegPath + ")";
                using (RegistryKey rkInstallRoot = Registry.LocalMachine.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (rkInstallRoot == null)
                    {
                        sErrMsg = String.Format("Fehler beim OpenSubKey {0}", sRegPath);
                    }
                    else
                    {
                        ret = 0;
                    }
                }

            }
            catch (ArgumentOutOfRangeException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.IO.IOException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (FormatException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            // Only the generic line reaches the log file; the detailed cause goes to WriteInfo,
            // which writes only in trace mode.
            if (sErrMsg != "")
            {
                Trace.WriteInfo(2, "-> Fehler: Die Installation war fehlerhaft (" + sErrMsg + ")");
                Trace.WriteLog(2, "-> Fehler: Die MSI-Installation war fehlerhaft (kein Registryeintrag vorhanden)");
            }

            Trace.WriteFunctionEnd(2, ret.ToString());
            return ret;
        }

        /// <summary>
        /// Overwrites three values in the Uninstall entry of the last listed product code, letter
        /// O: a quiet MsiExec uninstall command and the NoModify and NoRepair flags. Returns 0 when
        /// all three are written and 8 when the entry is missing or a write fails. A failure after
        /// the first SetValue leaves the values already written in place.
        /// </summary>
        public static int SetSeppMailUninstallEntries()
        {
            string sErrMsg = "";
            string sKey = "";
            int ret = 8;
            Trace.WriteFunctionStart(2);

            try
            {
                //Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{15486FE8-D345-420E-8C25-11B208954723}

                string sRegPath = @"Software\WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                if (!IsOs64Bit())
                {
                    sRegPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
                }
                // The entry for this code must already exist; this method never creates it, so a
                // missing key only leads to an error log.
                sRegPath = sRegPath + "\\{15486FE8-D345-420E-8C25-11B208954723}";

                sKey = "OpenSubKey (" + sRegPath + ")";
                using (RegistryKey rkSeppMail = Registry.LocalMachine.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (rkSeppMail == null)
                    {
                        sErrMsg = String.Format("Fehler beim OpenSubKey {0}", sRegPath);
                    }
                    else
                    {
                        sKey = "SetValue(UninstallString)";
                        // The command passes /X with the product code and /qn, so an uninstall
                        // started from this entry runs without a user interface; the integer flags
                        // below are stored as DWORD values by SetValue.
                        rkSeppMail.SetValue("UninstallString", "MsiExec.exe /X{15486FE8-D345-420E-8C25-11B208954723} /qn");
                        sKey = "SetValue(NoModify)";
                        rkSeppMail.SetValue("NoModify", 1);
                        sKey = "SetValue(NoRepair)";
                        rkSeppMail.SetValue("NoRepair", 1);

                        ret = 0;
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.IO.IOException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (FormatException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            if (sErrMsg != "")
            {
                Trace.WriteInfo(2, "-> Fehler: Die Installation war fehlerhaft (" + sErrMsg + ")");
                Trace.WriteLog(2, "-> Hinweis: Nach der MSI-Installation konnten einzelne Registryeinträge nicht gesetzt werden");
            }

            Trace.WriteFunctionEnd(2, ret.ToString());
            return ret;
        }

        /// <summary>
        /// Deletes every subkey of sRegPath whose name contains the search text, ignoring case,
        /// together with its whole subtree. A missing sRegPath is not an error and returns true; a
        /// caught exception stops the scan, keeps the deletions already done and returns false.
        /// </summary>
        internal static bool FindAndCleanKnownRegistryEntries(RegistryKey rkBase, string sRegPath)
        {
            bool bRet = true;
            string sErrMsg = "";
            string sKey = "";

            Trace.WriteFunctionStart(3);
            try
            {
                sKey = "OpenSubKey (" + sRegPath + ")";
                using (RegistryKey rkAddIns = rkBase.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (rkAddIns != null)
                    {
                        // GetSubKeyNames returns a copy of the names, so deleting subkeys inside
                        // the loop does not upset the enumeration.
                        foreach (string sSubKey in rkAddIns.GetSubKeyNames())
                        {
                            // Substring match rather than equality, so every key name that
                            // contains the text is removed, whatever comes before or after it.
                            if (sSubKey.IndexOf("TorderelEmailV", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                Trace.WriteLog(1, "Eintrag gefunden:<" + rkAddIns.Name + "\\" + sSubKey + ">");
                                sKey = "OpenSubKey (" + sRegPath + "|" + sSubKey + ")";
                                // The subkey is opened writable only to confirm it can be reached;
                                // the tree is then deleted through the parent handle.
                                using (RegistryKey rkUninstallSubKey = rkAddIns.OpenSubKey(sSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                                {
                                    if (rkUninstallSubKey != null)
                                    {
                                        sKey = "DeleteSubKeyTree (" + sRegPath + "|" + sSubKey + ")";
                                        rkAddIns.DeleteSubKeyTree(sSubKey);
                                        Trace.WriteLog(1, "Eintrag gelöscht:<" + rkAddIns.Name + "\\" + sSubKey + ">");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (FormatException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            if (sErrMsg != "")
            {
                bRet = false;
                string sR = "-> Fehler: " + sErrMsg;
                Trace.WriteLog(3, sR);
            }

            Trace.WriteFunctionEnd(3, bRet.ToString());
            return bRet;
        }

        /// <summary>
        /// Deletes each subkey of sRegPath whose DisplayName value contains the search text,
        /// ignoring case; the callers pass Uninstall keys. Subkeys without a DisplayName are left
        /// alone. Returns true when the scan ends, also when sRegPath does not exist, and false
        /// after the first caught exception.
        /// </summary>
        internal static bool FindAndCleanUnknownRegistryEntries(RegistryKey rkBase, string sRegPath)
        {
            bool bRet = true;
            string sErrMsg = "";
            string sKey = "";

            Trace.WriteFunctionStart(3);
            try
            {
                sKey = "OpenSubKey (" + sRegPath + ")";
                using (RegistryKey rkUninstall = rkBase.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (rkUninstall != null)
                    {
                        foreach (string sSubKey in rkUninstall.GetSubKeyNames())
                        {
                            sKey = "OpenSubKey (" + sRegPath + "|" + sSubKey + ")";
                            // Every subkey is opened read-write just to read its DisplayName, so a
                            // single entry that denies write access raises a caught exception and
                            // ends the whole scan.
                            using (RegistryKey rkUninstallSubKey = rkUninstall.OpenSubKey(sSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                if (rkUninstallSubKey != null)
                                {
                                    sKey = "GetValue (" + sRegPath + "|" + sSubKey + ", DisplayName)";
                                    object sDisplayName = rkUninstallSubKey.GetValue("DisplayName");
                                    if (sDisplayName != null)
                                    {
                                        // The value is cast to string and searched as a
                                        // case-insensitive substring.
                                        if (((string)(sDisplayName)).IndexOf("TORDEREL E-Mail-V", StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            Trace.WriteLog(3, "Eintrag gefunden:<" + rkUninstall.Name + "\\" + sSubKey + ">");
                                            sKey = "DeleteSubKeyTree (" + sRegPath + "|" + sSubKey + ")";
                                            rkUninstall.DeleteSubKeyTree(sSubKey);
                                            Trace.WriteLog(3, "Eintrag gelöscht:<" + rkUninstall.Name + "\\" + sSubKey + ">");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentNullException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ArgumentException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (FormatException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                sErrMsg = String.Format("{0}:{1}", sKey, e.Message);
            }

            if (sErrMsg != "")
            {
                bRet = false;
                string sR = "-> Fehler: " + sErrMsg;
                Trace.WriteLog(3, sR);
            }

            Trace.WriteFunctionEnd(3, bRet.ToString());
            return bRet;
        }
    }
}
