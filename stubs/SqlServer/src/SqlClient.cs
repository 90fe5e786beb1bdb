// Stand-in for SQL Server's client, System.Data.SqlClient: each member hands on to MariaDB
// through MySqlConnector. Every session runs in MariaDB's sql_mode MSSQL, which reads T-SQL's
// [bracketed] names; T-SQL's two-argument ISNULL is renamed to MariaDB's IFNULL, nothing else.
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public class SqlConnection : IDisposable
	{
		internal readonly MySqlConnection Inner;

		public SqlConnection(string connectionString)
		{
			Inner = new MySqlConnection(connectionString);
		}

		public string ConnectionString
		{
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
		}

		public SqlCommand CreateCommand()
		{
			return new SqlCommand(Inner.CreateCommand());
		}

		/// <summary>
		/// Open here also runs a SET statement on the new session, an extra round trip that
		/// SqlConnection.Open does not make.
		/// </summary>
		public void Open()
		{
			Inner.Open();
			using (var command = Inner.CreateCommand())
			{
				command.CommandText = "SET sql_mode = 'MSSQL'";
				command.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			Inner.Close();
		}

		public void Dispose()
		{
			Inner.Dispose();
		}
	}

	/// <summary>
	/// SqlCommand and SqlDataReader here are not IDisposable, unlike those of
	/// System.Data.SqlClient, so neither can be placed in a using block.
	/// </summary>
	public class SqlCommand
	{
		private static readonly Regex isNull = new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
		private readonly MySqlCommand inner;

		internal SqlCommand(MySqlCommand command)
		{
			inner = command;
			Parameters = new SqlParameterCollection(command.Parameters);
		}

		public string CommandText { get; set; }

		public SqlParameterCollection Parameters { get; private set; }

		public SqlDataReader ExecuteReader()
		{
			return new SqlDataReader(Prepared().ExecuteReader());
		}

		public int ExecuteNonQuery()
		{
			return Prepared().ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			return Prepared().ExecuteScalar();
		}

		private MySqlCommand Prepared()
		{
			inner.CommandText = isNull.Replace(CommandText, "IFNULL(");
			return inner;
		}
	}

	public class SqlParameter
	{
		internal readonly MySqlParameter Inner;

		public SqlParameter() : this(new MySqlParameter())
		{
		}

		internal SqlParameter(MySqlParameter parameter)
		{
			Inner = parameter;
		}

		public string ParameterName
		{
			get { return Inner.ParameterName; }
			set { Inner.ParameterName = value; }
		}

		public object Value
		{
			get { return Inner.Value; }
			set { Inner.Value = value; }
		}
	}

	public class SqlParameterCollection
	{
		private readonly MySqlParameterCollection inner;

		internal SqlParameterCollection(MySqlParameterCollection parameters)
		{
			inner = parameters;
		}

		public SqlParameter Add(SqlParameter value)
		{
			inner.Add(value.Inner);
			return value;
		}

		public SqlParameter AddWithValue(string parameterName, object value)
		{
			return new SqlParameter(inner.AddWithValue(parameterName, value));
		}
	}

	public class SqlDataReader
	{
		private readonly MySqlDataReader inner;

		internal SqlDataReader(MySqlDataReader reader)
		{
			inner = reader;
		}

		public object this[string name]
		{
			get { return inner[name]; }
		}

		public bool Read()
		{
			return inner.Read();
		}

		public void Close()
		{
			inner.Close();
		}

		public int GetOrdinal(string name)
		{
			return inner.GetOrdinal(name);
		}

		public bool IsDBNull(int i)
		{
			return inner.IsDBNull(i);
		}

		public int GetInt32(int i)
		{
			return inner.GetInt32(i);
		}

		public string GetString(int i)
		{
			return inner.GetString(i);
		}

		public bool GetBoolean(int i)
		{
			return inner.GetBoolean(i);
		}

		public DateTime GetDateTime(int i)
		{
			return inner.GetDateTime(i);
		}
	}
}
