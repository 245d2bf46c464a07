using System;
using System.Text;

namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    public class Pair<T1, T2>
    {
        public T1 First { get; set; }
        public T2 Second { get; set; }
    }

    /// <summary>
    /// Progress of a step within a larger task.
    /// </summary>
    public static class ProgressHelper
    {
        /// <summary>
        /// The overall percentage for item index of count, when the items cover startPct to endPct.
        /// </summary>
        public static int GetTotalProgress(int index, int count, int startPct, int endPct)
        {
            return startPct + (endPct - startPct) * index / count;
        }
    }

    /// <summary>
    /// String methods that .NET Framework 4.8 lacks.
    /// </summary>
    public static class StringExtensions
    {
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder result = new StringBuilder();
            int start = 0, found;
            while ((found = s.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(s, start, found - start).Append(newValue);
                start = found + oldValue.Length;
            }
            return result.Append(s, start, s.Length - start).ToString();
        }
    }

    /// <summary>
    /// The files attached to an object (value of the built-in "FileAttachments" attribute); shown as "(none)" while empty.
    /// </summary>
    [Serializable]
    public class FileListAttribute
    {
        public override string ToString()
        {
            return "(none)";
        }
    }
}
