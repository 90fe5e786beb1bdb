/*
 * Tests the documentation store against a live server. xUnit builds the SynchronizedServer fixture
 * once for DocumentTests and shares it with every test in the class. The fixture creates databases
 * through Store, runs DatabaseManager.Synchronize twice and drops what remains on Dispose. The
 * tests read back what the syncs stored, browse tables and columns, and check that UpdateDbObject
 * keeps the creator while logging each replaced text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;
using Xunit;

namespace DbDoc.Tests
{
	/// <summary>
	/// Live databases made for this run, synchronized twice: one is dropped between the two
	/// syncs, one is excluded, and a procedure added before the second sync, which lists system
	/// procedures as well.
	/// </summary>
	public class SynchronizedServer : IDisposable
	{
		public readonly string Sales = Store.Name("sales");
		public readonly string Gone = Store.Name("gone");
		/// <summary>
		/// SettingsTests expects the source's excluded list to contain Store.Name("excluded"),
		/// which is why this database is never stored.
		/// </summary>
		public readonly string Excluded = Store.Name("excluded");

		public SynchronizedServer()
		{
			Store.Prepare();
			foreach (string name in new[] { Sales, Gone, Excluded })
			{
				Store.Execute("CREATE DATABASE " + name);
				Store.Execute("CREATE TABLE " + name + ".customers (id INT, name VARCHAR(50))");
			}
			Store.Execute("CREATE TABLE " + Sales + ".orders (id INT, customer INT, total DECIMAL(9,2))");
			Store.Execute("CREATE PROCEDURE " + Sales + ".list_customers() SELECT * FROM customers");
			// The first sync stores Sales and Gone, so Gone is already in the store when it is
			// dropped below.
			DatabaseManager.Synchronize();

			Store.Execute("DROP DATABASE " + Gone);
			Store.Execute("CREATE PROCEDURE " + Sales + ".list_orders() SELECT * FROM orders");
			// This is on for the second sync only. The finally block sets it back to "False" even
			// if the sync throws, so later tests see it off.
			SettingsManager.SaveSetting(new Setting { Key = "IncludeSystemObjects", DataType = "bool", RawValue = "True" });
			try
			{
				DatabaseManager.Synchronize();
			}
			finally
			{
				SettingsManager.SaveSetting(new Setting { Key = "IncludeSystemObjects", DataType = "bool", RawValue = "False" });
			}
		}

		public Database Stored(string name)
		{
			// Passing true also returns deleted databases, which is how the tests still find Gone
			// after its drop.
			return DatabaseManager.GetDatabases(true).SingleOrDefault(d => d.Name == name);
		}

		/// <summary>
		/// Gone is not dropped here because the constructor already dropped it.
		/// </summary>
		public void Dispose()
		{
			Store.Execute("DROP DATABASE " + Sales);
			Store.Execute("DROP DATABASE " + Excluded);
		}
	}

	public class DocumentTests : IClassFixture<SynchronizedServer>
	{
		private readonly SynchronizedServer server;

		public DocumentTests(SynchronizedServer server)
		{
			this.server = server;
		}

		[Fact]
		public void Synchronize_StoresTheLiveServer_SkipsExcluded_FlagsDropped()
		{
			Database sales = server.Stored(server.Sales);
			Assert.False(sales.Deleted);
			// One procedure was made before each sync, so both are expected. The names are sorted
			// because the stored order is not what is tested.
			Assert.Equal(new[] { "list_customers", "list_orders" }, sales.Procs.Select(p => p.Name).OrderBy(n => n));
			Assert.True(server.Stored(server.Gone).Deleted);
			Assert.Null(server.Stored(server.Excluded));
		}

		[Fact]
		public void Browse_GivesTablesWithTheirColumns()
		{
			Database sales = DatabaseManager.GetDatabases(false).Single(d => d.Name == server.Sales);
			IList<Table> tables = DatabaseManager.GetTables(sales);
			Assert.Equal(new[] { "customers", "orders" }, tables.Select(t => t.Name).OrderBy(n => n));
			Table orders = tables.Single(t => t.Name == "orders");
			Assert.Equal(new[] { "customer", "id", "total" }, DatabaseManager.GetColumns(sales, orders).Select(c => c.Name).OrderBy(n => n));
			Assert.Equal(2, DatabaseManager.GetStoredProcs(sales).Count);
			// Table.Children gives Columns, so the three columns of orders count 3.
			Assert.Equal(3, server.Stored(server.Sales).Tables.Single(t => t.Name == "orders").Children.Count());
		}

		[Fact]
		public void UpdateDbObject_StoresTheCommentWithItsCreator_AndLogsEachEarlierText()
		{
			Table customers = server.Stored(server.Sales).Tables.Single(t => t.Name == "customers");
			var first = new DateTime(2026, 1, 1, 9, 0, 0);
			// The first update replaces no text, so it logs nothing: three updates leave two
			// history entries.
			customers.Comment = new Comment { Text = "One row a customer.", CreatedBy = "ann", CreatedOn = first, ModifiedBy = "ann", ModifiedOn = first };
			DatabaseManager.UpdateDbObject(customers);
			customers.Comment.Text = "One row a customer, by id.";
			customers.Comment.ModifiedBy = "bob";
			customers.Comment.ModifiedOn = first.AddHours(1);
			DatabaseManager.UpdateDbObject(customers);
			customers.Comment.Text = "Customers.";
			customers.Comment.ModifiedOn = first.AddHours(2);
			DatabaseManager.UpdateDbObject(customers);

			Comment stored = server.Stored(server.Sales).Tables.Single(t => t.Name == "customers").Comment;
			Assert.Equal("Customers.", stored.Text);
			Assert.Equal("ann", stored.CreatedBy);
			Assert.Equal(first, stored.CreatedOn);
			var history = DatabaseManager.GetCommentsHistory(customers).ToList();
			// History leaves out the current text and lists newest first. Each entry keeps the
			// creator of the first save.
			Assert.Equal(new[] { "One row a customer, by id.", "One row a customer." }, history.Select(c => c.Text));
			Assert.Equal("ann", history[1].CreatedBy);
		}

		[Fact]
		public void GetCommentsHistory_ReadsACommentStoredWithoutItsCreatorOrTimes()
		{
			Table orders = server.Stored(server.Sales).Tables.Single(t => t.Name == "orders");
			// Only a DbObjectId and a Message are written, so the other columns read back as null.
			// This test uses orders and the one above uses customers, so their histories do not
			// mix.
			Store.Execute("INSERT INTO Comment (DbObjectId, Message) VALUES (@p0, @p1)", orders.Id, "Orders.");
			orders.Comment = new Comment { Text = "Orders of a customer.", CreatedBy = "ann", CreatedOn = DateTime.Now, ModifiedBy = "ann", ModifiedOn = DateTime.Now };
			DatabaseManager.UpdateDbObject(orders);

			Comment logged = Assert.Single(DatabaseManager.GetCommentsHistory(orders));
			Assert.Equal("Orders.", logged.Text);
			Assert.Null(logged.CreatedBy);
		}
	}
}
