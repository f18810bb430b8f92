/*
 * Reads and writes named values under one fixed subkey of a hive in the 32-bit registry view,
 * opening a fresh key for every call and disposing it afterwards. Getters return the caller's
 * default on any failure, including a missing key or a value that cannot be converted; setters
 * create the key when needed and let exceptions through. Booleans are stored as DWORD 0 or 1 and
 * doubles as invariant-culture strings, matching how they are read back.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Provides access to a registry setting on the native (32-bit) registry.
  /// </summary>
  public class RegistryAccessor
  {
    public RegistryAccessor(RegistryHive hive, string subkeyPath)
    {
      this.hive = hive;
      this.path = subkeyPath;
    }

    private Microsoft.Win32.RegistryKey GetNativeKey()
    {
      // Disposing the base key does not close the subkey returned from inside the using block; the
      // caller owns and disposes it.
      using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry32)) {
        // OpenSubKey returns a read-only key, or null when the path does not exist; the callers'
        // catch blocks turn the resulting null dereference into the default value.
        return baseKey.OpenSubKey(path);
      }
    }

    private Microsoft.Win32.RegistryKey GetOrCreateNativeKey()
    {
      using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry32)) {
        return baseKey.CreateSubKey(path);
      }
    }

    public string GetStringValue(string name, string defaultValue)
    {
      try {
        using (var key = this.GetNativeKey()) {
          return Convert.ToString(key.GetValue(name, defaultValue));
        }
      } catch {
        return defaultValue;
      }
    }

    public int GetIntValue(string name, int defaultValue)
    {
      try {
        using (var key = this.GetNativeKey()) {
          // Convert.ToInt32 also parses string values; a QWORD above the int range throws
          // OverflowException, which yields the default.
          return Convert.ToInt32(key.GetValue(name, defaultValue));
        }
      } catch {
        return defaultValue;
      }
    }

    /// <summary>
    /// The overload is chosen by the type of defaultValue: 5 picks the int version, 5L this one.
    /// </summary>
    public long GetIntValue(string name, long defaultValue)
    {
      try {
        using (var key = this.GetNativeKey()) {
          return Convert.ToInt64(key.GetValue(name, defaultValue));
        }
      } catch {
        return defaultValue;
      }
    }

    public bool GetBoolValue(string name, bool defaultValue)
    {
      try {
        using (var key = this.GetNativeKey()) {
          return Convert.ToInt32(key.GetValue(name, defaultValue)) != 0;
        }
      } catch {
        return defaultValue;
      }
    }

    public double GetDoubleValue(string name, double defaultValue)
    {
      try {
        using (var key = this.GetNativeKey()) {
          // Invariant culture makes "1.5" written by SetValue(double) read back as 1.5 on any
          // machine culture.
          return Convert.ToDouble(key.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
        }
      } catch {
        return defaultValue;
      }
    }

    public void SetValue(string name, string value)
    {
      using (var key = this.GetOrCreateNativeKey()) {
        key.SetValue(name, value, RegistryValueKind.String);
      }
    }

    public void SetValue(string name, int value)
    {
      using (var key = this.GetOrCreateNativeKey()) {
        key.SetValue(name, value, RegistryValueKind.DWord);
      }
    }

    public void SetValue(string name, long value)
    {
      using (var key = this.GetOrCreateNativeKey()) {
        key.SetValue(name, value, RegistryValueKind.QWord);
      }
    }

    public void SetValue(string name, bool value)
    {
      using (var key = this.GetOrCreateNativeKey()) {
        key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
      }
    }

    public void SetValue(string name, double value)
    {
      using (var key = this.GetOrCreateNativeKey()) {
        key.SetValue(name, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
      }
    }

    public bool ExistsValue(string name)
    {
      try {
        using (var key = GetNativeKey()) {
          // Name matching here uses ordinary string equality, so it is case-sensitive.
          return key.GetValueNames().Contains(name);
        }
      } catch {
        return false;
      }
    }

    private readonly string path;
    private readonly RegistryHive hive;
  }
}
