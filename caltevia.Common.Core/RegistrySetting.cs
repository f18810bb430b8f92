/*
 * Models one named registry value as a typed object. The non-generic base holds the value name and
 * the RegistryKey that locates it and offers Delete and Exists; RegistrySetting<T> adds
 * DefaultValue and Value, whose accessors open the key on every access and hand it to the GetValue
 * or SetValue override of a nested class. Inside RegistrySetting the names Int32, Int64, Bool,
 * String and Double refer to those nested classes, so the code uses the int, long, string and
 * double keywords for system types.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Base class for typed registry settings.
  /// </summary>
  public abstract class RegistrySetting
  {
    /// <summary>
    /// Gets the name of the registry setting which represents the value.
    /// </summary>
    public string Name
    {
      get { return valueName; }
    }

    /// <summary>
    /// Gets the key which contains the registry setting.
    /// </summary>
    public RegistryKey Key
    {
      get { return registryKey; }
    }

    /// <summary>
    /// Deletes the registry setting.
    /// </summary>
    public void Delete()
    {
      try {
        // The key is opened writable, as DeleteValue needs; a missing key is created empty.
        using (var nativeKey = registryKey.GetOrCreateNativeKey()) {
          // DeleteValue throws when the value is missing; that lands in the empty catch, as do
          // access errors.
          nativeKey.DeleteValue(valueName);
        }
      } catch {
        // ignore errors if it does not exist anyway
      }
    }

    /// <summary>
    /// Gets whether the registry setting exists.
    /// </summary>
    public bool Exists
    {
      get {
        try {
          using (var nativeKey = registryKey.GetNativeKey()) {
            // Any failure, including a missing key, reports false; the name comparison is
            // case-sensitive.
            return nativeKey.GetValueNames().Contains(valueName);
          }
        } catch {
          return false;
        }
      }
    }

    protected RegistrySetting()
    {
    }

    protected RegistrySetting(RegistryKey key, string name)
    {
      registryKey = key;
      valueName = name;
    }

    /// <summary>
    /// Implements a registry setting of type DWORD (32-bit signed integer).
    /// </summary>
    public class Int32 : RegistrySetting<int>
    {
      public Int32(RegistryKey key, string name)
        : base(key, name)
      {
      }

      protected override int GetValue(Microsoft.Win32.RegistryKey key)
      {
        // Passing DefaultValue as the fallback makes a missing value return the default through
        // the same conversion.
        return Convert.ToInt32(key.GetValue(Name, DefaultValue));
      }

      protected override void SetValue(Microsoft.Win32.RegistryKey key, int newValue)
      {
        key.SetValue(Name, newValue, RegistryValueKind.DWord);
      }
    }

    /// <summary>
    /// Implements a registry setting of type QWORD (64-bit signed integer).
    /// </summary>
    public class Int64 : RegistrySetting<long>
    {
      public Int64(RegistryKey key, string name)
        : base(key, name)
      {
      }

      protected override long GetValue(Microsoft.Win32.RegistryKey key)
      {
        return Convert.ToInt64(key.GetValue(Name, DefaultValue));
      }

      protected override void SetValue(Microsoft.Win32.RegistryKey key, long newValue)
      {
        key.SetValue(Name, newValue, RegistryValueKind.QWord);
      }
    }

    /// <summary>
    /// Implements a registry setting of type DWORD which represents 0 for the
    /// <c>false</c> boolean value and any other value represents the <c>true</c>
    /// boolean value.
    /// </summary>
    public class Bool : RegistrySetting<bool>
    {
      public Bool(RegistryKey key, string name)
        : base(key, name)
      {
      }

      protected override bool GetValue(Microsoft.Win32.RegistryKey key)
      {
        // 0 represents false, otherwise true.
        return Convert.ToInt32(key.GetValue(Name, DefaultValue)) != 0;
      }

      protected override void SetValue(Microsoft.Win32.RegistryKey key, bool newValue)
      {
        key.SetValue(Name, newValue, RegistryValueKind.DWord);
      }
    }

    /// <summary>
    /// Implements a registry setting of type SZ (string).
    /// </summary>
    public class String : RegistrySetting<string>
    {
      public String(RegistryKey key, string name)
        : base(key, name)
      {
      }

      protected override string GetValue(Microsoft.Win32.RegistryKey key)
      {
        // With a null DefaultValue a missing value reads as an empty string, because
        // Convert.ToString(null) returns String.Empty, whereas a missing key returns DefaultValue
        // itself from ReadValue.
        return Convert.ToString(key.GetValue(Name, DefaultValue));
      }

      protected override void SetValue(Microsoft.Win32.RegistryKey key, string newValue)
      {
        key.SetValue(Name, newValue, RegistryValueKind.String);
      }
    }

    /// <summary>
    /// Implements a registry setting of type double floating point (stored as SZ).
    /// </summary>
    public class Double : RegistrySetting<double>
    {
      public Double(RegistryKey key, string name)
        : base(key, name)
      {
      }

      protected override double GetValue(Microsoft.Win32.RegistryKey key)
      {
        return Convert.ToDouble(key.GetValue(Name, DefaultValue), CultureInfo.InvariantCulture);
      }

      protected override void SetValue(Microsoft.Win32.RegistryKey key, double newValue)
      {
        // Example: 0.25 is written as "0.25" regardless of machine culture, and GetValue parses it
        // back with the same culture.
        key.SetValue(Name, newValue.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
      }
    }

    private readonly string valueName;
    private readonly RegistryKey registryKey;
  }

  /// <summary>
  /// Base class for typed registry settings with abstract getter and setter
  /// methods.
  /// </summary>
  /// <typeparam name="T">
  /// Type of value, which is currently one of <see cref="int"/>, <see cref="long"/>,
  /// <see cref="bool"/>, <see cref="string"/> or <see cref="double"/>.
  /// </typeparam>
  public abstract class RegistrySetting<T> : RegistrySetting
  {
    protected RegistrySetting(RegistryKey key, string name)
      : base(key, name)
    {
    }

    /// <summary>
    /// GetValue receives the read-only key from GetNativeKey, which is null when the key is
    /// missing; SetValue receives a writable key that already exists.
    /// </summary>
    protected abstract T GetValue(Microsoft.Win32.RegistryKey key);
    protected abstract void SetValue(Microsoft.Win32.RegistryKey key, T newValue);

    /// <summary>
    /// Gets or sets the default value which is used when the registry value
    /// does not exist.
    /// </summary>
    public T DefaultValue
    {
      // Until set, the default is default(T): 0, false, or null for string.
      get { return this.storedDefault; }
      set { this.storedDefault = value; }
    }

    /// <summary>
    /// Gets or sets the actual value stored in the registry.
    /// </summary>
    public T Value
    {
      // Nothing is cached: each read and write opens the registry again, so changes made by other
      // processes show up on the next read.
      get { return ReadValue(); }
      set { WriteValue(value); }
    }

    /// <summary>
    /// Reads the registry value. If the registry key or the registry value
    /// does not exist, the default value is returned instead.
    /// </summary>
    private T ReadValue()
    {
      try {
        using (var registryKey = Key.GetNativeKey()) {
          // The catch also covers a null key and conversion failures in the override, so reads
          // never throw.
          return GetValue(registryKey);
        }
      } catch {
        // the key does not exist.
        return DefaultValue;
      }
    }

    /// <summary>
    /// Writes a value to the registry.
    /// </summary>
    /// <param name="value">The new value.</param>
    private void WriteValue(T value)
    {
      // Unlike reads, failures here propagate to the caller; the created or opened key is disposed
      // after the single write.
      using (var registryKey = Key.GetOrCreateNativeKey()) {
        SetValue(registryKey, value);
      }
    }

    /// <summary>
    /// Gets or sets the default value which is used when the registry key
    /// or value does not exist.
    /// </summary>
    private T storedDefault;
  }
}
