/*
 * Defines the storage contract that every persistence backend implements: reading databases,
 * tables, views, stored procedures and columns, saving documented objects and their comment
 * history, checking users and keeping key-value settings. The only concrete logic is the
 * login-required flag. It is kept as an ordinary setting under the key "RequireLogin" and goes
 * through GetByKey and SaveSetting, so it is stored wherever a subclass stores settings.
 */
namespace DbDoc.Provider.Persistence
{
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using DbDoc.BusinessObjects;

    public abstract class PersistenceProvider : ProviderBase
    {
        public abstract string ConnectionInfo { get; }

        public abstract string StorageName { get; }

        /// <summary>
        /// Declared without override, so it hides ProviderBase.Name; a caller holding a
        /// ProviderBase reference sees the configured provider name instead of this value.
        /// </summary>
        public abstract string Name { get; }

        public abstract IList<Database> GetDatabases();

        public abstract IList<Table> GetTables(Database db);

        public abstract IList<View> GetViews(Database db);

        public abstract IList<StoredProc> GetStoredProcs(Database db);

        public abstract IList<Column> GetColumns(Database db, Table tbl);

        public abstract IEnumerable<Comment> GetCommentsHistory(DbObject obj);

        public abstract void SaveDbObject(DbObject obj);

        public abstract void UpdateDbObject(DbObject obj);

        public abstract void UpdateDbObjectOnly(DbObject obj);

        public abstract bool ValidateUser(string username, string password);

        public abstract bool ValidateUser(AppUser user);

        public abstract AppUser Login(string username, string password);

        public abstract AppUser GetUserByUsername(string username);

        public abstract IList<AppUser> GetAllUsers();

        public abstract Setting GetByKey(string key);

        public abstract IList<Setting> GetAll();

        public abstract void SaveSetting(Setting input);

        public abstract bool TestConnection();

        public abstract void SaveUser(AppUser user);

        public bool RequireLogin()
        {
            var ret = false;
            var result = GetByKey("RequireLogin");
            // A missing setting counts as false, and the unboxing cast expects Value to hold a
            // bool.
            if (result != null && (bool)result.Value)
            {
                ret = true;
            }

            return ret;
        }

        public void UserLoginRequired(bool required)
        {
            var input = new Setting { Key = "RequireLogin", DataType = "bool", RawValue = required.ToString() };
            SaveSetting(input);
        }
    }
}
