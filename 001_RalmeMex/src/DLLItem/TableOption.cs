namespace DLLItem
{
	/// <summary>How a TableControl behaves.</summary>
	public class TableOption
	{
		/// <summary>Rows may be sorted by a column's Compare.</summary>
		public bool AllowSort = true;
	}
}
