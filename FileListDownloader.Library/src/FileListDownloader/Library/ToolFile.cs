using System;

using System.IO;

namespace FileListDownloader.Library
{
    public class ToolFile
    {
        /// <summary>
        /// The file is opened for reading only, so read-only files can be read. The encoding comes
        /// from a byte order mark, or UTF-8 if there is none.
        /// </summary>
        public static string ReadFullyString(string _fname)
        {
            FileStream fs = new FileStream(_fname, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            string s = sr.ReadToEnd();
            sr.Close();
            fs.Close();
            return s;
        }

        /// <summary>
        /// Opened the same way, so the same access rules apply.
        /// </summary>
        public static byte[] ReadFully(string _fname)
        {
            FileStream fs = new FileStream(_fname, FileMode.Open, FileAccess.Read);

            byte[] buff = ReadFully(fs, 0);
            fs.Close();

            return buff;
        }

        /// <summary>
        /// CreateNew fails when the file already exists, so existing files are never overwritten.
        /// That and any other failure give false with no detail.
        /// </summary>
        public static bool WriteFile(string fullpathfilename, byte[] bytes)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullpathfilename));

                FileStream fs = new FileStream(fullpathfilename, FileMode.CreateNew);

                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: with the default 1024 and a 1500-byte stream, the buffer fills, one extra byte
        /// is read and kept, the buffer grows to 2048, and a 1500-byte copy is returned. An empty
        /// stream gives an empty array.
        /// </summary>
        protected static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 1K.
            if (initialLength < 1)
            {
                initialLength = 1024;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        // When the stream is exactly the buffer size, the buffer is returned as it
                        // is, with no copy.
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }
    }
}
