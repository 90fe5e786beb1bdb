/*
 * Exposes the configured persistence and source providers and passes settings, the login-required
 * flag and user records through to the persistence provider. SaveUsers is the only method with
 * logic of its own.
 */
using System;
using System.Collections.Generic;
using DbDoc.Provider.Persistence;
using DbDoc.BusinessObjects;
using System.Configuration.Provider;
using DbDoc.Provider.Source;

namespace DbDoc.BusinessManager
{
	public class SettingsManager
	{
		public static ProviderCollection GetPersistenceProviders()
		{
			return PersistenceProviderManager.Providers;
		}

		public static ProviderBase GetSelectedProvider()
		{
			return PersistenceProviderManager.Provider;
		}

		public static SourceProvider GetSelectedSourceProvider()
		{
			return SourceProviderManager.Provider;
		}

		public static Setting GetSettingByKey(string key)
		{
			return PersistenceProviderManager.Provider.GetByKey(key);
		}

		public static Boolean RequireLogin()
		{
			return PersistenceProviderManager.Provider.RequireLogin();
		}

		public static void UserLoginRequired(Boolean required)
		{
			PersistenceProviderManager.Provider.UserLoginRequired(required);
		}

		public static void SaveSetting(Setting input)
		{
			PersistenceProviderManager.Provider.SaveSetting(input);
		}

		public static IList<AppUser> GetAllUsers()
		{
			return PersistenceProviderManager.Provider.GetAllUsers();
		}

		/// <summary>
		/// A user whose Username or Password is null, empty or whitespace, e.g. Password "  ", is
		/// skipped without error. Each remaining user is saved with a separate provider call.
		/// </summary>
		public static void SaveUsers(IList<AppUser> AppUsers)
		{
			foreach (AppUser user in AppUsers)
			{
				if (!String.IsNullOrWhiteSpace(user.Username) && !String.IsNullOrWhiteSpace(user.Password))
				{
					PersistenceProviderManager.Provider.SaveUser(user);
				}
			}
		}
	}
}
