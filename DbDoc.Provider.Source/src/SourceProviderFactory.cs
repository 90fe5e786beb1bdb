/*
 * Finds a provider class by its simple name in the libraries of the application's base directory,
 * creates it through its parameterless constructor and initializes it. The first type in
 * Provider.Source.dll is the base that candidates are matched against. Every *.dll in the
 * directory is then loaded and scanned until one type matches.
 */
using System;
using System.IO;
using System.Reflection;

namespace DbDoc.Provider.Source
{
    public class SourceProviderFactory
    {
        public static SourceProvider Create(string providerType)
        {
            SourceProvider sourceProvider = null;
            bool isCreated = false;
            DirectoryInfo currentDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // This load sits outside the try below, so a missing or unloadable Provider.Source.dll
            // throws to the caller.
            Type baseProviderType = Assembly.LoadFrom(Path.Combine(currentDirectory.FullName, "Provider.Source.dll")).GetTypes()[0];
            foreach (FileInfo assembly in currentDirectory.GetFiles("*.dll"))
            {
                if (isCreated == true)
                    break;

                Type[] providerTypes;
                try
                {
                    Assembly providerAssembly = Assembly.LoadFrom(assembly.FullName);
                    providerTypes = providerAssembly.GetTypes();
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is ReflectionTypeLoadException)
                {
                    // A native or otherwise unloadable library holds no provider.
                    continue;
                }
                foreach (Type type in providerTypes)
                {
                    // Only direct subclasses match. The name comparison is case-sensitive, so
                    // "sqlsourceprovider" would not find SqlSourceProvider.
                    if (type.BaseType == baseProviderType && String.Compare(type.Name, providerType) == 0)
                    {
                        sourceProvider = (SourceProvider)Activator.CreateInstance(type);
                        isCreated = true;
                        break;
                    }
                }
            }
            // When no library held a match, null is returned without any call to Initialize.
            if (sourceProvider != null)
                sourceProvider.Initialize();

            return sourceProvider;
        }

    }          //End Class

}          //End NameSpace
