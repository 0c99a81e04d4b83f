/*
 * Declares the settings and checks that decide whether rsync is used for a file or delta, and
 * whether a signature or delta should be split.
 */
using System.Collections.Generic;
using MelneVel.DornevioFile;

namespace MelneVel
{
    public interface IRSyncConfiguration
    {
        bool IsDefault { get; }

        bool IsRsyncEnabled { get; set; }
        long MinFileSize { get; set; }
        int TransitionChunkSize { get; set; }
        double MaxFileChangePercentage { get; set; }
        List<string> FileExtensionExclusions { get; set; }

        bool RequiresRsync(BraberiaFile file);
        bool RequiresRsync(string filePath, long fileSize);

        /// <summary>
        /// Judges a computed delta against the file size, whereas the two overloads above decide
        /// before any delta exists.
        /// </summary>
        bool RequiresRsync(long fileSize, BraberiaFileDelta delta);
        bool NeedsChunking(BraberiaFileSignature signature);
        bool NeedsChunking(BraberiaFileDelta delta);
    }
}
