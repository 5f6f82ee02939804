using System;
using System.Collections.Generic;
using System.Reflection;

namespace FileListDownloader.Library
{
    public static class CommonExtension
    {
        public static String Right(this String str, int count)
        {
            return str.Substring(str.Length - count, count);
        }

        public static String[] Split(this String str, String splitstring)
        {
            return str.Split(new String[]{splitstring}, StringSplitOptions.RemoveEmptyEntries);
        }

        public static TKey KeyByIndex<TKey, TValue>(this Dictionary<TKey, TValue> dict, int idx)
        {
            Type type = typeof(Dictionary<TKey, TValue>);
            FieldInfo fi = type.GetField("entries", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? type.GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fi != null)
            {
                object entries = fi.GetValue(dict);
                object entry = ((Array)entries).GetValue(idx);
                return (TKey)entry.GetType().GetField("key", BindingFlags.Instance | BindingFlags.Public).GetValue(entry);
            }
            else
            {
                fi = type.GetField("keySlots", BindingFlags.Instance | BindingFlags.NonPublic);
                return (TKey)((Array)fi.GetValue(dict)).GetValue(idx);
            }
        }
    }
}
