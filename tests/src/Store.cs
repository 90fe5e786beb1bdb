using System;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;
using DbDoc.Provider.Persistence;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbDoc.Tests
{
	/// <summary>
	/// The stand-in's server as the tests use it: the source settings are stored once, before
	/// SourceProviderManager first reads them, and live databases are named for this run.
	/// </summary>
	internal static class Store
	{
		public static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

		static Store()
		{
			SettingsManager.SaveSetting(new Setting { Key = "SourceConnectionString", DataType = "string", RawValue = PersistenceProviderManager.Provider.ConnectionInfo });
			SettingsManager.SaveSetting(new Setting { Key = "ExcludedDatabases", DataType = "string", RawValue = "information_schema, " + Name("excluded") });
		}

		/// <summary>
		/// Nothing to do but run the static constructor above.
		/// </summary>
		public static void Prepare()
		{
		}

		public static string Name(string name)
		{
			return "doc_" + name + "_" + Run;
		}

		/// <summary>
		/// Runs SQL on the server directly, the way a database's owner would.
		/// </summary>
		public static void Execute(string sql, params object[] values)
		{
			using (var connection = new MySqlConnection(PersistenceProviderManager.Provider.ConnectionInfo))
			{
				connection.Open();
				var command = new MySqlCommand(sql, connection);
				for (int i = 0; i < values.Length; i++)
				{
					command.Parameters.AddWithValue("@p" + i, values[i]);
				}
				command.ExecuteNonQuery();
			}
		}
	}
}
