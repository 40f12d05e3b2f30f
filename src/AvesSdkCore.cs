using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aves.Net.Tools.SDK.Core
{
    /// <summary>
    /// The members of the Aves SDK that this program calls.
    /// </summary>
    public static class ApplicationsUtils
    {
        /// <summary>
        /// The arguments after the program's path, joined by single spaces.
        /// </summary>
        public static string GetFullCommandLine()
        {
            return string.Join(" ", Environment.GetCommandLineArgs().Skip(1));
        }
    }

    public static class PathsUtils
    {
        /// <summary>
        /// Joins two parts of a Windows path with exactly one separator between them: the one
        /// that the first part already uses, a backslash when it holds none.
        /// </summary>
        public static string CombineWinPath(string path1, string path2)
        {
            var separator = path1.IndexOf('\\') < 0 && path1.IndexOf('/') >= 0 ? "/" : "\\";
            return path1.TrimEnd('\\', '/') + separator + path2.TrimStart('\\', '/');
        }
    }

    public static class DirectoriesUtils
    {
        public enum NotExistentDirectoryNameIdentifiers
        {
            BySevenDigitIndex
        }

        /// <summary>
        /// The name (not the path) of a directory that does not exist yet under parentDirPath:
        /// the prefix followed by the identifier.
        /// </summary>
        public static string GetNotExistentDirectoryName(string parentDirPath, string prefix, NotExistentDirectoryNameIdentifiers identifier)
        {
            for (var idx = 1; ; idx++)
            {
                var name = prefix + idx.ToString("0000000");
                if (!Directory.Exists(Path.Combine(parentDirPath, name)))
                    return name;
            }
        }

        public static bool TryToCreate(string dirPath)
        {
            try
            {
                Directory.CreateDirectory(dirPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the directory with its content.
        /// </summary>
        public static bool TryToDelete(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                    Directory.Delete(dirPath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class FilesUtils
    {
        /// <summary>
        /// Deletes the file; with removeReadOnly a read-only file is made writable first.
        /// </summary>
        public static bool TryToDelete(string filePath, bool removeReadOnly = false)
        {
            try
            {
                if (removeReadOnly && File.Exists(filePath))
                    File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class StringExtensions
    {
        public static bool IsEqual(this string value, string other, bool ignoreCase)
        {
            return string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public static bool ContainsAny(this string value, string[] values, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return values.Any(v => value.IndexOf(v, comparison) >= 0);
        }

        public static string ReplaceAll(this string value, string[] oldValues, string newValue, bool ignoreCase)
        {
            foreach (var oldValue in oldValues)
                value = value.Replace(oldValue, newValue, ignoreCase);
            return value;
        }

        public static string GetNotNull(this string value)
        {
            return value ?? string.Empty;
        }

        public static string Replace(this string value, string oldValue, string newValue, bool ignoreCase)
        {
            return Regex.Replace(value, Regex.Escape(oldValue), newValue.Replace("$", "$$"), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
    }

    public static class AvesUtils
    {
        public static class App
        {
            /// <summary>
            /// The version text that the terminal format carries: major.minor, with build and
            /// revision when full.
            /// </summary>
            public static string GetAvesTerminalFormatVersion(Version version, bool full)
            {
                return version.ToString(full ? 4 : 2);
            }
        }
    }
}
