/*
 * Holds the configured persistence providers and admits only PersistenceProvider instances, so the
 * typed indexer can cast without checking.
 */
namespace DbDoc.Provider.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Configuration.Provider;

    public class PersistenceProviderCollection : ProviderCollection
    {
        public override void Add(ProviderBase provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("The provider parameter cannot be null.");
            }
            if (!(provider is PersistenceProvider))
            {
                throw new ArgumentException("The provider parameter must be of type Persistence.");
            }
            base.Add(provider);
        }

        /// <summary>
        /// Returns null for an unknown name, since the base lookup yields null and the cast passes
        /// null through.
        /// </summary>
        public new PersistenceProvider this[string name]
        {
            get
            {
                return (PersistenceProvider)base[name];
            }
        }

        /// <summary>
        /// The typed array is accepted by the base ProviderBase[] parameter through array
        /// covariance.
        /// </summary>
        public void CopyTo(PersistenceProvider[] array, int index)
        {
            base.CopyTo(array, index);
        }
    }
}
