/*
 * Keeps one process-wide map from path to the latest signature, with every access serialized by
 * locking the dictionary. Adding under an existing path replaces its signature, and a lookup of an
 * absent path gives null rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelneVel.DornevioFile
{
    public class BraberiaFileSignatureCache
    {
        private static BraberiaFileSignatureCache _Instance = new BraberiaFileSignatureCache();
        private static object _SyncRoot = new object();
        public static BraberiaFileSignatureCache Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SyncRoot)
                    {
                        if (_Instance == null)
                            _Instance = new BraberiaFileSignatureCache();
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Keys use the default ordinal string comparison exactly as given, so two spellings of one
        /// file are separate entries.
        /// </summary>
        private Dictionary<string, BraberiaFileSignature> _Signatures = new Dictionary<string, BraberiaFileSignature>();

        private BraberiaFileSignatureCache() { }

        public void AddToCache(string path, BraberiaFileSignature signature)
        {
            lock (_Signatures)
            {
                if (!_Signatures.Keys.Contains(path))
                    _Signatures.Add(path, signature);
                else
                    _Signatures[path] = signature;
            }
        }
        public void RemoveFromCache(string path)
        {
            lock (_Signatures)
            {
                // Removing an absent path does nothing.
                if (_Signatures.Keys.Contains(path))
                    _Signatures.Remove(path);
            }
        }

        public BraberiaFileSignature GetSignature(string path)
        {
            lock (_Signatures)
            {
                // Returns the stored object itself, so parts appended to it later are seen by
                // every reader of this path.
                if (_Signatures.Keys.Contains(path))
                    return _Signatures[path];

                return null;
            }
        }

        public bool Contains(string path)
        {
            lock (_Signatures)
            {
                return _Signatures.Keys.Contains(path);
            }
        }
    }
}
