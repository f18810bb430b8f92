/*
 * Stand-in for Windows Installer's msiexec.exe, run by the script msiexec.exe found first on PATH.
 *   /x {ProductCode}  removes that product's Uninstall key;
 *   /i <package>      registers what the plain-text stand-in package lists: each [key] is created
 *                     with the name=value strings under it (see AddIn.msi);
 *   /l*v <file>       writes a log of what was done; /quiet, /qn and /passive are accepted.
 * Keys lie below HKLM\Software, in WoW6432Node when the process is 64-bit, as for a 32-bit package
 * on a 64-bit system: the view the installer reads. Exit codes are Windows Installer's: 0, 1605
 * (unknown product), 1619 (package cannot be opened), 1620 (invalid package), 1639 (bad command
 * line).
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

internal static class Program
{
    private static readonly string Software = IntPtr.Size == 8 ? @"Software\WoW6432Node\" : @"Software\";
    private static readonly List<string> Log = new List<string>();

    private static int Main(string[] args)
    {
        string action = null, target = null, logFile = null;
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i].ToLowerInvariant();
            if (arg.StartsWith("/i") || arg.StartsWith("/x"))
            {
                action = arg.Substring(0, 2);
                target = arg.Length > 2 ? args[i].Substring(2) : (i + 1 < args.Length ? args[++i] : null);
            }
            else if (arg.StartsWith("/l") && i + 1 < args.Length)
            {
                logFile = args[++i];
            }
            else if (arg != "/quiet" && arg != "/qn" && arg != "/passive")
            {
                return End(logFile, 1639, "Invalid command line argument: " + args[i]);
            }
        }

        if (target == null)
        {
            return End(logFile, 1639, "No package or product given.");
        }

        return action == "/x" ? Uninstall(target, logFile) : Install(target, logFile);
    }

    private static int Uninstall(string productCode, string logFile)
    {
        using (var uninstall = Registry.LocalMachine.OpenSubKey(Software + @"Microsoft\Windows\CurrentVersion\Uninstall", true))
        {
            if (uninstall == null || uninstall.OpenSubKey(productCode) == null)
            {
                return End(logFile, 1605, "This action is only valid for products that are currently installed: " + productCode);
            }

            uninstall.DeleteSubKeyTree(productCode);
        }

        return End(logFile, 0, "Removal completed successfully: " + productCode);
    }

    private static int Install(string package, string logFile)
    {
        if (!File.Exists(package))
        {
            return End(logFile, 1619, "This installation package could not be opened: " + package);
        }

        var keys = new List<KeyValuePair<string, Dictionary<string, string>>>();
        foreach (var raw in File.ReadAllLines(package))
        {
            var line = raw.Trim();
            var equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                keys.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Substring(1, line.Length - 2), new Dictionary<string, string>()));
            }
            else if (equals > 0 && keys.Count > 0)
            {
                keys[keys.Count - 1].Value[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
            else if (line != "" && !line.StartsWith("#"))
            {
                return End(logFile, 1620, "This installation package is not valid, at: " + raw);
            }
        }

        if (keys.Count == 0)
        {
            return End(logFile, 1620, "This installation package registers nothing: " + package);
        }

        foreach (var key in keys)
        {
            using (var created = Registry.LocalMachine.CreateSubKey(Software + key.Key))
            {
                foreach (var value in key.Value)
                {
                    created.SetValue(value.Key, value.Value);
                }
            }

            Log.Add(@"Registered HKLM\" + Software + key.Key);
        }

        return End(logFile, 0, "Installation completed successfully: " + package);
    }

    private static int End(string logFile, int code, string message)
    {
        Log.Add(message);
        Log.Add("MainEngineThread is returning " + code);
        if (logFile != null)
        {
            File.WriteAllLines(logFile, Log);
        }

        return code;
    }
}
