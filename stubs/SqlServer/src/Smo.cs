// Stand-in for SQL Server Management Objects (SMO): the server's catalog is read from MariaDB's
// information_schema through the stand-in's own SqlConnection, values as parameters. Each
// collection is read when asked for and gives null for an unknown name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Management.Smo;

namespace Microsoft.SqlServer.Management.Common
{
	public class ServerConnection
	{
		private readonly SqlConnection connection;

		public ServerConnection(SqlConnection sqlConnection)
		{
			connection = sqlConnection;
		}

		/// <summary>
		/// The first column of each row; the connection is opened when first needed.
		/// </summary>
		internal CatalogCollection<T> Read<T>(Func<string, T> create, string sql, params string[] values) where T : CatalogObject
		{
			if (connection.Inner.State != ConnectionState.Open)
			{
				connection.Open();
			}

			var command = connection.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
			{
				command.Parameters.AddWithValue("@p" + i, values[i]);
			}

			var items = new List<T>();
			var reader = command.ExecuteReader();
			while (reader.Read())
			{
				items.Add(create(reader.GetString(0)));
			}
			reader.Close();
			return new CatalogCollection<T>(items);
		}
	}
}

namespace Microsoft.SqlServer.Management.Smo
{
	using Microsoft.SqlServer.Management.Common;

	public class CatalogCollection<T> : IEnumerable<T> where T : CatalogObject
	{
		private readonly IList<T> items;

		internal CatalogCollection(IList<T> items)
		{
			this.items = items;
		}

		public T this[string name]
		{
			get { return items.FirstOrDefault(item => item.Name == name); }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public abstract class CatalogObject
	{
		internal CatalogObject(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class Server
	{
		private readonly ServerConnection connection;

		public Server(ServerConnection serverConnection)
		{
			connection = serverConnection;
		}

		/// <summary>
		/// In this stub, every read of Databases, Tables, Views, StoredProcedures,
		/// UserDefinedFunctions or Columns runs a new query and builds a new collection. SMO
		/// instead fills a collection on first access and keeps it until Refresh.
		/// </summary>
		public CatalogCollection<Database> Databases
		{
			get { return connection.Read(name => new Database(connection, name), "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA ORDER BY SCHEMA_NAME"); }
		}
	}

	public class Database : CatalogObject
	{
		private const string TablesSql = "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @p0 AND TABLE_TYPE = @p1 ORDER BY TABLE_NAME";
		private const string RoutinesSql = "SELECT ROUTINE_NAME FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = @p0 AND ROUTINE_TYPE = @p1 ORDER BY ROUTINE_NAME";

		private readonly ServerConnection connection;

		internal Database(ServerConnection connection, string name) : base(name)
		{
			this.connection = connection;
		}

		public CatalogCollection<Table> Tables
		{
			get { return connection.Read(name => new Table(connection, Name, name), TablesSql, Name, "BASE TABLE"); }
		}

		public CatalogCollection<View> Views
		{
			get { return connection.Read(name => new View(name), TablesSql, Name, "VIEW"); }
		}

		public CatalogCollection<StoredProcedure> StoredProcedures
		{
			get { return connection.Read(name => new StoredProcedure(Name, name), RoutinesSql, Name, "PROCEDURE"); }
		}

		public CatalogCollection<UserDefinedFunction> UserDefinedFunctions
		{
			get { return connection.Read(name => new UserDefinedFunction(name), RoutinesSql, Name, "FUNCTION"); }
		}
	}

	public class Table : CatalogObject
	{
		private readonly ServerConnection connection;
		private readonly string database;

		internal Table(ServerConnection connection, string database, string name) : base(name)
		{
			this.connection = connection;
			this.database = database;
		}

		public CatalogCollection<Column> Columns
		{
			get
			{
				return connection.Read(name => new Column(name),
					"SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1 ORDER BY ORDINAL_POSITION", database, Name);
			}
		}
	}

	public class View : CatalogObject
	{
		internal View(string name) : base(name)
		{
		}
	}

	public class Column : CatalogObject
	{
		internal Column(string name) : base(name)
		{
		}
	}

	public class UserDefinedFunction : CatalogObject
	{
		internal UserDefinedFunction(string name) : base(name)
		{
		}
	}

	public class StoredProcedure : CatalogObject
	{
		private static readonly string[] systemSchemas = { "mysql", "sys", "information_schema", "performance_schema" };
		private readonly string database;

		internal StoredProcedure(string database, string name) : base(name)
		{
			this.database = database;
		}

		/// <summary>
		/// A routine is a system object when its schema is one of MariaDB's own.
		/// </summary>
		public bool IsSystemObject
		{
			// This stub calls a procedure a system object only by its database's name. SMO takes
			// IsSystemObject from the server's metadata for the procedure itself.
			get { return systemSchemas.Contains(database); }
		}
	}
}
