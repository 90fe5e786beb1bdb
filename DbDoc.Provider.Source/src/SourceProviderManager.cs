/*
 * Holds the process-wide source provider. The static constructor creates it once, on first use of
 * the class, by asking the factory for SqlSourceProvider.
 */
using System;

namespace DbDoc.Provider.Source
{
    public class SourceProviderManager
    {
        private static bool isInitialized;
        private static Exception initializationException;
        private static object initializationLock;
        private static SourceProvider defaultProvider;

        static SourceProviderManager()
        {
            isInitialized = false;
            initializationLock = new object();
            SourceProviderManager.Initialize();
        }

        private static void Initialize()
        {
            try
            {
                // A failure here escapes the static constructor, so the runtime wraps it in
                // TypeInitializationException and every later use of this class throws again.
                defaultProvider = SourceProviderFactory.Create("SqlSourceProvider");
                if (defaultProvider == null)
                {
                    throw new ApplicationException("Source Provider, for the database which needs to be documented is not configured.");
                }
            }
            catch (Exception ex)
            {
                initializationException = ex;
                isInitialized = false;
                throw (ex);
            }
            isInitialized = true;
        }

        public static SourceProvider Provider
        {
            // This is set once during static construction and is not null whenever the class is
            // usable.
            get { return defaultProvider; }
        }
    }          //End Class

}          //End NameSpace
