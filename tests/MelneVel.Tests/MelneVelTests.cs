/*
 * Checks that every MelneVel entry point (stream, wrapped file, path, path with file system,
 * string) gives the same signature and delta as its byte-array form. It also checks that a small
 * edit yields a small delta that rebuilds the new content exactly, and that a missing file
 * surfaces as an exception of type Exception. The fixture holds 100,000 seeded random bytes and an
 * edited copy, both written to a per-test temporary folder.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using MelneVel.DornevioFile;
using librsync.net;
using Xunit;

namespace MelneVel.Tests
{
    public class MelneVelTests : IDisposable
    {
        /// <summary>
        /// Created for each test instance and deleted with its contents by Dispose.
        /// </summary>
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;
        private readonly byte[] _Old;
        private readonly byte[] _New;
        private readonly string _OldPath;
        private readonly string _NewPath;
        private readonly string _MissingPath;

        public MelneVelTests()
        {
            _Old = new byte[100000];
            // A fixed seed keeps the content, and so the delta size, the same on every run.
            new Random(1).NextBytes(_Old);
            // Ten bytes inserted and one changed: the delta should copy nearly all of the old content.
            _New = _Old.Take(30000).Concat(Enumerable.Repeat((byte)200, 10)).Concat(_Old.Skip(30000)).ToArray();
            // After the insertion, index 70000 holds what was old byte 69990, so this flip changes
            // content away from the inserted bytes.
            _New[70000] ^= 0xFF;

            _OldPath = Path.Combine(_Folder, "old.bin");
            _NewPath = Path.Combine(_Folder, "new.bin");
            _MissingPath = Path.Combine(_Folder, "missing.bin");
            File.WriteAllBytes(_OldPath, _Old);
            File.WriteAllBytes(_NewPath, _New);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void SignatureIsTheSameThroughEveryEntryPointAndFollowsGivenSettings()
        {
            // This uses the default settings, and the byte-array form is the reference the other
            // entry points are compared with.
            var expected = MelneVel.ComputeSignatureFromBytes(_Old).Signature;

            Assert.NotEmpty(expected);
            Assert.Equal(expected, MelneVel.ComputeSignature(new MemoryStream(_Old)).Signature);
            Assert.Equal(expected, MelneVel.ComputeSignature(new BraberiaFile(_OldPath)).Signature);
            Assert.Equal(expected, MelneVel.ComputeSignatureFromPath(_OldPath).Signature);
            Assert.Equal(expected, MelneVel.ComputeSignatureFromPath(_OldPath, new FileSystem()).Signature);
            Assert.Equal(MelneVel.ComputeSignatureFromBytes(Encoding.ASCII.GetBytes("some text")).Signature,
                         MelneVel.ComputeSignatureFromString("some text").Signature);

            var settings = new SignatureJobSettings { MagicNumber = MagicNumber.Blake2Signature, BlockLength = 512, StrongSumLength = 8 };
            var signature = MelneVel.ComputeSignatureFromBytes(_Old, settings);
            // A 512-byte block with 8-byte strong sums changes the signature, and the delta built
            // from it must still rebuild _New exactly.
            Assert.NotEqual(expected, signature.Signature);
            Assert.Equal(_New, StreamConverter.ToBytes(MelneVel.GetChangesFromBytes(_Old, MelneVel.ComputeDeltaFromBytes(signature, _New))));
        }

        [Fact]
        public void DeltaIsTheSameThroughEveryEntryPointAndFarSmallerThanTheNewContent()
        {
            var signature = MelneVel.ComputeSignatureFromBytes(_Old);
            var expected = MelneVel.ComputeDeltaFromBytes(signature, _New).Delta;

            // _New is 100,010 bytes long, so this allows a delta of 1 to 10,001 bytes.
            Assert.InRange(expected.Length, 1, _New.Length / 10);
            Assert.Equal(expected, MelneVel.ComputeDelta(signature, new MemoryStream(_New)).Delta);
            Assert.Equal(expected, MelneVel.ComputeDelta(signature, new BraberiaFile(_NewPath)).Delta);
            // The wrapped file's stream is released: nothing still holds the file open.
            new FileStream(_NewPath, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
            Assert.Equal(expected, MelneVel.ComputeDeltaFromPath(signature, _NewPath).Delta);
            Assert.Equal(expected, MelneVel.ComputeDeltaFromPath(signature, _NewPath, new FileSystem()).Delta);
            Assert.Equal(MelneVel.ComputeDeltaFromBytes(signature, Encoding.ASCII.GetBytes("some text")).Delta,
                         MelneVel.ComputeDeltaFromString(signature, "some text").Delta);
        }

        [Fact]
        public void RebuildGivesTheNewContentThroughEveryEntryPoint()
        {
            var delta = MelneVel.ComputeDeltaFromBytes(MelneVel.ComputeSignatureFromBytes(_Old), _New);

            Assert.Equal(_New, StreamConverter.ToBytes(MelneVel.GetChangesFromBytes(_Old, delta)));
            Assert.Equal(_New, StreamConverter.ToBytes(MelneVel.GetChangesFrom(new MemoryStream(_Old), delta)));
            Assert.Equal(_New, StreamConverter.ToBytes(MelneVel.GetChangesFrom(new BraberiaFile(_OldPath), delta)));
            using (var rebuilt = MelneVel.GetChangesFromPath(_OldPath, delta))
                Assert.Equal(_New, StreamConverter.ToBytes(rebuilt));
            using (var rebuilt = MelneVel.GetChangesFromPath(_OldPath, delta, new FileSystem()))
                Assert.Equal(_New, StreamConverter.ToBytes(rebuilt));

            var textDelta = MelneVel.ComputeDeltaFromString(MelneVel.ComputeSignatureFromString("old text"), "new text, longer");
            // The rebuilt text is longer than the original, so the delta has to carry literal
            // bytes beyond anything the old text holds.
            Assert.Equal("new text, longer", StreamConverter.ToString(MelneVel.GetChangesFromString("old text", textDelta)));
        }

        [Fact]
        public void AMissingFileSurfacesAsAPlainException()
        {
            var signature = MelneVel.ComputeSignatureFromBytes(_Old);
            var delta = MelneVel.ComputeDeltaFromBytes(signature, _New);
            var fileSystem = new FileSystem();

            // Assert.Throws matches the exact type, so each call must throw Exception itself, not
            // a subclass such as FileNotFoundException.
            Assert.Throws<Exception>(() => MelneVel.ComputeSignature(new BraberiaFile(_MissingPath)));
            Assert.Throws<Exception>(() => MelneVel.ComputeSignatureFromPath(_MissingPath));
            Assert.Throws<Exception>(() => MelneVel.ComputeSignatureFromPath(_MissingPath, fileSystem));
            Assert.Throws<Exception>(() => MelneVel.ComputeDeltaFromPath(signature, _MissingPath));
            Assert.Throws<Exception>(() => MelneVel.ComputeDeltaFromPath(signature, _MissingPath, fileSystem));
            Assert.Throws<Exception>(() => MelneVel.GetChangesFromPath(_MissingPath, delta));
            Assert.Throws<Exception>(() => MelneVel.GetChangesFromPath(_MissingPath, delta, fileSystem));
        }
    }
}
