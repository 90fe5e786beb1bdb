/*
 * Passes login credentials to the configured persistence provider and returns the AppUser it
 * yields.
 */
using DbDoc.BusinessObjects;
using DbDoc.Provider.Persistence;

namespace DbDoc.BusinessManager
{
	public class AppUserManager
	{
		public static AppUser Login(string username, string password)
		{
			return PersistenceProviderManager.Provider.Login(username, password);
		}
	}
}
