/*
 * Keeps one process-wide map from path to the latest delta, with every access serialized by
 * locking the dictionary. Adding under an existing path replaces its delta, and a lookup of an
 * absent path gives null rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelneVel.DornevioFile
{
    public class BraberiaFileDeltaCache
    {
        private static BraberiaFileDeltaCache _Instance = new BraberiaFileDeltaCache();
        private static object _SyncRoot = new object();
        public static BraberiaFileDeltaCache Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SyncRoot)
                    {
                        if (_Instance == null)
                            _Instance = new BraberiaFileDeltaCache();
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Keys use the default ordinal string comparison exactly as given, so two spellings of one
        /// file are separate entries.
        /// </summary>
        private Dictionary<string, BraberiaFileDelta> _Deltas = new Dictionary<string, BraberiaFileDelta>();

        private BraberiaFileDeltaCache() { }

        public void AddToCache(string path, BraberiaFileDelta delta)
        {
            lock (_Deltas)
            {
                if (!_Deltas.Keys.Contains(path))
                    _Deltas.Add(path, delta);
                else
                    _Deltas[path] = delta;
            }
        }
        public void RemoveFromCache(string path)
        {
            lock (_Deltas)
            {
                // Removing an absent path does nothing.
                if (_Deltas.Keys.Contains(path))
                    _Deltas.Remove(path);
            }
        }

        public BraberiaFileDelta GetDelta(string path)
        {
            lock (_Deltas)
            {
                // Returns the stored object itself, so parts appended to it later are seen by
                // every reader of this path.
                if (_Deltas.Keys.Contains(path))
                    return _Deltas[path];

                return null;
            }
        }

        public bool Contains(string path)
        {
            lock (_Deltas)
            {
                return _Deltas.Keys.Contains(path);
            }
        }
    }
}
