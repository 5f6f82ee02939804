/*
 * Finds the trailing components of a path that uses '/' or '\\' as separators. GetLastPathName
 * runs LastIndexOf once for each separator kind, takes the later of the two positions and returns
 * what follows it. GetPathNameFix first drops one trailing separator, so "a/b/" is treated like
 * "a/b".
 */
using System;

namespace FolderListDownloader.Library
{
    public static class PathExtension
    {
        /// <summary>
        /// Returns the index of the separator before the last lastPathCount + 1 components. For
        /// "a/b/c/", '/' and 1, the path is trimmed to "a/b/c", the last '/' is at 3, the path is
        /// cut to "a/b", and the '/' at 1 is returned. Returns -1 or 0 as soon as no earlier
        /// separator exists or the separator is at the start.
        /// </summary>
        public static int LastIndexOf(string path, char ch, int lastPathCount)
        {
            path = GetPathNameFix(path);

            int idx = path.LastIndexOf(ch);
            if ((idx == -1) || (idx == 0))
                return idx;

            if (lastPathCount == 0)
                return idx;

            while (lastPathCount != 0)
            {
                path = path.Substring(0, idx);

                idx = path.LastIndexOf(ch);
                if ((idx == -1) || (idx == 0))
                    return idx;

                lastPathCount -= 1;
            }

            return idx;
        }

        /// <summary>
        /// GetLastPathName("a/b/c/", 1) gives "b/c", and a path with no separator comes back whole
        /// after trimming. Each separator kind is counted on its own, so mixed separators can count
        /// differently.
        /// </summary>
        public static string GetLastPathName(string fullpath, int lastPathCount)
        {
            fullpath = GetPathNameFix(fullpath);

            int slashIdx = LastIndexOf(fullpath, '/', lastPathCount);
            int backslashIdx = LastIndexOf(fullpath, '\\', lastPathCount);

            int idx = slashIdx;
            if (backslashIdx > slashIdx)
                idx = backslashIdx;

            // A path that still ends in a separator after trimming, such as "a//", gives an empty
            // string.
            if (idx == fullpath.Length - 1)
                return string.Empty;

            return fullpath.Substring(idx + 1);
        }

        /// <summary>
        /// Only one trailing separator is removed, so "a//" becomes "a/".
        /// </summary>
        public static string GetPathNameFix(string path)
        {
            if (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);
            else if (path.EndsWith("/"))
                path = path.Substring(0, path.Length - 1);

            return path;
        }
    }
}
