using System;
using System.Collections.Generic;
using AngleSharp.Dom;
using mshtml;
using RalmeMex.Controls;

namespace DLLItem
{
	/// <summary>A column of a TableControl; Compare orders rows by it.</summary>
	public class TableColumn
	{
		public string Name;
		public string Title;
		public Comparison<TableRow> Compare;
	}

	/// <summary>
	/// A table of rows in an HTML page: a header of column titles, each row's cells as the row
	/// writes them, its details under it (ShowDetails), and a "no data" block while it is empty.
	/// Script in the rows' HTML reaches ExternalTarget as window.external.Target.
	/// </summary>
	public class TableControl : HtmlControl
	{
		readonly TableOption _option;
		readonly List<TableColumn> _columns = new List<TableColumn>();
		readonly List<TableRow> _rows = new List<TableRow>();

		/// <summary>Each row's details stand under it.</summary>
		public bool ShowDetails { get; set; }

		public TableControl(TableOption option)
		{
			_option = option;
			LoadHtml("<html><head><style>th{text-align:left}td{vertical-align:top}.detail td{padding-left:12px}</style></head><body>"
				+ "<table id='table' cellspacing='0' cellpadding='2' style='width:100%'><thead><tr id='header'></tr></thead>"
				+ "<tbody id='rows'></tbody></table><div id='nodata'></div></body></html>", null);
		}

		HTMLDocumentClass Doc
		{
			get { return (HTMLDocumentClass)Document; }
		}

		public void DisableSort()
		{
			_option.AllowSort = false;
		}

		public TableColumn AddColumn(string name, string title)
		{
			TableColumn column = new TableColumn() { Name = name, Title = title };
			_columns.Add(column);
			IElement th = Doc.Document.CreateElement("th");
			th.TextContent = title;
			Doc.Document.GetElementById("header").AppendChild(th);
			foreach (TableRow row in _rows)
				Render(row);
			Doc.NotifyChanged();
			return column;
		}

		/// <summary>The block shown while the table has no row.</summary>
		public IHTMLElement GetNoDataDiv()
		{
			return Doc.getElementById("nodata");
		}

		public int RowCount
		{
			get { return _rows.Count; }
		}

		/// <summary>The rows in table order.</summary>
		public TableRow[] Rows
		{
			get { return _rows.ToArray(); }
		}

		public TableRow[] GetRows()
		{
			return _rows.ToArray();
		}

		/// <summary>Adds the row at the end of the table, or with append false at its top.</summary>
		public void AddRow(TableRow row, bool append)
		{
			row.Table = this;
			row.Element = Doc.Document.CreateElement("tr");
			row.DetailElement = Doc.Document.CreateElement("tr");
			row.DetailElement.ClassName = "detail";
			Render(row);
			IElement body = Doc.Document.GetElementById("rows");
			if (append || _rows.Count == 0)
			{
				_rows.Add(row);
				body.AppendChild(row.Element);
			}
			else
			{
				body.InsertBefore(row.Element, _rows[0].Element);
				_rows.Insert(0, row);
			}
			body.InsertBefore(row.DetailElement, row.Element.NextSibling);
			Changed();
		}

		public void RemoveRow(TableRow row)
		{
			if (!_rows.Remove(row))
				return;
			row.Element.Remove();
			row.DetailElement.Remove();
			row.Table = null;
			Changed();
		}

		public void ClearRows()
		{
			foreach (TableRow row in _rows.ToArray())
				RemoveRow(row);
		}

		internal void UpdateRow(TableRow row)
		{
			Render(row);
			Doc.NotifyChanged();
		}

		void Render(TableRow row)
		{
			row.Element.InnerHtml = "";
			foreach (TableColumn column in _columns)
			{
				IElement td = Doc.Document.CreateElement("td");
				td.InnerHtml = row.GetCellHTML(column.Name, (HTMLTableCell)Doc.Wrap(td)) ?? "";
				row.Element.AppendChild(td);
			}
			row.DetailElement.InnerHtml = "";
			if (ShowDetails)
			{
				IElement td = Doc.Document.CreateElement("td");
				td.SetAttribute("colspan", Math.Max(1, _columns.Count).ToString());
				td.InnerHtml = row.GetDetailHTML() ?? "";
				row.DetailElement.AppendChild(td);
			}
		}

		void Changed()
		{
			Doc.Document.GetElementById("nodata").SetAttribute("style", _rows.Count == 0 ? "" : "display:none");
			Doc.NotifyChanged();
		}
	}
}
