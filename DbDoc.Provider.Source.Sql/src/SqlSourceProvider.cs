/*
 * Lists the databases, tables, views, stored procedures, functions and columns of a SQL Server
 * instance through SMO, and returns only their names. Initialize must run first. It reads the
 * connection string and the exclusion list from persisted settings into fields that every other
 * member reads. Each Get method opens its own SqlConnection and wraps it in an SMO Server. If the
 * database or table is not found, it returns an empty list rather than throwing. Only
 * GetServerDatabases and GetServerTables check the exclusion list.
 */
using System.Configuration;
using System.Data.SqlClient;
using DbDoc.BusinessObjects;
using DbDoc.Provider.Persistence;
using DbDoc.Provider.Source;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Collections.Generic;
using System.Linq;
using Database = Microsoft.SqlServer.Management.Smo.Database;
using Table = Microsoft.SqlServer.Management.Smo.Table;
using View = Microsoft.SqlServer.Management.Smo.View;
using Column = Microsoft.SqlServer.Management.Smo.Column;

namespace DbDoc.Provider.Source.Sql
{
    public class SqlSourceProvider : SourceProvider
    {
        /// <summary>
        /// Null until Initialize runs. While it is null, ConnectionInfo returns null and
        /// StorageName returns an empty string.
        /// </summary>
        private string targetConnectionString;
        private List<string> includeDatabases = new List<string>();
        /// <summary>
        /// Filled only by Initialize, which appends to it on each call. It is matched with
        /// List.Contains, so a database name must equal a trimmed entry exactly, including letter
        /// case.
        /// </summary>
        private List<string> excludeDatabases = new List<string>();

        /// <summary>
        /// Exposes the raw connection string as loaded, without parsing it.
        /// </summary>
        public override string ConnectionInfo
        {
            get { return targetConnectionString; }
        }

        /// <summary>
        /// Parses the server name out of the connection string. For example, "Data
        /// Source=host1;Initial Catalog=x" splits into two items, and the first key lowercases to
        /// "data source", so the result is "host1". Keys are not trimmed, so " Server=host1" after
        /// a space does not match.
        /// </summary>
        public override string StorageName
        { 
            get
            {
                // Guards the Split below, which would throw on a null string.
                if (string.IsNullOrWhiteSpace(ConnectionInfo))
                {
                    return string.Empty;
                }

                string[] connectionItems = ConnectionInfo.Split(';');

                // The key is "server" or "data source" in any letter case; with no match the
                // result is null rather than empty.
                var server = (from s in connectionItems
                              where new[] { "server", "data source" }.Contains(s.Split('=')[0].ToLower())
                              select s.Split('=')[1]).FirstOrDefault();

                return server;
            }
        }

        /// <summary>
        /// Returns the live exclusion list itself, so changes made to it later by Initialize are
        /// visible through this property.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> ExcludedDatabasesList
        {
            get { return excludeDatabases; }
        }

        /// <summary>
        /// The source connection string setting is required and the exclusion setting is optional.
        /// A missing connection string throws ConfigurationException before any field changes.
        /// </summary>
        public override void Initialize()
        {
            Setting connString = PersistenceProviderManager.Provider.GetByKey("SourceConnectionString");

            if (connString == null)
            {
                throw new ConfigurationException("The source database connection string has not been defined");
            }

            // Stored as is, with no validation. A malformed string only fails later, when a Get
            // method opens a connection.
            targetConnectionString = connString.RawValue;
            Setting excludedDatabases = PersistenceProviderManager.Provider.GetByKey("ExcludedDatabases");

            if (excludedDatabases != null)
            {
                // Entries are split on commas and trimmed, so "master, tempdb" stores "tempdb".
                excludeDatabases.AddRange(excludedDatabases.RawValue.Split(',').Select(name => name.Trim()));
            }
        }

        /// <summary>
        /// Enumerates every database on the server and drops those whose exact name is in the
        /// exclusion list.
        /// </summary>
        public override IList<string> GetServerDatabases()
        {
            // The using block disposes the connection when the method returns. Each call therefore
            // builds a fresh ServerConnection and SMO Server instead of sharing one.
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> databases = new List<string>();

                foreach (Database database in dbServer.Databases)
                {
                    if (!excludeDatabases.Contains(database.Name))
                    {
                        databases.Add(database.Name);
                    }
                }

                return databases;
            }
        }

        public override IList<string> GetServerTables(string database)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> tables = new List<string>();
                // Looks up the database by name. The null check below turns an unknown name into
                // an empty list.
                Database db = dbServer.Databases[database];

                // A database that exists but is excluded also yields an empty list, the same
                // result as a missing one.
                if (db != null && !excludeDatabases.Contains(db.Name))
                {
                    foreach (Table table in db.Tables)
                    {
                        tables.Add(table.Name);
                    }
                }

                return tables;
            }
        }

        /// <summary>
        /// Unlike GetServerTables, this does not consult the exclusion list, so an excluded
        /// database's views are still listed.
        /// </summary>
        public override IList<string> GetServerViews(string database)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> views = new List<string>();
                Database db = dbServer.Databases[database];

                if (db != null)
                {
                    foreach (View view in db.Views)
                    {
                        views.Add(view.Name);
                    }
                }

                return views;
            }

        }

        /// <summary>
        /// Returns every procedure in the collection, system ones included. The overload below can
        /// filter those out.
        /// </summary>
        public override IList<string> GetServerStoredProcs(string database)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> storedprocs = new List<string>();
                Database db = dbServer.Databases[database];

                if (db != null)
                {
                    foreach (StoredProcedure sp in db.StoredProcedures)
                    {
                        storedprocs.Add(sp.Name);
                    }
                }

                return storedprocs;
            }
        }

        /// <summary>
        /// The flag only filters procedures; a missing database still gives an empty list.
        /// </summary>
        public override IList<string> GetServerStoredProcs(string database, bool includeSystemObjects)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> storedprocs = new List<string>();
                Database db = dbServer.Databases[database];

                if (db != null)
                {
                    foreach (StoredProcedure sp in db.StoredProcedures)
                    {
                        // User procedures always; system procedures only when asked for.
                        if (includeSystemObjects || !sp.IsSystemObject)
                        {
                            storedprocs.Add(sp.Name);
                        }
                    }
                }

                return storedprocs;
            }
        }

        /// <summary>
        /// The table is found by name inside the named database. Either one missing gives an empty
        /// list.
        /// </summary>
        public override IList<string> GetServerColumns(string database, string table)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> columns = new List<string>();

                // The database is looked up twice by name, once for the check and once to reach
                // its tables.
                if (dbServer.Databases[database] != null)
                {
                    Table targetTable = dbServer.Databases[database].Tables[table];

                    if (targetTable != null)
                    {
                        foreach (Column column in targetTable.Columns)
                        {
                            columns.Add(column.Name);
                        }
                    }
                }

                return columns;
            }
        }

        /// <summary>
        /// Lists the user-defined functions collection by name, with no exclusion check.
        /// </summary>
        public override IList<string> GetServerFunctions(string database)
        {
            using (var conn = new SqlConnection(targetConnectionString))
            {
                ServerConnection server = new ServerConnection(conn);
                Server dbServer = new Server(server);
                IList<string> functions = new List<string>();
                Database db = dbServer.Databases[database];

                if (db != null)
                {
                    foreach (UserDefinedFunction function in db.UserDefinedFunctions)
                    {
                        functions.Add(function.Name);
                    }
                }

                return functions;
            }
        }

        /// <summary>
        /// Copies one reader row into obj. Each column is located with GetOrdinal, so the row must
        /// contain all seven named columns, even those holding DBNull. Id, Deleted and Name are
        /// read without null checks. obj.Comment must already be non-null, because only its members
        /// are assigned.
        /// </summary>
        private static void PopulateDbObject(SqlDataReader reader, DbObject obj)
        {
            obj.Id = reader.GetInt32(reader.GetOrdinal("Id"));
            obj.Deleted = reader.GetBoolean(reader.GetOrdinal("Deleted"));
            obj.Name = reader.GetString(reader.GetOrdinal("Name"));

            // CommentId and the three text columns are optional. A DBNull value leaves the
            // existing Comment value untouched.
            if (!reader.IsDBNull(reader.GetOrdinal("CommentId")))
            {
                obj.Comment.Id = reader.GetInt32(reader.GetOrdinal("CommentId"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("Message")))
            {
                obj.Comment.Text = reader.GetString(reader.GetOrdinal("Message"));
            }

            // Message, IsSystemObject and SystemInfo each assign Comment.Text in turn, so the last
            // non-null one of the three decides the final text.
            if (!reader.IsDBNull(reader.GetOrdinal("IsSystemObject")))
            {
                obj.Comment.Text = reader.GetString(reader.GetOrdinal("IsSystemObject"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("SystemInfo")))
            {
                obj.Comment.Text = reader.GetString(reader.GetOrdinal("SystemInfo"));
            }
        }
    }
}
