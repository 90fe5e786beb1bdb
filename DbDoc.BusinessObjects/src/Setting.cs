namespace DbDoc.BusinessObjects
{
	/// <summary>
	/// A stored setting: its text in RawValue, the type to read it as in DataType.
	/// </summary>
	public class Setting
	{
		public int Id { get; set; }

		public string Key { get; set; }

		public string RawValue { get; set; }

		public string DataType { get; set; }

		/// <summary>
		/// RawValue read as its DataType: a "bool" setting gives a bool, any other its text.
		/// </summary>
		public object Value
		{
			get { return DataType == "bool" ? (object)bool.Parse(RawValue) : RawValue; }
		}
	}
}
