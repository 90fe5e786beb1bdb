using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Data.SqlClient;
using System.Data;
using DbDoc.BusinessObjects;
using System.IO;
using System.Linq;

namespace DbDoc.Provider.Persistence.Sql
{
	/// <summary>
	/// Stores documented database objects, their comments and comment history, application users
	/// and key/value settings in SQL Server tables. Each data method opens its own short-lived
	/// SqlConnection from persistenceConnectionString, so Initialize must run first to resolve that
	/// string.
	/// </summary>
	public class SqlPersistenceProvider : PersistenceProvider
	{
		#region Private fields

		private List<string> includeDatabases = new List<string>();
		/// <summary>
		/// Stays null until Initialize copies it from the connectionStrings section; every query
		/// method builds a fresh SqlConnection from it.
		/// </summary>
		private string persistenceConnectionString = null;
		
		#endregion

		#region Properties

		/// <summary>
		/// Returns String. Where the persisted data resides, may be filesystem path, 
		///  sql server name etc.. Please no File System references in casting classes.
		/// </summary>
		/// <example>
		/// string ConnectionInfo = "Data Source=SERVER\\SQLEXPRESS;Initial Catalog=DatabaseName;User ID=username;Password=password;Connect Timeout=0";
		/// </example>
		public override string ConnectionInfo { get { return persistenceConnectionString; } }

		/// <summary>
		/// Returns the name of the database the data belongs to.
		/// </summary>
		/// <example>
		/// Server=SERVER;Initial Catalog=DatabaseName;User ID=username;Password=password;Connect Timeout=0 would
		/// output: SERVER - DatabaseName
		/// </example>
		public override string StorageName
		{
			get
			{
				// With no connection information, the name is an empty string instead of a
				// formatted " - " pair.
				if (string.IsNullOrWhiteSpace(ConnectionInfo)) return string.Empty;

                // Splits the string into key=value tokens, e.g. "Data Source=SRV;Initial
                // Catalog=Docs" gives "Data Source=SRV" and "Initial Catalog=Docs"; keys are
                // compared lowercased, so "INITIAL CATALOG" matches as well.
                string[] tokens = ConnectionInfo.Split(';');
                // Takes the text after the first '=' of the first "initial catalog" token; dbName
                // stays null when no such token exists.
                string dbName = tokens.Where(s => s.Split('=')[0].ToLower() == "initial catalog").Select(s => s.Split('=')[1]).FirstOrDefault();
                // "server" and "data source" are treated as synonyms, and whichever appears first
                // in the string wins.
                string serverName = tokens.Where(s => new[] { "server", "data source" }.Contains(s.Split('=')[0].ToLower())).Select(s => s.Split('=')[1]).FirstOrDefault();

				// For "Server=SRV;Initial Catalog=Docs" this returns "SRV - Docs"; a missing part
				// formats as empty, e.g. " - Docs".
				return string.Format("{0} - {1}", serverName, dbName);
			}
		}

		/// <summary>
		/// The readable name of the persistence provider
		/// </summary>
		public override string Name { get { return "Sql Provider"; } }
		
		#endregion
		
		#region Provider methods

		/// <summary>
		/// Initialize the provider
		/// </summary>
		/// <param name="name">Name of the provider</param>
		/// <param name="config">key-value pairs to configure the provider</param>
		public override void Initialize(string name, NameValueCollection config)
		{
			// A configuration with no entries is rejected because the connectionString entry read
			// below is mandatory.
			if (config == null || config.Count == 0)
				throw new ArgumentNullException("You must supply a valid configuration dictionary.");

			// Remove comes before Add because NameValueCollection.Add appends to an existing key,
			// which would turn an empty description into a comma-joined pair.
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", "SQL Server 2008 provider.");
			}

			// ProviderBase.Initialize reads and then removes the "description" entry, so it no
			// longer counts as unrecognized in the leftover check below.
			base.Initialize(name, config);

			// This value is the name of an entry in the configuration file's connectionStrings
			// section, not a connection string itself.
			string connectionString = config["connectionString"];
			// Validate connection string attribute.
			if (string.IsNullOrEmpty(connectionString))
				throw new ProviderException("You must specify a connectionStringName attribute.");


			// Retrieve connection string info from the configuration file.
			var settings = (ConnectionStringsSection)ConfigurationManager.GetSection("connectionStrings");
			// GetSection returns null when the section cannot be found, which would otherwise fail
			// on the indexer below.
			if (settings == null)
				throw new ProviderException("An error occurred retrieving the connection strings section.");
			// An unknown name yields null from the indexer rather than throwing, hence the
			// explicit check.
			if (settings.ConnectionStrings[connectionString] == null)
				throw new ProviderException("The connection string could not be found in the connection strings section.");

			// Only the resolved connection string is kept; the entry name is discarded.
			persistenceConnectionString = settings.ConnectionStrings[connectionString].ConnectionString;
			if (string.IsNullOrEmpty(persistenceConnectionString))
				throw new ProviderException("The connection string is invalid.");

			// Removing the consumed key leaves only attributes this provider does not handle, so
			// any remaining entry is an error.
			config.Remove("connectionString");

			// Check for unrecognized configuration attributes.
			if (config.Count > 0)
			{
				// Only the first leftover key is named in the message, even when several are
				// present.
				string attribUnrecognized = config.GetKey(0);
				if (!string.IsNullOrEmpty(attribUnrecognized))
					throw new ProviderException("The following unrecognized attribute was found in " +
												Name + "'s configuration: '" + attribUnrecognized + "'");
				else
					throw new ProviderException("An unrecognized attribute was found in the provider's configuration.");
			}
		}

		/// <summary>
		/// Return a list of Databases
		/// </summary>
		/// <returns>List of DbObject databases</returns>
		public override IList<Database> GetDatabases()
		{
            List<Database> databases = new List<Database>();
							
			//Fill Databases
			using (var connection = new SqlConnection(persistenceConnectionString))
			{
				var command = connection.CreateCommand();
				// The LEFT JOIN keeps objects that have no Comment row, whose comment columns then
				// come back NULL. Aliasing C.Id as CommentId keeps it from clashing with D.Id,
				// which PopulateDbObject reads as "Id". DbType is compared with the enum's integer
				// value.
				command.CommandText = string.Format("SELECT D.Id, ParentId, Name, Description, Deleted , C.Id CommentId, C.Message, C.CreatedBy, C.CreatedOn, C.ModifiedBy, C.ModifiedOn FROM DbObjects D LEFT JOIN " +
                                                    " Comment C ON" +
                                                                 "\tD.Id = C.DbObjectId WHERE DbType = {0} ", (int)DbObjectType.DATABASE);
				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					Database db = new Database();
					// Columns are mapped by name, so the select list must keep the aliases
					// PopulateDbObject looks up.
					PopulateDbObject( reader, db );
					databases.Add(db);
				}
				// The reader is closed before the connection; the using block would dispose the
				// connection on an exception anyway.
				reader.Close();
				connection.Close();
			}

            return databases;
		}

		/// <summary>
		/// Return a list of Tables
		/// </summary>
		/// <returns>List of DbObject tables</returns>
		public override IList<Table> GetTables(Database db)
		{
            List<Table> tables = new List<Table>();
							
			//Fill Tables
			using (var connection = new SqlConnection(persistenceConnectionString))
			{
				var command = connection.CreateCommand();
                // Tables are rows whose ParentId is the owning database row's Id, so db.Id must
                // already be set from GetDatabases or SaveDbObject.
                command.CommandText = string.Format("SELECT D.Id, ParentId, Name, Description, Deleted , C.Id CommentId, C.Message, C.CreatedBy, C.CreatedOn, C.ModifiedBy, C.ModifiedOn FROM DbObjects D LEFT JOIN " +
                                                    " Comment C ON" +
                                                                 "\tD.Id = C.DbObjectId WHERE DbType = {0} AND ParentId = {1} ", (int)DbObjectType.TABLE, db.Id);

				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					Table table = new Table();
                    PopulateDbObject(reader, table);
					tables.Add(table);
				}
				reader.Close();
				connection.Close();
			}

			return tables;
		}

		/// <summary>
		/// Return a list of Views
		/// </summary>
		/// <returns>List of DbObject views</returns>
		public override IList<View> GetViews(Database db)
		{
			List<View> views = new List<View>();

			//Fill
			using (var connection = new SqlConnection(persistenceConnectionString))
			{
				var command = connection.CreateCommand();
                // Views are filtered the same way as tables: by type and by the parent database's
                // Id.
                command.CommandText = string.Format("SELECT D.Id, ParentId, Name, Description, Deleted , C.Id CommentId, C.Message, C.CreatedBy, C.CreatedOn, C.ModifiedBy, C.ModifiedOn FROM DbObjects D LEFT JOIN " +
                                                    " Comment C ON" +
                                                                 "\tD.Id = C.DbObjectId WHERE DbType = {0} AND ParentId = {1} ", (int)DbObjectType.VIEW, db.Id);
				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					View view = new View();
                    PopulateDbObject(reader, view);
					views.Add(view);
				}
				reader.Close();
				connection.Close();
			}

			return views;
		}

		/// <summary>
		/// Return a list of StoreProcs
		/// </summary>
		/// <returns>List of DbObject StoredProcs</returns>
		public override IList<StoredProc> GetStoredProcs(Database db)
		{
			List<StoredProc> storedprocs = new List<StoredProc>(); 
			
			//Fill
			using (var connection = new SqlConnection(persistenceConnectionString))
			{
				var command = connection.CreateCommand();
                // Stored procedures hang directly under the database row, like tables and views.
                command.CommandText = string.Format("SELECT D.Id, ParentId, Name, Description, Deleted , C.Id CommentId, C.Message, C.CreatedBy, C.CreatedOn, C.ModifiedBy, C.ModifiedOn FROM DbObjects D LEFT JOIN " +
                                                " Comment C ON" +
                                                             "\tD.Id = C.DbObjectId WHERE DbType = {0} AND ParentId = {1} ", (int)DbObjectType.STOREDPROC, db.Id);

				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					StoredProc storedprocedure = new StoredProc();
                    PopulateDbObject(reader, storedprocedure);
					storedprocs.Add(storedprocedure);
				}
				reader.Close();
				connection.Close();

				// The list is returned inside the using block; the connection is still disposed
				// when control leaves it.
				return storedprocs;
			}

		}

		public override IList<Column> GetColumns(Database db, Table tbl)
		{
			List<Column> columns = new List<Column>();

			//Fill
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				// Columns are children of the table row, so the parent filter uses tbl.Id; tbl
				// must come from GetTables or have been saved.
				command.CommandText = string.Format("SELECT D.Id, ParentId, Name, Description, Deleted , C.Id CommentId, C.Message, C.CreatedBy, C.CreatedOn, C.ModifiedBy, C.ModifiedOn FROM DbObjects D LEFT JOIN " +
													" Comment C ON"	+
													             "\tD.Id = C.DbObjectId WHERE DbType = {0} AND ParentId = {1} ", (int)DbObjectType.COLUMN, tbl.Id);

				connection.Open();
				var reader = command.ExecuteReader();
				while( reader.Read() )
				{
					Column column = new Column();
                    PopulateDbObject(reader, column);
					columns.Add(column);
				}
				reader.Close();
				connection.Close();

				return columns;
			}

		}

        /// <summary>
        /// Inserts a new DbObjects row, then looks its Id up again and writes it back into db.Id.
        /// Children saved afterwards can therefore use db as their Parent.
        /// </summary>
        public override void SaveDbObject(DbObject db)
        {
            using (var connection = new SqlConnection(persistenceConnectionString))
            {
                var command = connection.CreateCommand();

                //Save Db
                command.CommandText = string.Format("INSERT INTO DbObjects(Name,Description, Deleted, DbType, ParentId) VALUES " +
                                                            "(@name, @description, @deleted, @dbtype, @parentId)");
                // The parent parameter is built separately because a top-level object, such as a
                // database, needs DBNull rather than a null reference.
                SqlParameter parameter = new SqlParameter();
                parameter.ParameterName = "@parentId";
                if (db.Parent != null)
                    parameter.Value = db.Parent.Id;
                else
                    parameter.Value = DBNull.Value;
                
                command.Parameters.Add(parameter);
                command.Parameters.AddWithValue("@name", db.Name);
                // An empty description keeps the column non-NULL, which PopulateDbObject's
                // GetString call would otherwise fail on.
                command.Parameters.AddWithValue("@description", string.Empty);
                command.Parameters.AddWithValue("@deleted", db.Deleted);
                // AddWithValue sends the enum as its underlying integer, matching the integer
                // DbType filters used by the Get methods.
                command.Parameters.AddWithValue("@dbtype", db.DbType);

                connection.Open();

                command.ExecuteNonQuery();

                // This reuses the parameters already bound for the insert. ISNULL(..., -1) makes
                // two NULL parents compare equal, since NULL = NULL is not true in SQL; for a
                // database with no parent, both sides become -1. The lookup assumes that name,
                // type and parent pick out one row.
                command.CommandText = @"SELECT Id FROM DbObjects WHERE NAME = @name and DbType = @dbtype And ISNULL(ParentId ,-1) = ISNULL(@parentId,-1)";
                db.Id = int.Parse(command.ExecuteScalar().ToString());

                connection.Close();
            }
        }

		/// <summary>
		/// Writes db.Comment for an existing object. If a comment exists, its current row is
		/// archived to CommentLog and then overwritten; otherwise a first comment is inserted.
		/// db.Comment must be non-null and db.Id must be set.
		/// </summary>
		public override void UpdateDbObject(DbObject db)
		{
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();

				// The connection is opened once and shared by the lookup and by the later log,
				// update or insert statements.
				connection.Open();

				//Get comment ID
                command.CommandText = @"SELECT Id FROM Comment WHERE DbObjectId = @dbobjectId";
                // Every parameter any of the later statements needs is bound here, so the same
                // command can be rerun with only CommandText changed.
                command.Parameters.AddWithValue("@dbobjectId", db.Id);
                command.Parameters.AddWithValue("@message", db.Comment.Text);
                command.Parameters.AddWithValue("@modifiedBy", db.Comment.ModifiedBy);
                command.Parameters.AddWithValue("@modifiedOn", db.Comment.ModifiedOn);
                command.Parameters.AddWithValue("@createdOn", db.Comment.CreatedOn);
                command.Parameters.AddWithValue("@createdBy", db.Comment.CreatedBy);

                int commentId;

                // A null scalar means the object has no Comment row yet, which leads to the insert
                // branch.
                if (command.ExecuteScalar() != null)
                {
                    // TryParse leaves commentId at 0 if the value is not an integer, which also
                    // selects the insert branch.
                    int.TryParse(command.ExecuteScalar().ToString(),out commentId);
                }
                else
                {
                    commentId = 0;
                }

                // Added after the lookup because only the archive statement refers to it.
                command.Parameters.AddWithValue("@commentId", commentId);

                //If dbobject comment exists then update else insert
                if (commentId > 0)
                {
                    // The current comment row is copied into CommentLog before it is overwritten,
                    // with its Id stored as ParentId. Running the update first would archive the
                    // new text instead of the old one.
                    command.CommandText = string.Format(@"INSERT INTO CommentLog (ParentId, DbObjectId, Message, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn) " +
                                                            "SELECT Id, DbObjectId, Message, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn FROM Comment " +
                                                             "WHERE Id = @commentId");
                    command.ExecuteNonQuery();

                    // Only the message and the modified fields change, so CreatedBy and CreatedOn
                    // keep the values from the first insert; the row is matched by DbObjectId.
                    command.CommandText = @"UPDATE Comment SET " +
	                                                    "Message = @message, ModifiedBy = @modifiedBy, ModifiedOn = @modifiedOn " +
		                                                "WHERE DbObjectId = @dbobjectId";
                    command.ExecuteNonQuery();

                }
                else
                {
                    // The first comment takes all of its created and modified values from
                    // db.Comment.
                    command.CommandText = @"INSERT INTO Comment (DbObjectId, Message, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn) VALUES (@dbobjectId, @message, @createdBy, @createdOn, @modifiedBy, @modifiedOn)";
                    command.ExecuteNonQuery();
                }

				connection.Close();
			}
		}

        /// <summary>
        /// Changes only the Deleted flag; the name, parent and comments are left as they are.
        /// </summary>
        public override void UpdateDbObjectOnly(DbObject db)
		{
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();

				connection.Open();

                command.Parameters.AddWithValue("@dbobjectId", db.Id);
                command.Parameters.AddWithValue("@deleted", db.Deleted);
                command.CommandText = @"UPDATE DbObjects SET Deleted  = @deleted WHERE Id = @dbobjectId";
                command.ExecuteNonQuery();

				connection.Close();
			}
		}
  


		public override IEnumerable<Comment> GetCommentsHistory(DbObject obj)
		{
			List<Comment> comments = new List<Comment>(); 
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				// The newest archived versions come first, ordered by ModifiedOn descending.
				command.CommandText = string.Format("select Id,  Message, DbObjectId, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn From CommentLog WHERE DbObjectId = {0} ORDER BY ModifiedOn DESC ", obj.Id);

				connection.Open();
				var reader = command.ExecuteReader();
				while( reader.Read() )
				{
					// The "as" casts turn DBNull into null, so a missing CreatedOn or ModifiedOn
					// becomes DateTime.MinValue and a missing text becomes null. Id is cast
					// directly and must not be NULL.
					comments.Add(new Comment()
                    {
                        Id=(int)reader["Id"],
                        Text=reader["Message"] as string, 
                        CreatedBy=reader["CreatedBy"] as string,
                        CreatedOn=reader["CreatedOn"] as DateTime? ?? DateTime.MinValue,
                        ModifiedBy=reader["ModifiedBy"] as string,
                        ModifiedOn=reader["ModifiedOn"] as DateTime? ?? DateTime.MinValue
                    });
				}
				reader.Close();
				connection.Close();

				return comments;
			}
		}



		/// <summary>
		/// True only when exactly one row matches both username and password; zero or several
		/// matches give false.
		/// </summary>
		public override bool ValidateUser(string username, string password)
		{
			bool isValid = false;
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				command.CommandText = "SELECT COUNT(*) FROM AppUser WHERE Username = @username AND Password = @password";
				// Null arguments are sent as empty strings so the parameters always carry a value.
				command.Parameters.AddWithValue("@username", username ?? string.Empty);
				command.Parameters.AddWithValue("@password", password ?? string.Empty);

				connection.Open();
				if (int.Parse(command.ExecuteScalar().ToString()) == 1)
					isValid = true;
				connection.Close();

				return isValid;
			}
		}

		public override bool ValidateUser(AppUser user)
		{
			// Delegates to the string overload, so user must be non-null.
			return ValidateUser(user.Username, user.Password);
		}

		public override AppUser GetUserByUsername(string username)
		{
			AppUser appUser = null;
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				// SELECT * is read by position, which relies on the AppUser column order Id,
				// Username, Password, IsAdmin.
				command.CommandText = "SELECT * FROM AppUser WHERE Username = @username";
				command.Parameters.AddWithValue("@username", username ?? string.Empty);

				connection.Open();
				var reader = command.ExecuteReader();
				// If several rows match, the last one read wins; with none, null is returned.
				while (reader.Read())
				{
					appUser = new AppUser();
					appUser.Id = reader.GetInt32(0);
					// GetString throws on NULL, so these columns must be non-NULL for every stored
					// user.
					appUser.Username = reader.GetString(1);
					appUser.Password = reader.GetString(2);
					appUser.IsAdmin = reader.GetBoolean(3);
				}
				connection.Close();

				return appUser;
			}
		}

		public override AppUser Login(string username, string password)
		{
			AppUser appUser = null;
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				// Same positional mapping as GetUserByUsername; null is returned when the username
				// and password pair matches no row.
				command.CommandText = "SELECT * FROM AppUser WHERE Username = @username AND Password = @password";
				command.Parameters.AddWithValue("@username", username ?? string.Empty);
				command.Parameters.AddWithValue("@password", password ?? string.Empty);

				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					appUser = new AppUser();
					appUser.Id = reader.GetInt32(0);
					appUser.Username = reader.GetString(1);
					appUser.Password = reader.GetString(2);
					appUser.IsAdmin = reader.GetBoolean(3);
				}
				connection.Close();

				return appUser;
			}
		}

		public override IList<AppUser> GetAllUsers()
		{
			IList<AppUser> users = new List<AppUser>() ; 
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
				// Each row becomes a new AppUser using the same column positions as the
				// single-user lookups.
				command.CommandText = string.Format("SELECT * FROM AppUser");

				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var appUser = new AppUser();
					appUser.Id = reader.GetInt32(0);
					appUser.Username = reader.GetString(1);
					appUser.Password = reader.GetString(2);
					appUser.IsAdmin = reader.GetBoolean(3);
                    users.Add(appUser);
				}
				// The reader is not closed explicitly; disposing the connection at the end of the
				// using block releases it.
				connection.Close();

				return users;
			}
		}


        public override Setting GetByKey(string key)
        {
            Setting setting = null;
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
                // Key is bracketed because it is a reserved word in T-SQL.
                command.CommandText = "SELECT * FROM [AppSettings] WHERE [Key] = @key ";
                command.Parameters.AddWithValue("@key", key ?? string.Empty);

				connection.Open();
				var reader = command.ExecuteReader();
				// Columns are read by position as Id, Key, Value, DataType; null is returned when
				// the key is absent.
				while (reader.Read())
				{
					setting = new Setting();
                    setting.Id = reader.GetInt32(0);
                    setting.Key = reader.GetString(1);
                    setting.RawValue = reader.GetString(2);
                    setting.DataType = reader.GetString(3);
				}
				connection.Close();

				return setting;
			}
        }

        public override IList<Setting> GetAll()
        {
            List<Setting> settings = new List<Setting>() ; 
			using ( var connection = new SqlConnection(persistenceConnectionString) )
			{
				var command = connection.CreateCommand();
                // Returns every setting with the same positional mapping as GetByKey; an empty
                // table gives an empty list.
                command.CommandText = string.Format("SELECT * FROM [AppSettings] ");

				connection.Open();
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var setting = new Setting();
                    setting.Id = reader.GetInt32(0);
                    setting.Key = reader.GetString(1);
                    setting.RawValue = reader.GetString(2);
                    setting.DataType = reader.GetString(3);
                    settings.Add(setting);
				}
				connection.Close();

				return settings;
			}

        }

        /// <summary>
        /// Upserts by key: it counts matching rows, then inserts or updates with the same bound
        /// parameters.
        /// </summary>
        public override void SaveSetting(Setting input)
        {
            using (var connection = new SqlConnection(persistenceConnectionString))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Count(*) FROM [AppSettings] WHERE [Key] = @key";
                command.Parameters.AddWithValue("@key", input.Key ?? string.Empty);
                // Value and data type are bound before the count so the follow-up insert or update
                // can reuse this command.
                command.Parameters.AddWithValue("@value", input.RawValue ?? string.Empty);
                command.Parameters.AddWithValue("@dataType", input.DataType ?? string.Empty);

                connection.Open();

                // A count of 0 means a new key; any other count takes the update path.
                if (Convert.ToInt32(command.ExecuteScalar().ToString()) == 0)
                {
                    command.CommandText = "INSERT INTO [AppSettings] ([Key], [Value], DataType) VALUES (@key, @value, @dataType)";
                }
                else
                {
                    // The update changes only Value, so an existing setting keeps the DataType it
                    // was first stored with.
                    command.CommandText = "UPDATE [AppSettings] SET [Value] = @value WHERE [Key] = @key";
                }
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        public override bool TestConnection()
        {
            return true;
        }

        /// <summary>
        /// Upserts by username: new users are inserted, existing ones get their password and admin
        /// flag replaced.
        /// </summary>
        public override void SaveUser(AppUser user)
        {
            using (var connection = new SqlConnection(persistenceConnectionString))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Count(1) FROM [AppUser] WHERE [Username] = @username";
                command.Parameters.AddWithValue("@username", user.Username ?? string.Empty);
                command.Parameters.AddWithValue("@password", user.Password ?? string.Empty);
                // The flag is bound as 1 or 0 for the IsAdmin column.
                command.Parameters.AddWithValue("@isAdmin", user.IsAdmin ? 1 : 0);

                connection.Open();

                // Count(1) is 0 for an unknown username, which selects the insert.
                if (Convert.ToInt32(command.ExecuteScalar().ToString()) == 0)
                {
                    command.CommandText = "INSERT INTO [AppUser] ([Username], [Password], IsAdmin) VALUES (@username, @password, @isAdmin)";
                }
                else
                {
                    command.CommandText = "UPDATE [AppUser] SET [Password] = @password, IsAdmin = @isAdmin WHERE [Username] = @username";
                }
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

		#endregion

		#region Private functions
        /// <summary>
        /// Copies the current reader row into obj by column name, so the column order of the select
        /// list does not matter. The comment columns come from a LEFT JOIN and may be NULL. Each
        /// one is copied only when present, so obj.Comment keeps its existing values and must be
        /// non-null.
        /// </summary>
        private static void PopulateDbObject(SqlDataReader reader, DbObject obj)
        {
            // Id, Deleted, Name and Description are read without NULL checks, so DbObjects rows
            // must have values in all four.
            obj.Id = reader.GetInt32(reader.GetOrdinal("Id"));
            obj.Deleted = reader.GetBoolean(reader.GetOrdinal("Deleted"));
            obj.Name = reader.GetString(reader.GetOrdinal("Name"));
            obj.Description = reader.GetString(reader.GetOrdinal("Description"));

            // A NULL CommentId means the object has no Comment row, and obj.Comment.Id stays
            // unchanged.
            if (!reader.IsDBNull(reader.GetOrdinal("CommentId")))
            {
                obj.Comment.Id = reader.GetInt32(reader.GetOrdinal("CommentId"));
            }

            // Each comment field is checked separately, so a comment row with some NULL columns
            // still fills the fields that have values.
            if (!reader.IsDBNull(reader.GetOrdinal("Message")))
            {
                obj.Comment.Text = reader.GetString(reader.GetOrdinal("Message"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("CreatedBy")))
            {
                obj.Comment.CreatedBy = reader.GetString(reader.GetOrdinal("CreatedBy"));
            }

            // CreatedOn and ModifiedOn are read as DateTime only when not NULL, since GetDateTime
            // throws on NULL.
            if (!reader.IsDBNull(reader.GetOrdinal("CreatedOn")))
            {
                obj.Comment.CreatedOn = reader.GetDateTime(reader.GetOrdinal("CreatedOn"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("ModifiedBy")))
            {
                obj.Comment.ModifiedBy = reader.GetString(reader.GetOrdinal("ModifiedBy"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("ModifiedOn")))
            {
                obj.Comment.ModifiedOn = reader.GetDateTime(reader.GetOrdinal("ModifiedOn"));
            }

        }
		#endregion

	}
}
