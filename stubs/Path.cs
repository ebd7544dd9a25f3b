// Stand-in for Path.IsPathFullyQualified, which net48 lacks: a static extension member of
// System.IO.Path that answers as the .NET method does on Windows and on Unix.
namespace System.IO;

internal static class PathExtensions
{
    extension(Path)
    {
        /// <summary>
        /// On Unix a path from "/". On Windows a UNC or device path ("\\server", "\\?\") or a
        /// drive letter with its separator ("C:\"); "\dir" and "C:dir" are not fully qualified.
        /// </summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (Path.DirectorySeparatorChar == '/')
                return path.StartsWith('/');
            static bool IsSeparator(char c) => c is '\\' or '/';
            if (path.Length >= 2 && IsSeparator(path[0]))
                return path[1] == '?' || IsSeparator(path[1]);
            return path.Length >= 3 && path[1] == ':' && IsSeparator(path[2]) && (path[0] is >= 'A' and <= 'Z' or >= 'a' and <= 'z');
        }
    }
}
