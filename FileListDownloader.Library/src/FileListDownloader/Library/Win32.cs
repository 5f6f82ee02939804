/*
 * Declares kernel32 functions for writing and reading values in INI-style profile files and for
 * getting a module's file path.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FileListDownloader.Library
{
    internal static class Win32
    {
        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Copies the value into retVal, at most size characters, or def when the key is missing,
        /// and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetPrivateProfileString(string section, string key, string def, 
            System.Text.StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetModuleFileName(int hModule,System.Text.StringBuilder strFullPath, int nSize);
    }
}
