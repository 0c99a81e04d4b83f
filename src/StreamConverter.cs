/*
 * Copies streams into byte arrays and ASCII strings, reading in chunks of 2048 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MelneVel
{
    public static class StreamConverter
    {
        public static byte[] ToBytes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] chunk = new byte[2048];
                int bytesRead;
                // Reads from the current position until Read returns 0; for example, 5000
                // remaining bytes may arrive as 2048, 2048 and 904.
                while ((bytesRead = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    ms.Write(chunk, 0, bytesRead);
                }

                return ms.ToArray();
            }
        }
        public static IEnumerable<byte> ToByteList(Stream stream)
        {
            return ToBytes(stream).ToList();
        }
        /// <summary>
        /// Rewinds to the start and needs a seekable stream.
        /// </summary>
        public static string ToString(Stream stream)
        {
            stream.Position = 0;
            // Bytes above 127 decode as '?'.
            return Encoding.ASCII.GetString(ToBytes(stream));
        }
    }
}
