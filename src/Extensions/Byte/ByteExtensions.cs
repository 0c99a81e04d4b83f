/*
 * Turns byte arrays into text: decoded characters, hexadecimal with or without separators, and
 * Base64.
 */
using System;
using System.Linq;
using System.Text;

namespace MelneVel.Extensions.Byte
{
    public static class ByteExtensions
    {
        public static string ToTextString(this byte[] bytes)
        {
            // Encoding.Default depends on the runtime and platform, so the same bytes can decode
            // differently across them.
            return Encoding.Default.GetString(bytes);
        }

        public static string ToBitString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", String.Empty);
        }
        /// <summary>
        /// For example, {0x0A, 0xFF} gives "0x0A,0xFF", while ToBitString gives "0AFF"; an empty
        /// array gives an empty string.
        /// </summary>
        public static string ToSeparatedBitString(this byte[] bytes)
        {
            var hex = BitConverter.ToString(bytes)
                                  .Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries)
                                  .Select(s => string.Format("0x{0}", s));

            return String.Join(",", hex);
        }

        public static string ToHexString(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }
    }
}
