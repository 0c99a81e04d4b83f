/*
 * Command-line demo of one transfer round. It signs OLD, diffs NEW against that signature and
 * prints the size checks the synchronizer configuration applies. It then rebuilds NEW from OLD
 * plus the delta into OUT. The exit code is 0 when OUT is written, 1 when a step throws and 2 when
 * the argument count is wrong.
 */
using System;
using System.IO;
using MelneVel.DornevioFile;

namespace MelneVel.Example
{
    /// <summary>
    /// Rebuilds NEW from OLD and a delta, the way two ends of a transfer would.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- OLD NEW OUT");
                return 2;
            }

            try
            {
                var oldFile = new BraberiaFile(args[0]);
                var newFile = new BraberiaFile(args[1]);
                // A key with no registered configuration gets a default configuration back, so
                // this needs no setup beforehand.
                var config = RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.Synchronizer);
                Console.WriteLine("NEW requires rsync: {0}", config.RequiresRsync(newFile));

                var signature = MelneVel.ComputeSignature(oldFile);
                var delta = MelneVel.ComputeDelta(signature, newFile);
                Console.WriteLine("signature: {0} bytes, needs chunking: {1}", signature.Size, config.NeedsChunking(signature));
                Console.WriteLine("delta: {0} bytes, needs chunking: {1}", delta.Size, config.NeedsChunking(delta));
                // Weighs the delta's size against NEW's byte length to decide whether sending the
                // delta pays off.
                Console.WriteLine("delta requires rsync: {0}", config.RequiresRsync(newFile.lenght, delta));

                using (var rebuilt = MelneVel.GetChangesFrom(oldFile, delta))
                using (var output = File.Create(args[2]))
                {
                    rebuilt.CopyTo(output);
                }
                Console.WriteLine("rebuilt {0}", args[2]);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
