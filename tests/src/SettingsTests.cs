/*
 * Tests SettingsManager, AppUserManager, the provider factories and DatabaseManager's connection
 * details against the configured store. xUnit makes a new SettingsTests for each test, so
 * Store.Prepare runs before every one.
 */
using System;
using System.IO;
using System.Linq;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;
using DbDoc.Provider.Persistence;
using DbDoc.Provider.Persistence.Sql;
using DbDoc.Provider.Source;
using DbDoc.Provider.Source.Sql;
using Xunit;

namespace DbDoc.Tests
{
	public class SettingsTests
	{
		public SettingsTests()
		{
			Store.Prepare();
		}

		[Fact]
		public void Login_GivesTheStoredUserForTheRightPasswordOnly()
		{
			string name = Store.Name("login");
			SettingsManager.SaveUsers(new[] { new AppUser { Username = name, Password = "secret", IsAdmin = true } });

			// The stored user, with IsAdmin as saved, must come back for the right password. A
			// wrong one must give null, not an exception.
			AppUser user = AppUserManager.Login(name, "secret");
			Assert.Equal(name, user.Username);
			Assert.True(user.IsAdmin);
			Assert.Null(AppUserManager.Login(name, "wrong"));
		}

		[Fact]
		public void RequireLogin_FollowsTheStoredFlag_AndIsFalseWithoutIt()
		{
			// The key is deleted first so that the answer for a missing RequireLogin row is what
			// gets tested.
			Store.Execute("DELETE FROM AppSettings WHERE `Key` = @p0", "RequireLogin");
			Assert.False(SettingsManager.RequireLogin());

			SettingsManager.UserLoginRequired(true);
			Assert.True(SettingsManager.RequireLogin());
			SettingsManager.UserLoginRequired(false);
			Assert.False(SettingsManager.RequireLogin());
		}

		[Fact]
		public void SaveSetting_AddsANewKey_ThenChangesItsValue()
		{
			string key = Store.Name("setting");
			SettingsManager.SaveSetting(new Setting { Key = key, DataType = "bool", RawValue = "True" });
			// For DataType "bool", Value is a boxed bool, so it equals true and not the text
			// "True".
			Assert.Equal(true, SettingsManager.GetSettingByKey(key).Value);

			SettingsManager.SaveSetting(new Setting { Key = key, DataType = "bool", RawValue = "False" });
			Setting setting = SettingsManager.GetSettingByKey(key);
			Assert.Equal(false, setting.Value);
			Assert.Equal("bool", setting.DataType);
			Assert.Null(SettingsManager.GetSettingByKey(Store.Name("missing")));
		}

		[Fact]
		public void SaveUsers_StoresNewAndChangedUsers_AndSkipsBlankOnes()
		{
			string name = Store.Name("user");
			// A blank name and an empty password each keep their user from being stored.
			SettingsManager.SaveUsers(new[]
			{
				new AppUser { Username = name, Password = "one" },
				new AppUser { Username = " ", Password = "blank" },
				new AppUser { Username = name + "_nopassword", Password = "" }
			});
			// Saving the same name again changes that user. Assert.Single below shows that no
			// second row was added.
			SettingsManager.SaveUsers(new[] { new AppUser { Username = name, Password = "two", IsAdmin = true } });

			var users = SettingsManager.GetAllUsers();
			AppUser user = Assert.Single(users, u => u.Username == name);
			Assert.Equal("two", user.Password);
			Assert.True(user.IsAdmin);
			Assert.DoesNotContain(users, u => u.Password == "blank" || u.Username == name + "_nopassword");
		}

		[Fact]
		public void Providers_AreBuiltFromTheConfigAndTheFactory()
		{
			var provider = Assert.IsType<SqlPersistenceProvider>(SettingsManager.GetPersistenceProviders()["SqlProvider"]);
			Assert.Same(provider, SettingsManager.GetSelectedProvider());
			Assert.IsType<SqlSourceProvider>(SettingsManager.GetSelectedSourceProvider());

			PersistenceProviderManager.SetDefaultProvider(provider);
			Assert.Same(provider, PersistenceProviderManager.Provider);

			// A .dll that cannot be loaded is placed in the base directory, and an unknown name
			// must still give null, not an exception. The finally block removes the file.
			string unloadable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Store.Name("native") + ".dll");
			File.WriteAllText(unloadable, "not a library");
			try
			{
				Assert.Null(SourceProviderFactory.Create("NoSuchProvider"));
			}
			finally
			{
				File.Delete(unloadable);
			}
		}

		[Fact]
		public void ConnectionInfo_NamesTheStoreAndTheSource()
		{
			Assert.Equal(SettingsManager.GetSettingByKey("SourceConnectionString").RawValue, DatabaseManager.SourceConnectionInfo);
			Assert.Equal("Server=127.0.0.1;Initial Catalog=DbDoc;User ID=dbdoc;Password=dbdoc", DatabaseManager.PersistenceConnectionInfo);
			Assert.Equal("127.0.0.1", DatabaseManager.SourceStorageName);
			Assert.Equal("127.0.0.1 - DbDoc", DatabaseManager.PersistenceStorageName);
			// The list must name Store.Name("excluded"), the database that DocumentTests creates
			// and expects never to be stored.
			Assert.Equal("information_schema," + Store.Name("excluded"), DatabaseManager.SourceExcludedDatabases);
		}
	}
}
