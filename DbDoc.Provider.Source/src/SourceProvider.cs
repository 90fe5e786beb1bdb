/*
 * Defines the contract that a database-specific provider fulfils. A provider lists a server's
 * databases and, per database, its tables, stored procedures, functions, views and columns, and
 * exposes connection details and databases to skip. SourceProviderFactory finds and creates the
 * concrete subclasses and calls Initialize before returning them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace DbDoc.Provider.Source
{
    public abstract class SourceProvider
    {

        public string ExcludedDatabases
        {
            // Joins the subclass's list with a comma and a space, so a list of "a" and "b" yields
            // "a, b".
            get { return String.Join(", ", this.ExcludedDatabasesList); }
        }

        public abstract string ConnectionInfo
        { get; }

        public abstract string StorageName
        { get; }

        public abstract IEnumerable<string> ExcludedDatabasesList
        { get; }

        public abstract IList<string> GetServerDatabases();

        public abstract IList<string> GetServerTables(string database);
        public abstract IList<string> GetServerStoredProcs(string database);
        public abstract IList<string> GetServerStoredProcs(string database, bool includeSystemObjects);
        public abstract IList<string> GetServerFunctions(string database);
        public abstract IList<string> GetServerViews(string database);
        public abstract IList<string> GetServerColumns(string database, string table);

        public abstract void Initialize();

    }          //End Class

}          //End NameSpace
