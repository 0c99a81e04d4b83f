/*
 * Computes rsync signatures of old content, deltas of new content against a signature, and the
 * rebuilt new content from old content plus a delta, all through librsync.net. The usual flow is
 * signature from the old data, then delta from that signature and the new data, then
 * GetChangesFrom on the old data with that delta. Each step accepts a stream, a BraberiaFile, a
 * path on the real disk or through an IFileSystem, an ASCII-encoded string, or a byte array.
 * Signatures and deltas are drained into byte arrays, while rebuilt content comes back as the
 * library's stream.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using MelneVel.DornevioFile;
using librsync.net;

namespace MelneVel
{
    public static class MelneVel
    {
        /// <summary>
        /// Default settings, repeated in every one-argument signature overload below: Blake2 strong
        /// sums of 32 bytes over blocks of 2048 bytes, so changing the defaults means changing each
        /// copy.
        /// </summary>
        public static BraberiaFileSignature ComputeSignature(Stream stream)
        {
            var settings = new SignatureJobSettings
                           {
                               MagicNumber = MagicNumber.Blake2Signature,
                               BlockLength = 2048,
                               StrongSumLength = 32
                           };

            return ComputeSignature(stream, settings);
        }
        /// <summary>
        /// The caller's stream is left open; the library's signature stream is drained into bytes
        /// by the BraberiaFileSignature constructor, and any failure is rethrown as a plain
        /// Exception that carries only the original message.
        /// </summary>
        public static BraberiaFileSignature ComputeSignature(Stream stream, SignatureJobSettings settings)
        {
            try
            {
                return new BraberiaFileSignature(Librsync.ComputeSignature(stream, settings));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static BraberiaFileSignature ComputeSignature(BraberiaFile file)
        {
            var settings = new SignatureJobSettings
            {
                MagicNumber = MagicNumber.Blake2Signature,
                BlockLength = 2048,
                StrongSumLength = 32
            };

            return ComputeSignature(file, settings);
        }
        /// <summary>
        /// Building the signature inside try drains its bytes before finally disposes the freshly
        /// opened stream; a BraberiaFile whose path stayed empty fails on opening and surfaces as a
        /// plain Exception.
        /// </summary>
        public static BraberiaFileSignature ComputeSignature(BraberiaFile file, SignatureJobSettings settings)
        {
            Stream stream = null;

            try
            {
                stream = file.GetStream();

                return new BraberiaFileSignature(Librsync.ComputeSignature(stream, settings));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        public static BraberiaFileSignature ComputeSignatureFromPath(string filePath)
        {
            var settings = new SignatureJobSettings
            {
                MagicNumber = MagicNumber.Blake2Signature,
                BlockLength = 2048,
                StrongSumLength = 32
            };

            return ComputeSignatureFromPath(filePath, settings);
        }
        /// <summary>
        /// Opens the path directly on the real disk, ignoring any IFileSystem; a failure already
        /// rewrapped by ComputeSignature is wrapped again here, still keeping the message.
        /// </summary>
        public static BraberiaFileSignature ComputeSignatureFromPath(string filePath, SignatureJobSettings settings)
        {
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                return ComputeSignature(fileStream, settings);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Dispose();
            }
        }
        public static BraberiaFileSignature ComputeSignatureFromPath(string filePath, IFileSystem fileSystem)
        {
            var settings = new SignatureJobSettings
            {
                MagicNumber = MagicNumber.Blake2Signature,
                BlockLength = 2048,
                StrongSumLength = 32
            };

            return ComputeSignatureFromPath(filePath, fileSystem, settings);
        }
        /// <summary>
        /// Same as the path overload above but opens through the given file system, so an in-memory
        /// one can be supplied.
        /// </summary>
        public static BraberiaFileSignature ComputeSignatureFromPath(string filePath, IFileSystem fileSystem, SignatureJobSettings settings)
        {
            Stream stream = null;

            try
            {
                stream = fileSystem.File.OpenRead(filePath);

                return ComputeSignature(stream, settings);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        public static BraberiaFileSignature ComputeSignatureFromString(String text)
        {
            var settings = new SignatureJobSettings
                           {
                               MagicNumber = MagicNumber.Blake2Signature,
                               BlockLength = 2048,
                               StrongSumLength = 32
                           };

            return ComputeSignatureFromString(text, settings);
        }
        /// <summary>
        /// ASCII encoding turns each character above 127 into '?', so texts differing only in such
        /// characters give the same signature.
        /// </summary>
        public static BraberiaFileSignature ComputeSignatureFromString(String text, SignatureJobSettings settings)
        {
            MemoryStream stream = null;

            try
            {
                stream = new MemoryStream(Encoding.ASCII.GetBytes(text));

                return ComputeSignature(stream, settings);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        public static BraberiaFileSignature ComputeSignatureFromBytes(byte[] bytes)
        {
            var settings = new SignatureJobSettings
                           {
                               MagicNumber = MagicNumber.Blake2Signature,
                               BlockLength = 2048,
                               StrongSumLength = 32
                           };

            return ComputeSignatureFromBytes(bytes, settings);
        }
        /// <summary>
        /// The memory stream wraps the array without copying and is disposed once the signature
        /// bytes have been read.
        /// </summary>
        public static BraberiaFileSignature ComputeSignatureFromBytes(byte[] bytes, SignatureJobSettings settings)
        {
            MemoryStream stream = null;

            try
            {
                stream = new MemoryStream(bytes);

                return ComputeSignature(stream, settings);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// The signature bytes are wrapped in a memory stream as the library's signature input;
        /// newStream stays open, and exceptions pass through unwrapped, unlike the path, string and
        /// bytes overloads.
        /// </summary>
        public static BraberiaFileDelta ComputeDelta(BraberiaFileSignature signature, Stream newStream)
        {
            return new BraberiaFileDelta(Librsync.ComputeDelta(new MemoryStream(signature.Signature), newStream));
        }
        public static BraberiaFileDelta ComputeDelta(BraberiaFileSignature signature, BraberiaFile newFile)
        {
            // The using block ends only after the BraberiaFileDelta constructor has drained the
            // delta, so the file stream stays open for the whole computation.
            using (var stream = newFile.GetStream())
            {
                return new BraberiaFileDelta(Librsync.ComputeDelta(new MemoryStream(signature.Signature), stream));
            }
        }

        /// <summary>
        /// Opens the new file on the real disk rather than through an IFileSystem, and rewraps any
        /// failure as a plain Exception with the original message.
        /// </summary>
        public static BraberiaFileDelta ComputeDeltaFromPath(BraberiaFileSignature signature, String newFilePath)
        {
            MemoryStream encodedOldFileStream = new MemoryStream(signature.Signature);
            FileStream newFileStream = null;

            try
            {
                newFileStream = new FileStream(newFilePath, FileMode.Open, FileAccess.Read);
                return new BraberiaFileDelta(Librsync.ComputeDelta(encodedOldFileStream, newFileStream));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (newFileStream != null)
                    newFileStream.Dispose();
            }
        }
        /// <summary>
        /// Same as the overload above but opens the new file through the given file system.
        /// </summary>
        public static BraberiaFileDelta ComputeDeltaFromPath(BraberiaFileSignature signature, String newFilePath, IFileSystem fileSystem)
        {
            var encodedOldFileStream = new MemoryStream(signature.Signature);
            Stream newFileStream = null;

            try
            {
                newFileStream = fileSystem.File.OpenRead(newFilePath);

                return new BraberiaFileDelta(Librsync.ComputeDelta(encodedOldFileStream, newFileStream));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (newFileStream != null)
                    newFileStream.Dispose();
            }
        }

        /// <summary>
        /// Encodes with ASCII like ComputeSignatureFromString, so a signature from that method and
        /// a delta from this one work on the same byte form.
        /// </summary>
        public static BraberiaFileDelta ComputeDeltaFromString(BraberiaFileSignature signature, String newText)
        {
            var encodedOldFileStream = new MemoryStream(signature.Signature);
            MemoryStream newFileStream = null;

            try
            {
                newFileStream = new MemoryStream(Encoding.ASCII.GetBytes(newText));

                return new BraberiaFileDelta(Librsync.ComputeDelta(encodedOldFileStream, newFileStream));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (newFileStream != null)
                    newFileStream.Dispose();
            }
        }
        public static BraberiaFileDelta ComputeDeltaFromBytes(BraberiaFileSignature signature, byte[] newBytes)
        {
            var encodedOldFileStream = new MemoryStream(signature.Signature);
            MemoryStream newFileStream = null;

            try
            {
                newFileStream = new MemoryStream(newBytes);

                return new BraberiaFileDelta(Librsync.ComputeDelta(encodedOldFileStream, newFileStream));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (newFileStream != null)
                    newFileStream.Dispose();
            }
        }


        /// <summary>
        /// Applies the delta to the original data and returns the library's result stream as is,
        /// without copying it into memory or disposing originalStream; exceptions pass through
        /// unwrapped.
        /// </summary>
        public static Stream GetChangesFrom(Stream originalStream, BraberiaFileDelta delta)
        {
            var deltaStream = new MemoryStream(delta.Delta);
            return Librsync.ApplyDelta(originalStream, deltaStream);
        }
        /// <summary>
        /// The stream opened by GetStream goes straight to the library; failures raised during this
        /// call, including from opening the file, come back as a plain Exception with the original
        /// message.
        /// </summary>
        public static Stream GetChangesFrom(BraberiaFile originalFile, BraberiaFileDelta delta)
        {
            var deltaStream = new MemoryStream(delta.Delta);

            try
            {
                return Librsync.ApplyDelta(originalFile.GetStream(), deltaStream);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Opens the original file read-only on the real disk rather than through an IFileSystem.
        /// </summary>
        public static Stream GetChangesFromPath(String originalFilePath, BraberiaFileDelta delta)
        {
            var deltaStream = new MemoryStream(delta.Delta);

            try
            {
                return Librsync.ApplyDelta(new FileStream(originalFilePath, FileMode.Open, FileAccess.Read), deltaStream);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Same as the overload above but opens the original file through the given file system.
        /// </summary>
        public static Stream GetChangesFromPath(String originalFilePath, BraberiaFileDelta delta, IFileSystem fileSystem)
        {
            var deltaStream = new MemoryStream(delta.Delta);

            try
            {
                return Librsync.ApplyDelta(fileSystem.File.OpenRead(originalFilePath), deltaStream);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The original text is ASCII-encoded, matching how ComputeSignatureFromString and
        /// ComputeDeltaFromString encode text.
        /// </summary>
        public static Stream GetChangesFromString(String originalText, BraberiaFileDelta delta)
        {
            var deltaStream = new MemoryStream(delta.Delta);

            try
            {
                return Librsync.ApplyDelta(new MemoryStream(Encoding.ASCII.GetBytes(originalText)), deltaStream);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// The memory stream wraps originalBytes without copying them.
        /// </summary>
        public static Stream GetChangesFromBytes(byte[] originalBytes, BraberiaFileDelta delta)
        {
            var deltaStream = new MemoryStream(delta.Delta);

            try
            {
                return Librsync.ApplyDelta(new MemoryStream(originalBytes), deltaStream);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
