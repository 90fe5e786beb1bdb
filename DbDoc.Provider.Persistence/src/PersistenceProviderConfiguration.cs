/*
 * Maps the "PersistenceProvider" configuration section to two values: a defaultProvider attribute
 * naming which entry to use, and a providers collection whose entries each give a provider name,
 * type and settings. The attribute falls back to "SqlProvider" and rejects an empty string.
 */
namespace DbDoc.Provider.Persistence
{
    using System.Configuration;

    public class PersistenceProviderConfiguration : ConfigurationSection
    {
        [StringValidator(MinLength = 1)]
        [ConfigurationProperty("defaultProvider", DefaultValue = "SqlProvider")]
        public string DefaultProvider
        {
            get
            {
                return (string)this["defaultProvider"];
            }
            set
            {
                this["defaultProvider"] = value;
            }
        }

        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)this["providers"];
            }
        }
    }
}
