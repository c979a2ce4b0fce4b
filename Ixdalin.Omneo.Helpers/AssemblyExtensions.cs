using System.Diagnostics;
using System.Reflection;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Version information of an assembly.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Gets the version of the assembly as text (major.minor.build.revision).
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The version text, or an empty string when there is no assembly.</returns>
        public static string GetVersionString(this Assembly? assembly)
        {
            // A null assembly and a missing version both give an empty string, never null.
            return assembly?.GetName().Version?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets the file version information of the assembly's file.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The file version information.</returns>
        public static FileVersionInfo GetFileVersion(this Assembly assembly)
        {
            // This reads the file at Location, so the assembly must have been loaded from a file
            // on disk.
            return FileVersionInfo.GetVersionInfo(assembly.Location);
        }
    }
}
