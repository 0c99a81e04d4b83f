// Stand-in for librsync.net, which the package registry does not serve. It holds only the members
// that MelneVel calls, written from those callers: a signature of rolling and BLAKE2b block sums,
// a delta of copy and literal commands, and the rebuild that follows them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Konscious.Security.Cryptography;

namespace librsync.net
{
    public enum MagicNumber
    {
        Blake2Signature = 0x4D565332
    }

    public class SignatureJobSettings
    {
        public MagicNumber MagicNumber { get; set; }
        public int BlockLength { get; set; }
        public int StrongSumLength { get; set; }
    }

    /// <summary>
    /// Signature: magic, block length, strong sum length, input length, then a weak sum and a
    /// strong sum for each block. Delta: its magic, then literal and copy commands up to an end
    /// command.
    /// </summary>
    public static class Librsync
    {
        private const int _DeltaMagic = 0x4D564454;
        private const byte _EndCommand = 0;
        private const byte _LiteralCommand = 1;
        private const byte _CopyCommand = 2;

        public static Stream ComputeSignature(Stream input, SignatureJobSettings settings)
        {
            CheckSettings(settings.MagicNumber, settings.BlockLength, settings.StrongSumLength);

            var data = ReadAll(input);
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((int)settings.MagicNumber);
            writer.Write(settings.BlockLength);
            writer.Write(settings.StrongSumLength);
            // librsync's signature header holds only the magic, block length and strong sum
            // length, in big-endian order. This stub also writes the input length, and
            // BinaryWriter writes every field little-endian, so signatures from this stub and from
            // the library cannot be swapped for each other.
            writer.Write((long)data.Length);

            using (var hash = new HMACBlake2B(512))
            {
                for (var start = 0; start < data.Length; start += settings.BlockLength)
                {
                    var length = Math.Min(settings.BlockLength, data.Length - start);
                    uint s1, s2;
                    Sums(data, start, length, out s1, out s2);
                    writer.Write(WeakSum(s1, s2));
                    writer.Write(StrongSum(hash, data, start, length, settings.StrongSumLength));
                }
            }

            writer.Flush();
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// Rolls the weak sum over the new content one byte at a time and emits a copy wherever a
        /// block of the signature matches, literal bytes elsewhere.
        /// </summary>
        public static Stream ComputeDelta(Stream signature, Stream newFile)
        {
            var reader = new BinaryReader(new MemoryStream(ReadAll(signature)));
            var magic = (MagicNumber)reader.ReadInt32();
            var blockLength = reader.ReadInt32();
            var strongSumLength = reader.ReadInt32();
            var originalLength = reader.ReadInt64();
            CheckSettings(magic, blockLength, strongSumLength);

            var blockCount = (originalLength + blockLength - 1) / blockLength;
            if (originalLength < 0 || reader.BaseStream.Length - reader.BaseStream.Position != blockCount * (4 + strongSumLength))
                throw new InvalidDataException("The signature's blocks do not match its header.");

            var blocksByWeakSum = new Dictionary<uint, List<long>>();
            var strongSums = new byte[blockCount][];
            for (long block = 0; block < blockCount; block++)
            {
                var weak = reader.ReadUInt32();
                strongSums[block] = reader.ReadBytes(strongSumLength);

                List<long> blocks;
                if (!blocksByWeakSum.TryGetValue(weak, out blocks))
                    blocksByWeakSum.Add(weak, blocks = new List<long>());
                blocks.Add(block);
            }

            var data = ReadAll(newFile);
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            // librsync encodes delta commands with a range of opcodes whose operand widths vary
            // with the values. This stub writes one fixed command byte followed by fixed-width
            // operands, so its deltas are not in librsync's format.
            writer.Write(_DeltaMagic);

            long copyOffset = 0;
            var copyLength = 0;
            var literalStart = 0;
            var start = 0;
            var end = Math.Min(blockLength, data.Length);
            uint s1, s2;
            Sums(data, start, end - start, out s1, out s2);

            using (var hash = new HMACBlake2B(512))
            {
                while (start < data.Length)
                {
                    var length = end - start;
                    List<long> candidates;
                    if (blocksByWeakSum.TryGetValue(WeakSum(s1, s2), out candidates))
                    {
                        var strong = StrongSum(hash, data, start, length, strongSumLength);
                        var match = candidates.Where(b => Math.Min(blockLength, originalLength - b * blockLength) == length)
                                              .Where(b => strongSums[b].SequenceEqual(strong))
                                              .DefaultIfEmpty(-1)
                                              .First();
                        if (match >= 0)
                        {
                            if (literalStart < start)
                            {
                                WriteCopy(writer, copyOffset, copyLength);
                                copyLength = 0;
                                WriteLiteral(writer, data, literalStart, start - literalStart);
                            }

                            // A copy that carries on from the one before it joins it.
                            if (copyLength > 0 && copyOffset + copyLength == match * blockLength)
                            {
                                copyLength += length;
                            }
                            else
                            {
                                WriteCopy(writer, copyOffset, copyLength);
                                copyOffset = match * blockLength;
                                copyLength = length;
                            }

                            start = end;
                            literalStart = start;
                            end = Math.Min(start + blockLength, data.Length);
                            Sums(data, start, end - start, out s1, out s2);
                            continue;
                        }
                    }

                    // The window drops its first byte and, before the end, takes in the next one.
                    s1 -= data[start];
                    s2 -= (uint)length * data[start];
                    start++;
                    if (end < data.Length)
                    {
                        s1 += data[end];
                        s2 += s1;
                        end++;
                    }
                }
            }

            WriteCopy(writer, copyOffset, copyLength);
            if (literalStart < data.Length)
                WriteLiteral(writer, data, literalStart, data.Length - literalStart);
            writer.Write(_EndCommand);

            writer.Flush();
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// Follows the delta's commands, seeking the original for each copy.
        /// </summary>
        public static Stream ApplyDelta(Stream original, Stream delta)
        {
            var reader = new BinaryReader(delta);
            if (reader.ReadInt32() != _DeltaMagic)
                throw new InvalidDataException("The data is not a delta.");

            var output = new MemoryStream();
            var buffer = new byte[81920];
            for (var command = reader.ReadByte(); command != _EndCommand; command = reader.ReadByte())
            {
                if (command == _LiteralCommand)
                {
                    var length = reader.ReadInt32();
                    var bytes = reader.ReadBytes(length);
                    if (bytes.Length != length)
                        throw new EndOfStreamException("The delta ends inside a literal.");
                    output.Write(bytes, 0, length);
                }
                else if (command == _CopyCommand)
                {
                    original.Seek(reader.ReadInt64(), SeekOrigin.Begin);
                    for (var length = reader.ReadInt32(); length > 0;)
                    {
                        var read = original.Read(buffer, 0, Math.Min(buffer.Length, length));
                        if (read == 0)
                            throw new EndOfStreamException("The delta copies past the end of the original.");
                        output.Write(buffer, 0, read);
                        length -= read;
                    }
                }
                else
                {
                    throw new InvalidDataException("The delta holds an unknown command.");
                }
            }

            output.Position = 0;
            return output;
        }

        private static void CheckSettings(MagicNumber magic, int blockLength, int strongSumLength)
        {
            if (magic != MagicNumber.Blake2Signature)
                throw new InvalidDataException("The data is not a BLAKE2 signature.");
            if (blockLength < 1 || strongSumLength < 1 || strongSumLength > 64)
                throw new InvalidDataException("The block length or strong sum length is out of range.");
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void Sums(byte[] data, int start, int length, out uint s1, out uint s2)
        {
            s1 = 0;
            s2 = 0;
            for (var i = start; i < start + length; i++)
            {
                s1 += data[i];
                s2 += s1;
            }
        }

        private static uint WeakSum(uint s1, uint s2)
        {
            return (s1 & 0xFFFF) | (s2 << 16);
        }

        private static byte[] StrongSum(HMACBlake2B hash, byte[] data, int start, int length, int strongSumLength)
        {
            return hash.ComputeHash(data, start, length).Take(strongSumLength).ToArray();
        }

        private static void WriteCopy(BinaryWriter writer, long offset, int length)
        {
            if (length == 0)
                return;

            writer.Write(_CopyCommand);
            writer.Write(offset);
            writer.Write(length);
        }

        private static void WriteLiteral(BinaryWriter writer, byte[] data, int start, int length)
        {
            writer.Write(_LiteralCommand);
            writer.Write(length);
            writer.Write(data, start, length);
        }
    }
}
