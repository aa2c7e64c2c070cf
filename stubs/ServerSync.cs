// Stand-in for ServerSync, the library that Valheim plugins compile in to sync their config from
// the server to its clients. There is no network here: a value that arrives is set on Value.
using System;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public ConfigSync(string name)
        {
        }

        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }

        // What the server granted this client; the server is its own admin.
        public bool IsAdminOnServer { get; set; }

        public bool IsAdmin => (ZNet.instance != null && ZNet.instance.IsServer()) || IsAdminOnServer;

        // Locking keeps clients from editing synced entries; no client edits them here.
        public void AddLockingConfigEntry(ConfigEntry<bool> lockingConfig)
        {
        }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
            => new SyncedConfigEntry<T>();
    }

    public class SyncedConfigEntry<T>
    {
        public bool SynchronizedConfig { get; set; } = true;
    }

    public class CustomSyncedValue<T>
    {
        private T value;

        public CustomSyncedValue(ConfigSync configSync, string identifier)
        {
        }

        public event Action ValueChanged;

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                ValueChanged?.Invoke();
            }
        }

        public void AssignLocalValue(T value) => Value = value;
    }
}
