/*
 * Models documented objects as a tree. Each DbObject carries a name, a deleted flag, a Comment and
 * a Parent, and each concrete kind reports its own DbObjectType. Children is what tree building
 * walks, and only Table overrides it to give its Columns. Database keeps its Tables and Procs in
 * separate lists, and its Children stays null.
 */
using System.Collections.Generic;

namespace DbDoc.BusinessObjects
{
	/// <summary>
	/// A documented object of the source server; Parent is the object it belongs to.
	/// </summary>
	public abstract class DbObject
	{
		private Comment comment = new Comment();

		public int Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public bool Deleted { get; set; }

		public abstract DbObjectType DbType { get; }

		public DbObject Parent { get; set; }

		public Comment Comment
		{
			get { return comment; }
			// Assigning null stores an empty Comment instead, so readers such as Program.Print can
			// use Comment.Text without checking Comment for null.
			set { comment = value ?? new Comment(); }
		}

		/// <summary>
		/// The object's child objects, null where it has none.
		/// </summary>
		public virtual IEnumerable<DbObject> Children
		{
			get { return null; }
		}
	}

	public class Database : DbObject
	{
		public override DbObjectType DbType { get { return DbObjectType.DATABASE; } }

		public IList<Table> Tables { get; set; }

		public IList<StoredProc> Procs { get; set; }
	}

	public class Table : DbObject
	{
		public override DbObjectType DbType { get { return DbObjectType.TABLE; } }

		public IList<Column> Columns { get; set; }

		public override IEnumerable<DbObject> Children
		{
			get { return Columns; }
		}
	}

	public class Column : DbObject
	{
		public override DbObjectType DbType { get { return DbObjectType.COLUMN; } }
	}

	public class View : DbObject
	{
		public override DbObjectType DbType { get { return DbObjectType.VIEW; } }
	}

	public class StoredProc : DbObject
	{
		public override DbObjectType DbType { get { return DbObjectType.STOREDPROC; } }
	}
}
