using System;

namespace DbDoc.BusinessObjects
{
	/// <summary>
	/// The documentation text of one object, with who wrote it and when.
	/// </summary>
	public class Comment
	{
		public int Id { get; set; }

		public string Text { get; set; }

		public string CreatedBy { get; set; }

		public DateTime CreatedOn { get; set; }

		public string ModifiedBy { get; set; }

		public DateTime ModifiedOn { get; set; }
	}
}
