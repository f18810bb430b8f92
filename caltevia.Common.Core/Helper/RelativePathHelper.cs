/*
 * Computes a relative path from a file's directory to a target path, and tests whether a path is
 * relative.
 */
namespace caltevia.Common.Core.Helper {
    using System.Text;
    using System.IO;

    public static class RelativePathHelper {
        public static string GetRelativePath(string fromPath, string toPath) {
            StringBuilder relativePath = new StringBuilder();
            var directory = Path.GetDirectoryName(fromPath);

            // For C:\a\b\f.txt to C:\a\c\x.txt, one step up appends "..\"; the rest of the target
            // after C:\a and its separator then gives "..\c\x.txt". The target must continue with a
            // separator after the directory, so C:\a\bc is not taken to lie in C:\a\b.
            while (!string.IsNullOrWhiteSpace(directory) && !toPath.StartsWith(directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar)) {
                directory = Directory.GetParent(directory)?.FullName;
                relativePath.Append(".." + Path.DirectorySeparatorChar);
            }

            // A source without a directory, or a target on another drive, has no relative form;
            // the target is returned as given.
            if (string.IsNullOrWhiteSpace(directory)) {
                return toPath;
            }

            int subStrIdx = directory.Length;
            // A directory that already ends in a separator, such as a drive root, needs no extra
            // character skipped.
            subStrIdx += directory[directory.Length - 1] == Path.DirectorySeparatorChar || directory[directory.Length - 1] == Path.AltDirectorySeparatorChar ? 0 : 1;
            relativePath.Append(toPath.Substring(subStrIdx));
            return relativePath.ToString();
        }

        public static bool IsRelativePath(string path) {
            // False for blank text, for paths starting with \\ and for paths whose second
            // character is the volume separator, as in C:\x.
            return !string.IsNullOrWhiteSpace(path) && !path.StartsWith(@"\\") && (path.Length <= 1 || path[1] != Path.VolumeSeparatorChar);
        }
    }
}
