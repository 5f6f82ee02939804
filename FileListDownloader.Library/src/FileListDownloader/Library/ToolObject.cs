/*
 * Deep-copies an object by writing it with BinaryFormatter to memory and reading it back; every
 * type in the object graph must be serializable.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace FileListDownloader.Library
{
    public class ToolObject
    {
        public static T DeepCopy<T>(T obj)
        {
            MemoryStream stm = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stm, obj);
            stm.Position = 0L;
            object temp = bf.Deserialize(stm);
            stm.Close();
            return (T)temp;
        }
    }
}
