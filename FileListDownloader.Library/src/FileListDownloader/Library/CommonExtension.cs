/*
 * Extension helpers: Right returns the last count characters ("abcdef".Right(2) gives "ef"), Split
 * drops empty pieces, and KeyByIndex returns the idx-th key in key enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
            return dict.Keys.ElementAt(idx);
        }
    }
}
