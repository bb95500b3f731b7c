using AngleSharp.Dom;
using mshtml;

namespace DLLItem
{
	/// <summary>One row of a TableControl: its cells' HTML and, under it, its details' HTML.</summary>
	public class TableRow
	{
		internal TableControl Table;
		internal IElement Element;
		internal IElement DetailElement;

		/// <summary>The inner HTML of the row's cell in the column.</summary>
		public virtual string GetCellHTML(string column, HTMLTableCell cell)
		{
			return "";
		}

		/// <summary>The inner HTML of the row's details, shown when the table's ShowDetails is set.</summary>
		public virtual string GetDetailHTML()
		{
			return "";
		}

		/// <summary>Draws the cells and the details again.</summary>
		public void UpdateAll()
		{
			if (Table != null)
				Table.UpdateRow(this);
		}
	}
}
