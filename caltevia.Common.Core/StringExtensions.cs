/*
 * Adds a Replace overload that takes a StringComparison: IndexOf finds each match starting from
 * the end of the previous one, the text between matches is copied into a StringBuilder, and
 * newValue is written in place of each match, so matches never overlap.
 */
using System;
using System.Text;

namespace caltevia.Common.Core
{
  /// <summary>
  /// Provides missing extensios to System.String.
  /// </summary>
  public static class StringExtensions
  {
    /// <summary>
    /// Replaces the given old value with a new value.
    /// Equivalent to <see cref="System.String.Replace(string,string)"/> but with
    /// a custom comparison type.
    /// </summary>
    /// <param name="source">
    /// Source string where the value should be replaced.
    /// </param>
    /// <param name="oldValue">
    /// Old value to be replaced.
    /// </param>
    /// <param name="newValue">
    /// New value to replace the old value.
    /// </param>
    /// <param name="comparison">
    /// Comparison type for value search, e.g., case insensitive.
    /// </param>
    /// <returns>
    /// A new string with all old values replaced.
    /// Returns an exact copy instance of the source string if nothing to replace is found.
    /// </returns>
    public static string Replace(this string source, string oldValue, string newValue, StringComparison comparison)
    {
      // As with string.Replace, an empty old value is refused; it would be found at every index.
      if (oldValue.Length == 0)
      {
        throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
      }

      var sb = new StringBuilder();

      int oldStart = 0;
      // Example with OrdinalIgnoreCase: "aXbxc" with old "x" and new "-" finds 1 and copies "a",
      // then finds 3 from index 2 and copies "b", and ends with "c", giving "a-b-c".
      for (int i = source.IndexOf(oldValue, comparison); i != -1; i = source.IndexOf(oldValue, i, comparison)) {
        // append rest of last non-old part
        sb.Append(source.Substring(oldStart, i - oldStart));
        // A null newValue appends nothing, so matches are removed.
        sb.Append(newValue);
        // advance index by end of old value and new offset of old value
        i += oldValue.Length;
        // update start of last non-old part
        oldStart = i;
      }
      // append rest of string
      sb.Append(source.Substring(oldStart));

      return sb.ToString();
    }
  }
}
