/*
 * Mirrors the database objects of a live source server into a persisted catalogue and reads that
 * catalogue back. The source provider only supplies live names, and every catalogue read or write
 * goes through the persistence provider. Synchronize cascades from databases to each persisted
 * database's tables, their columns, and its stored procedures. Names are matched case-sensitively.
 * New live objects are saved, but only databases gone from the server get flagged Deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbDoc.BusinessObjects;
using DbDoc.Provider.Source;
using DbDoc.Provider.Persistence;

namespace DbDoc.BusinessManager
{
	public static class DatabaseManager
	{
		public static string SourceConnectionInfo
		{
			get
			{
				return SourceProviderManager.Provider.ConnectionInfo;
			}
		}

		public static string PersistenceConnectionInfo
		{
			get
			{
				return PersistenceProviderManager.Provider.ConnectionInfo;
			}
		}

		public static string SourceStorageName
		{
			get
			{
				return SourceProviderManager.Provider.StorageName;
			}
		}

		public static string PersistenceStorageName
		{
			get
			{
				return PersistenceProviderManager.Provider.StorageName;
			}
		}

		/// <summary>
		/// Joins the excluded names with commas and no spaces, e.g. "a" and "b" give "a,b".
		/// </summary>
		public static string SourceExcludedDatabases
		{
			get
			{
				return String.Join(",", SourceProviderManager.Provider.ExcludedDatabasesList);
			}
		}

		/// <summary>
		/// With includeChildren true, fills each database's Tables, each table's Columns and the
		/// database's Procs, making one provider call per database and per table. With false, the
		/// databases come back as the provider returned them.
		/// </summary>
		public static IList<Database> GetDatabases(bool includeChildren)
		{
			IList<Database> lstDatabases = PersistenceProviderManager.Provider.GetDatabases();

			if (includeChildren)
			{
				foreach (Database db in lstDatabases)
				{
					db.Tables = DatabaseManager.GetTables(db);

					foreach (Table tbl in db.Tables)
					{
                        tbl.Columns = DatabaseManager.GetColumns(db, tbl);
					}

					db.Procs = DatabaseManager.GetStoredProcs(db);
				}
			}

			return lstDatabases;
		}

		public static IList<Database> GetDatabases()
		{
			return DatabaseManager.GetDatabases(false);
		}

		public static IList<Table> GetTables(Database db)
		{
			return PersistenceProviderManager.Provider.GetTables(db);
		}

		public static IList<StoredProc> GetStoredProcs(Database db)
		{			
			return PersistenceProviderManager.Provider.GetStoredProcs(db);
		}

		public static IList<Column> GetColumns(Database db, Table tbl)
		{			
			return PersistenceProviderManager.Provider.GetColumns(db, tbl);
		}

		public static void SaveDbObject(DbObject dbobj)
		{
			PersistenceProviderManager.Provider.SaveDbObject(dbobj);
		}

		public static void UpdateDbObject(DbObject dbobj)
		{
			PersistenceProviderManager.Provider.UpdateDbObject(dbobj);
		}

        public static IEnumerable<Comment> GetCommentsHistory(DbObject obj)
        {
            return PersistenceProviderManager.Provider.GetCommentsHistory(obj);
        }

		private static List<string> includeDatabases = new List<string>();
		/// <summary>
		/// Live database names to skip when saving new databases, compared after the live name is
		/// trimmed.
		/// </summary>
		private static List<string> excludeDatabases = new List<string>();

		public static void Synchronize()
		{
			SynchronizeDatabases();
		}

		private static void SynchronizeDatabases()
		{
			// The setting's text must read "true" or "false" in any letter case, or bool.Parse
			// throws before any sync work starts.
			bool includeSystemObjects = bool.Parse(PersistenceProviderManager.Provider.GetByKey("IncludeSystemObjects").Value.ToString());
			IList<String> liveDatabases = SourceProviderManager.Provider.GetServerDatabases();
			IList<Database> localDatabases = PersistenceProviderManager.Provider.GetDatabases();
			
			IList<Database> deletedDatabases = new List<Database>();

			// Queues each persisted database whose name the server no longer lists, and the second
			// check stops one being queued twice.
			foreach (Database local in localDatabases)
			{
				if (liveDatabases.Contains(local.Name) == false && deletedDatabases.Contains(local) == false)
				{
					deletedDatabases.Add(local);
				}
			}

			// Saves each live name with no persisted match unless it is excluded, e.g. live {A,B}
			// against local {A} saves only B.
			foreach (string live in liveDatabases)
			{
				Boolean boolFound = false;
				foreach (Database local in localDatabases)
				{
					if (String.Compare(local.Name, live) == 0)
					{
						boolFound = true;
						break;
					}
				}

				if (boolFound == false)
				{
					if (!excludeDatabases.Contains(live.Trim()))
					{
						Database d = new Database();
						d.Name = live;
						SaveDbObject(d);
						localDatabases.Add(d);
					}
					
				}
			}

			// Missing databases are flagged and written back rather than removed.
			foreach (Database db in deletedDatabases)
			{
				db.Deleted = true;
				PersistenceProviderManager.Provider.UpdateDbObjectOnly(db);
			}

			// Reloads so the list reflects the saves and flags just written before descending into
			// each database.
			localDatabases = PersistenceProviderManager.Provider.GetDatabases();
			
			foreach (Database db in localDatabases)
			{
				SynchronizeTables(db);
				SynchronizeStoredProcs(db, includeSystemObjects);
			}
		}

		/// <summary>
		/// Add-only: tables gone from the server stay untouched. The reload after saving makes
		/// newly added tables get their columns synchronized too.
		/// </summary>
		public static void SynchronizeTables(Database database)
		{
			IList<String> liveTables = SourceProviderManager.Provider.GetServerTables(database.Name);
			IList<Table> localTables = DatabaseManager.GetTables(database);

			foreach (string live in liveTables)
			{
				Boolean boolFound = false;
				foreach (Table local in localTables)
				{
					if (String.Compare(local.Name, live) == 0)
					{
						boolFound = true;
						break;
					}
				}

				if (boolFound == false)
				{
					Table t = new Table();
					t.Name = live;
					t.Parent = database;
					DatabaseManager.SaveDbObject(t);
				}
			}

			localTables = DatabaseManager.GetTables(database);
			foreach (Table tbl in localTables)
			{
				SynchronizeColumns(database, tbl);
			}
		}

		/// <summary>
		/// Saves each live column with no persisted match, with the table as its parent. Persisted
		/// columns absent from the server are kept.
		/// </summary>
		public static void SynchronizeColumns(Database database, Table tbl)
		{			
			IList<String> liveColumns = SourceProviderManager.Provider.GetServerColumns(database.Name, tbl.Name);
			IList<Column> localColumns = DatabaseManager.GetColumns(database, tbl);

			foreach (string live in liveColumns)
			{
				Boolean boolFound = false;
				foreach (Column local in localColumns)
				{
					if (String.Compare(local.Name, live) == 0)
					{
						boolFound = true;
						break;
					}
				}

				if (boolFound == false)
				{
					Column c = new Column();
					c.Name = live;
					c.Parent = tbl;
					DatabaseManager.SaveDbObject(c);
				}
			}
		}

		public static void SynchronizeViews(Database database)
		{

			return;
		}

		/// <summary>
		/// Same add-only matching as for tables. includeSystemObjects is passed through to the
		/// source provider's list call, and new procedures are parented to the database.
		/// </summary>
		public static void SynchronizeStoredProcs(Database database, bool includeSystemObjects)
		{
			IList<String> liveStoredProcs = SourceProviderManager.Provider.GetServerStoredProcs(database.Name, includeSystemObjects);
			IList<StoredProc> localStoredProcs = DatabaseManager.GetStoredProcs(database);
			
			foreach (string live in liveStoredProcs)
			{
				Boolean boolFound = false;
				foreach (StoredProc local in localStoredProcs)
				{
					if (String.Compare(local.Name, live) == 0)
					{
						boolFound = true;
						break;
					}
				}

				if (boolFound == false)
				{
					StoredProc s = new StoredProc();
					s.Name = live;
					s.Parent = database;
					DatabaseManager.SaveDbObject(s);
				}
			}			
		}

		public static void SynchronizeFunctions(Database database)
		{
			return;
		}
	}
}
