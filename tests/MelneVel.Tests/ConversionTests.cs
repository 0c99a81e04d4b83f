/*
 * Pins the output of the byte-array extension methods and of StreamConverter on small inputs.
 */
using System.IO;
using System.Text;
using MelneVel.Extensions.Byte;
using Xunit;

namespace MelneVel.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void BytesBecomeText()
        {
            var bytes = new byte[] { 0x0A, 0xFF };

            Assert.Equal("abc", Encoding.Default.GetBytes("abc").ToTextString());
            Assert.Equal("0AFF", bytes.ToBitString());
            Assert.Equal("0x0A,0xFF", bytes.ToSeparatedBitString());
            Assert.Equal(string.Empty, new byte[0].ToSeparatedBitString());
            // ToHexString gives the Base64 form of the two bytes. ToBitString gives their
            // hexadecimal digits, and ToSeparatedBitString prefixes each byte with 0x and joins
            // them with commas.
            Assert.Equal("Cv8=", bytes.ToHexString());
        }

        [Fact]
        public void StreamsBecomeBytesFromTheirPositionAndTextFromTheStart()
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("abcdef"));

            stream.Position = 2;
            Assert.Equal(Encoding.ASCII.GetBytes("cdef"), StreamConverter.ToBytes(stream));
            stream.Position = 4;
            Assert.Equal(Encoding.ASCII.GetBytes("ef"), StreamConverter.ToByteList(stream));
            // Whatever position the previous read left, ToString yields all six characters,
            // because it reads from the start.
            Assert.Equal("abcdef", StreamConverter.ToString(stream));
        }
    }
}
