/*
 * Builds the tree node for one database: a root with four fixed group nodes, Tables, Views,
 * Functions and Stored Procedures, added in that order. The constructor that takes a Database also
 * fills the Tables and Stored Procedures groups with one node per table and per procedure.
 */
using System.Collections.ObjectModel;
using DbDoc.BusinessObjects;

namespace DbDoc.PowerDoc.Model
{
    public class DatabaseModel : DbObjectModel
    {
        /// <summary>
        /// Builds the same four groups, all empty, with no Database behind them.
        /// </summary>
        public DatabaseModel() 
        {
            Children = new ObservableCollection<DbObjectModel>();
            var tables = new DbObjectModel() { Name = "Tables", Parent = this };
            var views = new DbObjectModel() { Name = "Views", Parent = this };
            var funcs = new DbObjectModel() { Name = "Functions", Parent = this };
            var procs = new DbObjectModel() { Name = "Stored Procedures", Parent = this };

            Children.Add(tables);
            Children.Add(views);
            Children.Add(funcs);
            Children.Add(procs);
        }

        public DatabaseModel(Database db) : base(db)
        {
            Children = new ObservableCollection<DbObjectModel>();
            var tables = new DbObjectModel() { Name = "Tables", Parent = this };
            var views = new DbObjectModel() { Name = "Views", Parent = this };
            var funcs = new DbObjectModel() { Name = "Functions", Parent = this };
            var procs = new DbObjectModel() { Name = "Stored Procedures", Parent = this };

            // UnderlyingDbObject is set from db by the base constructor, so it is cast back to
            // Database to read its lists. Only tables and procs are copied, and the Views and
            // Functions groups get no children here.
            foreach (var table in ((Database)UnderlyingDbObject).Tables)
            {
                tables.Children.Add(new DbObjectModel(table));
            }

            foreach (var proc in ((Database)UnderlyingDbObject).Procs)
            {
                procs.Children.Add(new DbObjectModel(proc));
            }

            Children.Add(tables);
            Children.Add(views);
            Children.Add(funcs);
            Children.Add(procs);
        }

    }
}
