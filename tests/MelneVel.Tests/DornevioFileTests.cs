/*
 * Exercises the file wrapper against a real temporary folder: reading, buffered and immediate
 * appends, saving text, bytes and streams, and what happens on a missing path. It also checks that
 * signature and delta objects concatenate appended parts, and that the two singleton caches
 * replace, find and remove entries by path.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using MelneVel.DornevioFile;
using Xunit;

namespace MelneVel.Tests
{
    public class DornevioFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with all its contents.
        /// </summary>
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void FileReadsAppendsAndSaves()
        {
            var path = Path.Combine(_Folder, "file.txt");
            File.WriteAllText(path, "a" + Environment.NewLine);
            var file = new BraberiaFile(path, new FileSystem());

            Assert.Equal(path, file.GetPath());
            file.Append("b");
            file.Appendline("c");
            // Append and Appendline only buffer. The file still holds just the first line until
            // Flush writes the buffered "b", "c" and a newline.
            Assert.Equal("a" + Environment.NewLine, file.GetText());
            file.Flush();
            // A second Flush must add nothing; a repeated "bc" line in the expected lines below
            // would show if it did.
            file.Flush();
            file.AppendAndApply("d");
            file.AppendAndApplyLine("e");
            // AppendAndApply writes at once, so the file now reads a, bc, de and a trailing
            // newline, and that trailing newline gives no empty fourth line.
            Assert.Equal(new[] { "a", "bc", "de" }, file.GetLines());
            Assert.Equal(File.ReadAllBytes(path), file.GetBytes());
            // lenght is the byte count of the current content.
            Assert.Equal(file.GetBytes().Length, file.lenght);
            using (var stream = file.GetStream())
                Assert.Equal(file.GetBytes(), StreamConverter.ToBytes(stream));

            Assert.True(file.Save("text"));
            Assert.Equal("text", file.GetText());
            Assert.True(file.Save(new byte[] { 0, 200 }));
            Assert.Equal(new byte[] { 0, 200 }, file.GetBytes());
            Assert.True(file.Save(new MemoryStream(Encoding.ASCII.GetBytes("stream"))));
            Assert.Equal("stream", file.GetText());
        }

        [Fact]
        public void AMissingFileKeepsAnEmptyPathAndRefusesToSave()
        {
            var path = Path.Combine(_Folder, "missing.txt");
            var file = new BraberiaFile(path);

            // A path that does not exist at construction is not kept. GetPath is empty, lenght is
            // -1, and both Save overloads return false without creating the file.
            Assert.Equal(string.Empty, file.GetPath());
            Assert.Equal(-1, file.lenght);
            Assert.False(file.Save("text"));
            Assert.False(file.Save(new byte[] { 1 }));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void SignatureAndDeltaAreRebuiltFromPartsAppendedInOrder()
        {
            var signature = new BraberiaFileSignature(new byte[] { 1, 2 });
            signature.Append(new byte[] { 3 });
            signature.Append(new MemoryStream(new byte[] { 4, 5 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, signature.Signature);
            Assert.Equal(5, signature.Size);

            var delta = new BraberiaFileDelta(new MemoryStream(new byte[] { 1 }));
            delta.Append(new MemoryStream(new byte[] { 2, 3 }));
            delta.Append(new byte[] { 4 });
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, delta.Delta);
            Assert.Equal(4, delta.Size);
        }

        [Fact]
        public void CachesAddReplaceFindAndRemoveByPath()
        {
            var path = Path.Combine(_Folder, "cached");
            // This cache is a process-wide singleton, so the entry is removed again at the end and
            // other users of the same instance see nothing left over.
            var signatures = BraberiaFileSignatureCache.Instance;
            var first = new BraberiaFileSignature(new byte[] { 1 });
            var second = new BraberiaFileSignature(new byte[] { 2 });

            Assert.Null(signatures.GetSignature(path));
            signatures.AddToCache(path, first);
            // Adding under a path that is already cached replaces the earlier entry rather than
            // failing.
            signatures.AddToCache(path, second);
            Assert.Same(second, signatures.GetSignature(path));
            Assert.True(signatures.Contains(path));
            signatures.RemoveFromCache(path);
            Assert.False(signatures.Contains(path));
            Assert.Null(signatures.GetSignature(path));

            var deltas = BraberiaFileDeltaCache.Instance;
            var delta = new BraberiaFileDelta(new byte[] { 1 });
            var newer = new BraberiaFileDelta(new byte[] { 2 });

            Assert.Null(deltas.GetDelta(path));
            deltas.AddToCache(path, delta);
            deltas.AddToCache(path, newer);
            Assert.Same(newer, deltas.GetDelta(path));
            Assert.True(deltas.Contains(path));
            deltas.RemoveFromCache(path);
            Assert.False(deltas.Contains(path));
            Assert.Null(deltas.GetDelta(path));
        }
    }
}
