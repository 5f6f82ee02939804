/*
 * Converts objects to and from BinaryFormatter bytes, in memory or in a file. Both readers swallow
 * any failure during deserialization or the cast and return null, so null can mean unreadable data
 * as well as a null object.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;

namespace FileListDownloader.Library
{
    public class ToolSerializer
    {
        public static byte[] Serialize<T>(T obj)
        {
            MemoryStream stm = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stm, obj);
            return stm.ToArray();
        }
        /// <summary>
        /// A wrong T also gives null, because the InvalidCastException is caught as well.
        /// </summary>
        public static T Deserialize<T>(byte[] objs)
            where T : class
        {
            MemoryStream stm = new MemoryStream();
            stm.Write(objs, 0, objs.Length);
            stm.Position = 0L;
            BinaryFormatter bf = new BinaryFormatter();

            T result = null;
            try
            {
                result = (T)bf.Deserialize(stm);
            }
            catch
            {
            }
            return result;
        }

	    public static void SerializeToFile<T>(string filename, T objectToSerialize)
	    {
	        // FileMode.Create overwrites any existing file.
	        using (Stream stream = File.Open(filename, FileMode.Create))
	        {
	            BinaryFormatter formatter = new BinaryFormatter();
	
	            formatter.Serialize(stream, objectToSerialize);
	        }
	    }
	
	    public static T DeserializeFromFile<T>(string filename) where T : class
	    {
	        T result = null;
	
	        // The file is opened outside the try, so a missing file still throws; only failures
	        // while reading become null.
	        Stream stream = File.Open(filename, FileMode.Open);
	        BinaryFormatter formatter = new BinaryFormatter();
	
	        try
	        {
	            result = (T)formatter.Deserialize(stream);
	        }
	        catch
	        {
	        }
	
	        stream.Close();
	
	        return result;
	    }
    }
}
