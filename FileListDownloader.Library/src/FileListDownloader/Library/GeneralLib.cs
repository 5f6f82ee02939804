/*
 * Static helpers that convert loosely typed values, such as database fields, into numbers, dates
 * and strings. They also run case-insensitive string tests, read whole files, load an assembly
 * from bytes, grant the current Windows user full control of a folder and overwrite a text file.
 * The numeric, date and time-span converters share one pattern: null or DBNull gives a default, a
 * value already of the target type is unboxed, and anything else is parsed from its ToString()
 * text. Parse errors are swallowed, so bad input ends in the default rather than an exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;


namespace FileListDownloader.Library
{
    public class GeneralLib
    {
        /// <summary>
        /// Null has no explicit check here: obj.ToString() throws inside the try and the catch
        /// leaves 0. DBNull gives empty text, which also fails to parse. Parsing follows the
        /// current culture's number format.
        /// </summary>
        public static float GetFloatFromObject(Object obj)
        {
            if (obj is float)
                return (float)obj;
            float f = 0;
            try
            {
                f = float.Parse(obj.ToString());
            }
            catch
            {
            }

            return f;
        }

        public static bool IsNull(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return true;

            return false;
        }

        /// <summary>
        /// Anything that is not already a DateTime, including a date string, gives the placeholder
        /// text with its surrounding spaces; DateTime.ToString() uses the current culture.
        /// </summary>
        public static String GetDateString(Object obj)
        {
            if (IsNull(obj) || !(obj is DateTime))
                return " not available ";

            return ((DateTime)obj).ToString();
        }

        public static DateTime GetDateFromObject(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return DateTime.MinValue;

            if (obj is DateTime)
                return (DateTime)obj;

            DateTime d = DateTime.MinValue;
            try
            {
                d = DateTime.Parse(obj.ToString());
            }
            catch
            {
            }

            return d;
        }

        public static TimeSpan GetTimeSpanFromObject(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return TimeSpan.Zero;

            if (obj is TimeSpan)
                return (TimeSpan)obj;

            TimeSpan d = TimeSpan.Zero;
            try
            {
                d = TimeSpan.Parse(obj.ToString());
            }
            catch
            {
            }

            return d;
        }
        public static decimal GetDecimalFromObject(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return new decimal(0);

            if (obj is decimal)
                return (decimal)obj;

            decimal d = new decimal(0);
            try
            {
                d = decimal.Parse(obj.ToString());
            }
            catch
            {
            }

            return d;
        }

        public static double GetDoubleFromObject(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return 0;

            if (obj is double)
                return (double)obj;

            double d = 0;
            try
            {
                d = double.Parse(obj.ToString());
            }
            catch
            {
            }

            return d;
        }

        /// <summary>
        /// Takes the last count characters, so Right("abcdef", 2) gives "ef". A count that is
        /// negative or larger than the length throws ArgumentOutOfRangeException.
        /// </summary>
        public static String Right(String str, int count)
        {
            return str.Substring(str.Length - count, count);
        }

        public static int GetInt32FromObject(Object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return 0;

            if (obj is int)
                return (int)obj;

            int d = 0;
            try
            {
                d = int.Parse(obj.ToString());
            }
            catch
            {
            }

            return d;
        }

        /// <summary>
        /// Compares case-insensitively under the current culture and returns negative, zero or
        /// positive like String.Compare; the helpers below use the invariant culture instead.
        /// </summary>
        public static int StringCompare(string _str1, string _str2)
        {
            return String.Compare(_str1, _str2,true);
        }

        public static int IndexOf(string superset, string subset)
        {
            return superset.IndexOf(subset, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool EndsWith(string superset, string subset)
        {
            return superset.EndsWith(subset, StringComparison.InvariantCultureIgnoreCase);
        }

        public static int LastIndexOf(string superset, string subset)
        {
            return superset.LastIndexOf(subset, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string ToString(object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return string.Empty;

            return obj.ToString();
        }

        /// <summary>
        /// Only a string equal to "1" after trimming, or a boxed true, gives true. Text such as
        /// "true" or "yes" gives false, and so does any number, including 1.
        /// </summary>
        public static bool ToBool(object obj)
        {
            if ((obj == null) || (obj == DBNull.Value))
                return false;

            if (obj is string)
                if (obj.ToString().Trim() == "1")
                    return true;

            if (obj is bool)
                return (bool)obj;

            return false;
        }

        public static bool StartsWith(string superset, string subset)
        {
            return superset.StartsWith(subset, StringComparison.InvariantCultureIgnoreCase);
        }

        public static byte[] ReadFully(String filename)
        {
            // The file is opened read-only, so read-only files can be read.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                BinaryReader br = new BinaryReader(fs);
                byte[] buff = br.ReadBytes((int)fs.Length);
                br.Close();

                return buff;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the bytes are not a loadable assembly.
        /// </summary>
        public static Assembly LoadAssemblyFromBinaries(byte[] binaries)
        {
            Assembly asm = null;

            try
            {
                asm = Assembly.Load(binaries);
            }
            catch
            {
            }

            return asm;
        }

        /// <summary>
        /// File errors from ReadFully happen outside the try and still throw, while a failed load
        /// gives null. Because the assembly is loaded from bytes, the file is not held open by it.
        /// </summary>
        public static Assembly LoadAssemblyFromFile(string filename)
        {
            return LoadAssemblyFromBinaries(ReadFully(filename));
        }

        /// <summary>
        /// Adds two allow rules that give the current Windows user full control: one inherited by
        /// subfolders (ContainerInherit) and one inherited by files (ObjectInherit). The rules take
        /// effect only once SetAccessControl writes the changed security back. The path's
        /// attributes are then reset to Normal, which clears flags such as ReadOnly.
        /// </summary>
        public static void AddAccess(string path)
        {
            DirectoryInfo dInfo = new DirectoryInfo(path);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            WindowsIdentity wi = WindowsIdentity.GetCurrent();

            dSecurity.AddAccessRule(new FileSystemAccessRule(wi.User, FileSystemRights.FullControl,
                                   InheritanceFlags.ContainerInherit, PropagationFlags.None,
                                   AccessControlType.Allow));
            dSecurity.AddAccessRule(new FileSystemAccessRule(wi.User, FileSystemRights.FullControl,
                                   InheritanceFlags.ObjectInherit, PropagationFlags.None,
                                   AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
            File.SetAttributes(path, FileAttributes.Normal);
        }

        /// <summary>
        /// Returns an empty string on success and the exception message on failure, so callers test
        /// the result rather than catching. An existing file is deleted first and the new one is
        /// written from scratch.
        /// </summary>
        public static string WriteFile(string filename, string filecontent)
        {
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);

                using (StreamWriter sw = new StreamWriter(filename, false))
                {
                    sw.Write(filecontent);
                }

                return string.Empty;
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }


    }
}
