/*
 * Implements the rsync decision rules with settable limits whose defaults are: enabled, no minimum
 * size, a 10000000-byte chunk threshold, a 100 percent change limit and no excluded extensions.
 * The file system is used only to read file extensions.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using MelneVel.DornevioFile;

namespace MelneVel
{
    public class RSyncConfiguration : IRSyncConfiguration
    {
        private readonly IFileSystem _FileSystem;

        /// <summary>
        /// Set only by GetDefault, so it is true just for configurations made there.
        /// </summary>
        public bool IsDefault { get; private set; }

        public bool IsRsyncEnabled { get; set; } = true;
        /// <summary>
        /// Zero, the default, turns the minimum-size check off.
        /// </summary>
        public long MinFileSize { get; set; }
        public int TransitionChunkSize { get; set; } = 10000000;
        public double MaxFileChangePercentage { get; set; } = 100.0d;
        public List<string> FileExtensionExclusions { get; set; } = new List<string>();

        public RSyncConfiguration()
        {
            _FileSystem = new FileSystem();
        }
        public RSyncConfiguration(IFileSystem fileSystem)
        {
            _FileSystem = fileSystem;
        }

        public bool RequiresRsync(BraberiaFile file)
        {
            return RequiresRsync(file.GetPath(), file.lenght);
        }
        public bool RequiresRsync(string filePath, long fileSize)
        {
            if (!IsRsyncEnabled)
                return false;

            // A file length of -1 from BraberiaFile is below any positive minimum, so it returns
            // false.
            if (MinFileSize != 0 && fileSize < MinFileSize)
                return false;

            // Extensions are compared without leading dots and case-sensitively, so exclusion
            // "txt" or ".txt" matches "a.txt" but "TXT" does not; a file with no extension matches
            // only an exclusion that is empty or all dots.
            var fileExt = _FileSystem.Path.GetExtension(filePath);
            return !FileExtensionExclusions.Any(e =>
            {
                var excludedExt = e.TrimStart('.');
                var currentExt = fileExt.TrimStart('.');
                return excludedExt == currentExt;
            });
        }

        public bool RequiresRsync(long fileSize, BraberiaFileDelta delta)
        {
            if (!IsRsyncEnabled)
                return false;

            // An empty delta returns false before the division; a zero fileSize with a non-empty
            // delta divides to positive infinity, which fails any finite limit.
            if (delta.Size == 0)
                return false;

            // The delta's size as a percentage of the file's size; for example, a 1000-byte file
            // with a 50-byte delta gives 5, which passes the default limit of 100.
            return ((double)delta.Size / fileSize * 100.0d) <= MaxFileChangePercentage;
        }

        public bool NeedsChunking(BraberiaFileSignature signature)
        {
            // Strictly greater: with the default, a signature of exactly 10000000 bytes is not
            // chunked.
            return signature.Size > TransitionChunkSize;
        }
        public bool NeedsChunking(BraberiaFileDelta delta)
        {
            return delta.Size > TransitionChunkSize;
        }

        /// <summary>
        /// A new instance on each call, so changes made to one default never reach another.
        /// </summary>
        public static RSyncConfiguration GetDefault()
        {
            return new RSyncConfiguration { IsDefault = true };
        }
    }
}
