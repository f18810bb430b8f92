/*
 * Supplies file-system locations: the directory of the calling assembly, and a newly created,
 * uniquely named folder under the user's temporary path.
 */
using System.IO;
using System.Reflection;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Helper class for ease of use of paths.
  /// </summary>
  public static class PathHelper
  {
    /// <summary>
    /// Gets the path to the assembly containing the calling function.
    /// </summary>
    public static string AssemblyPath
    {
      // CodeBase is a file URI, and Uri.LocalPath turns it into a plain path before the file name
      // is stripped.
      get { return Path.GetDirectoryName(new System.Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath); }
    }

    /// <summary>
    /// Creates a unique temporary directory.
    /// </summary>
    /// <returns>
    /// The path of the directory.
    /// </returns>
    public static string CreateTempDirectory()
    {
      string path = null;
      // New GUID names are drawn until one does not exist yet; the first pass always runs because
      // path starts as null.
      while (path == null || Directory.Exists(path)) {
        path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("D"));
      }
      Directory.CreateDirectory(path);
      return path;
    }
  }
}
