/*
 * Builds the persistence providers once from the "PersistenceProvider" configuration section and
 * exposes a process-wide default. The static constructor calls Initialize on first use of the
 * class. Initialize instantiates every configured entry into a collection, makes that collection
 * read-only, and looks up the default by name. SetDefaultProvider can later switch the default to
 * another instance already in that collection.
 */
namespace DbDoc.Provider.Persistence
{
    using System;
    using System.Configuration;
    using System.Configuration.Provider;
    using System.Web.Configuration;

    public class PersistenceProviderManager
    {
        private static bool isInitialized = false;
        private static Exception initializationException;

        private static object initializationLock = new object();

        public static PersistenceProvider Provider
        {
            get
            {
                return defaultProvider;
            }
        }

        private static PersistenceProvider defaultProvider;
        private static PersistenceProviderCollection providerCollection;

        static PersistenceProviderManager()
        {
            Initialize();
        }

        private static void Initialize()
        {
            try
            {
                // Get the configuration section.
                var config = (PersistenceProviderConfiguration)ConfigurationManager.GetSection("PersistenceProvider");
                if (config.DefaultProvider == null || config.Providers == null || config.Providers.Count < 1)
                {
                    throw new ProviderException("You must specify a valid default provider.");
                }

                providerCollection = new PersistenceProviderCollection();
                // Each entry is created from its type name, initialized with its settings and
                // added through the collection's Add, which rejects types not derived from
                // PersistenceProvider.
                ProvidersHelper.InstantiateProviders(config.Providers, providerCollection, typeof(PersistenceProvider));

                // Set the read-only property to true for ProviderCollection.
                // Users cannot add or remove providers once it is read-only.
                providerCollection.SetReadOnly();

                // Set the default provider.
                defaultProvider = providerCollection[config.DefaultProvider];
                // The indexer returns null when no entry has the configured default name, and the
                // exception then points at the file and line of the defaultProvider attribute.
                if (defaultProvider == null)
                {
                    throw new ConfigurationErrorsException(
                        "You must specify a default provider for the feature.",
                        config.ElementInformation.Properties["defaultProvider"].Source,
                        config.ElementInformation.Properties["defaultProvider"].LineNumber);
                }
            }
            catch (Exception ex)
            {
                // Because this runs inside the static constructor, a rethrown error reaches
                // callers as a TypeInitializationException, and the class stays unusable for the
                // rest of the application domain.
                initializationException = ex;
                isInitialized = false;
                throw ex;
            }

            isInitialized = true;
        }

        /// <summary>
        /// Makes the given provider, when it is a configured one, the one that Provider returns.
        /// </summary>
        public static void SetDefaultProvider(PersistenceProvider provider)
        {
            var config = (PersistenceProviderConfiguration)ConfigurationManager.GetSection("PersistenceProvider");
            if (config.DefaultProvider == null || config.Providers == null || config.Providers.Count < 1)
            {
                throw new ProviderException("You must specify a valid default provider.");
            }

            foreach (ProviderSettings p in config.Providers)
            {
                // Matching uses ProviderBase.Name, the name from configuration, and the default
                // becomes the collection's instance with that name rather than the argument
                // itself; with no match the default is left unchanged.
                if (p.Name == ((ProviderBase)provider).Name)
                {
                    defaultProvider = providerCollection[p.Name];
                    break;
                }
            }
        }

        public static PersistenceProviderCollection Providers
        {
            get { return providerCollection; }
        }
    }
}
