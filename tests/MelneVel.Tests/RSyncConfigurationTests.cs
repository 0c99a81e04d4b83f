/*
 * Pins the rules of RSyncConfiguration: when a file qualifies for delta transfer, when a computed
 * delta is worth sending and when a signature or delta must be chunked. It also checks how the
 * shared registry keys and replaces configurations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelneVel.DornevioFile;
using Xunit;

namespace MelneVel.Tests
{
    public class RSyncConfigurationTests
    {
        [Fact]
        public void FileGoesByDeltaUnlessDisabledTooSmallOrExcluded()
        {
            var config = new RSyncConfiguration { MinFileSize = 10, FileExtensionExclusions = new List<string> { ".zip", "txt" } };

            // MinFileSize is inclusive: 10 bytes qualifies, 9 does not.
            Assert.True(config.RequiresRsync("a.bin", 10));
            Assert.False(config.RequiresRsync("a.bin", 9));
            Assert.False(config.RequiresRsync("a.zip", 100));
            // Exclusions match an extension given with or without its dot, but case-sensitively,
            // so a.TXT still qualifies.
            Assert.False(config.RequiresRsync("a.txt", 100));
            Assert.True(config.RequiresRsync("a.TXT", 100));
            Assert.True(RSyncConfiguration.GetDefault().RequiresRsync("a.txt", 0));
            config.IsRsyncEnabled = false;
            Assert.False(config.RequiresRsync("a.bin", 100));

            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[20]);
                config.IsRsyncEnabled = true;
                Assert.True(config.RequiresRsync(new BraberiaFile(path)));
                config.MinFileSize = 21;
                Assert.False(config.RequiresRsync(new BraberiaFile(path)));
                // A missing file does not qualify even with the smallest positive MinFileSize.
                Assert.False(new RSyncConfiguration { MinFileSize = 1 }.RequiresRsync(new BraberiaFile(path + ".missing")));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DeltaIsSentWhenEnabledNotEmptyAndWithinTheChangePercentage()
        {
            var config = new RSyncConfiguration();

            Assert.True(config.RequiresRsync(1000000, new BraberiaFileDelta(new byte[100])));
            // Under the default settings, a delta as large as the file itself still counts as
            // worth sending, but one 20% larger does not.
            Assert.True(config.RequiresRsync(1000, new BraberiaFileDelta(new byte[1000])));
            Assert.False(config.RequiresRsync(1000, new BraberiaFileDelta(new byte[1200])));
            Assert.False(config.RequiresRsync(1000, new BraberiaFileDelta()));
            config.MaxFileChangePercentage = 10;
            Assert.True(config.RequiresRsync(1000, new BraberiaFileDelta(new byte[100])));
            // With MaxFileChangePercentage at 10 on a 1000-byte file, 100 bytes is exactly 10% and
            // passes, while 101 bytes is 10.1% and fails, so the limit is inclusive.
            Assert.False(config.RequiresRsync(1000, new BraberiaFileDelta(new byte[101])));
            config.IsRsyncEnabled = false;
            Assert.False(config.RequiresRsync(1000, new BraberiaFileDelta(new byte[100])));
        }

        [Fact]
        public void SignatureAndDeltaAreChunkedAboveTheTransitionChunkSize()
        {
            var config = new RSyncConfiguration { TransitionChunkSize = 4 };

            Assert.False(config.NeedsChunking(new BraberiaFileSignature(new byte[4])));
            // Chunking starts only above TransitionChunkSize: with a limit of 4, 4 bytes stay
            // whole and 5 bytes are chunked.
            Assert.True(config.NeedsChunking(new BraberiaFileSignature(new byte[5])));
            Assert.False(config.NeedsChunking(new BraberiaFileDelta(new byte[4])));
            Assert.True(config.NeedsChunking(new BraberiaFileDelta(new byte[5])));
        }

        [Fact]
        public void RegistryKeepsOneEntryPerKeyAndFallsBackToTheDefault()
        {
            var registry = RSyncConfigurations.Instance;
            var first = new RSyncConfiguration();
            var second = new RSyncConfiguration();

            registry.AddConfig(RSyncConfigurationKeys.Synchronizer, first);
            // The Synchronizer key constant and the string "Synchronizer" name the same entry, and
            // a second AddConfig replaces the first.
            Assert.Same(first, registry.GetConfig("Synchronizer"));
            registry.AddConfig("Synchronizer", second);
            Assert.Same(second, registry.GetConfig(RSyncConfigurationKeys.Synchronizer));
            registry.AddConfig("other", first);
            Assert.Same(first, registry.GetConfig("other"));
            // An unknown key yields a configuration marked IsDefault. The registry is a singleton,
            // so these entries remain for the rest of the process.
            Assert.True(registry.GetConfig("unknown").IsDefault);
            Assert.False(second.IsDefault);
        }
    }
}
