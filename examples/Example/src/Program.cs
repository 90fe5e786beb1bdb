/*
 * A console run: with three arguments it stores the source, signs in when required and
 * synchronizes. With five it also sets the comment of the named database. It then prints each
 * stored database, deleted ones included, with its tables, columns and procedures, two spaces a
 * level. For a commented database it also prints the earlier comment texts. The exit code is 2 for
 * wrong arguments, 1 for a failed sign-in and 0 otherwise.
 */
using System;
using System.Linq;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;

namespace DbDoc.Example
{
	/// <summary>
	/// Uses the back end the way PowerDoc does: stores the source, signs in when required,
	/// synchronizes, documents a database when asked to, and prints the stored tree.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3 && args.Length != 5)
			{
				Console.Error.WriteLine("usage: Example.exe <source connection string> <user> <password> [<database> <comment>]");
				return 2;
			}

			// As SetupSource does; the source provider reads it when first used.
			SettingsManager.SaveSetting(new Setting { Key = "SourceConnectionString", DataType = "string", RawValue = args[0] });

			AppUser user = new AppUser { Username = Environment.UserName };
			if (SettingsManager.RequireLogin())
			{
				user = AppUserManager.Login(args[1], args[2]);
				if (user == null)
				{
					Console.Error.WriteLine("Sign-in failed.");
					return 1;
				}
			}

			Console.WriteLine("Source: {0}, store: {1}", DatabaseManager.SourceStorageName, DatabaseManager.PersistenceStorageName);
			DatabaseManager.Synchronize();

			Database documented = null;
			if (args.Length == 5)
			{
				// Single throws when no database, or more than one, has that name, so an unknown
				// name ends the run with an exception.
				documented = DatabaseManager.GetDatabases().Single(d => d.Name == args[3]);
				// Stamped as MainViewModel.UpdateSelectedObject stamps it.
				documented.Comment.Text = args[4];
				documented.Comment.ModifiedBy = user.Username;
				documented.Comment.ModifiedOn = DateTime.Now;
				// A Comment never given a creation time still has DateTime.MinValue, so the
				// creator and creation time are set once and kept on later runs.
				if (documented.Comment.CreatedOn == DateTime.MinValue)
				{
					documented.Comment.CreatedOn = DateTime.Now;
					documented.Comment.CreatedBy = user.Username;
				}
				DatabaseManager.UpdateDbObject(documented);
			}

			foreach (Database db in DatabaseManager.GetDatabases(true))
			{
				Print(0, "database", db, " deleted=" + db.Deleted);
				foreach (Table table in db.Tables)
				{
					Print(1, "table", table, "");
					foreach (Column column in table.Columns)
					{
						Print(2, "column", column, "");
					}
				}
				foreach (StoredProc proc in db.Procs)
				{
					Print(1, "procedure", proc, "");
				}
			}

			if (documented != null)
			{
				Console.WriteLine("History of {0}, newest first:", documented.Name);
				foreach (Comment comment in DatabaseManager.GetCommentsHistory(documented))
				{
					Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss} {1}: {2}", comment.ModifiedOn, comment.ModifiedBy, comment.Text);
				}
			}
			return 0;
		}

		private static void Print(int depth, string kind, DbObject obj, string flag)
		{
			// Example: depth 1, kind "table", name "orders" and no comment print "  table orders".
			// A comment adds " -- " and its text.
			Console.WriteLine("{0}{1} {2}{3}{4}", new string(' ', 2 * depth), kind, obj.Name, flag, obj.Comment.Text == null ? "" : " -- " + obj.Comment.Text);
		}
	}
}
