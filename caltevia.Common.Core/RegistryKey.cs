/*
 * Names one subkey path under a hive in the 32-bit registry view and hands out newly opened
 * Microsoft.Win32.RegistryKey objects for it, which callers must dispose; the full namespace is
 * spelled out because this class has the same simple name. GetNativeKey opens read-only and yields
 * null for a missing path, GetOrCreateNativeKey opens writable and creates missing keys, and
 * RemoveNativeKey deletes the whole tree.
 */
using Microsoft.Win32;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Provides access to a registry key on the native (32-bit) registry.
  /// </summary>
  public class RegistryKey
  {
    public RegistryKey(RegistryHive hive, string path)
    {
      this.hive = hive;
      this.path = path;
    }

    /// <summary>
    /// Gets the native key and returns it.
    /// </summary>
    public Microsoft.Win32.RegistryKey GetNativeKey()
    {
      using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry32)) {
        return baseKey.OpenSubKey(path);
      }
    }

    /// <summary>
    /// Gets or creates the native key and returns it.
    /// </summary>
    public Microsoft.Win32.RegistryKey GetOrCreateNativeKey()
    {
      using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry32)) {
        return baseKey.CreateSubKey(path);
      }
    }

    /// <summary>
    /// Removes the native key including any subkeys and values.
    /// </summary>
    public void RemoveNativeKey()
    {
      using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, RegistryView.Registry32)) {
        // DeleteSubKeyTree called with only a path throws ArgumentException when the key does not
        // exist.
        baseKey.DeleteSubKeyTree(path);
      }
    }

    private readonly string path;
    private readonly RegistryHive hive;
  }
}
