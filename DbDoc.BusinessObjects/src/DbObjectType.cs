namespace DbDoc.BusinessObjects
{
	/// <summary>
	/// The kind of a documented object, stored as its number in DbObjects.DbType.
	/// </summary>
	public enum DbObjectType
	{
		DATABASE,
		TABLE,
		VIEW,
		STOREDPROC,
		COLUMN
	}
}
