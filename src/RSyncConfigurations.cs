/*
 * Keeps one process-wide registry of rsync configurations by string key, with enum keys stored
 * under their names. Adding under an existing key replaces the entry, and asking for an absent key
 * gives a fresh default configuration instead of null.
 */
using System.Collections.Generic;

namespace MelneVel
{
    public class RSyncConfigurations
    {
        private static RSyncConfigurations _Instance = new RSyncConfigurations();
        private static object _SyncRoot = new object();
        public static RSyncConfigurations Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SyncRoot)
                    {
                        if (_Instance == null)
                            _Instance = new RSyncConfigurations();
                    }
                }

                return _Instance;
            }
        }

        private Dictionary<string, IRSyncConfiguration> _Configurations = new Dictionary<string, IRSyncConfiguration>();

        private RSyncConfigurations() { }

        public void AddConfig(string key, IRSyncConfiguration config)
        {
            if (!_Configurations.ContainsKey(key))
                _Configurations.Add(key, config);
            else
                _Configurations[key] = config;
        }
        public void AddConfig(RSyncConfigurationKeys key, IRSyncConfiguration config)
        {
            // For example, RSyncConfigurationKeys.Synchronizer is stored under "Synchronizer", so
            // the string and enum overloads reach the same entry.
            var s = key.ToString();
            if (!_Configurations.ContainsKey(s))
                _Configurations.Add(s, config);
            else
                _Configurations[s] = config;
        }

        public IRSyncConfiguration GetConfig(string key)
        {
            if (_Configurations.ContainsKey(key))
                return _Configurations[key];

            // The fallback is built anew and not stored, so settings changed on it are lost and
            // the next call gives another default with IsDefault true.
            return RSyncConfiguration.GetDefault();
        }
        public IRSyncConfiguration GetConfig(RSyncConfigurationKeys key)
        {
            var s = key.ToString();
            if (_Configurations.ContainsKey(s))
                return _Configurations[s];

            return RSyncConfiguration.GetDefault();
        }
    }
}
