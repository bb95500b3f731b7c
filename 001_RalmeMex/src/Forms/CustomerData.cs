using System;
using System.Data;
using System.IO;

namespace RalmeMex.Forms
{
	/// <summary>
	/// What the server keeps on a visitor, as LSAGENT_COMMAND CUSTOMERDATA and SESSIONDATA bring
	/// it: &lt;CustomerData&gt;&lt;Note&gt;&lt;NoteText&gt;..&lt;/NoteText&gt;&lt;/Note&gt;...&lt;/CustomerData&gt;.
	/// </summary>
	public class CustomerData : DataSet
	{
		public readonly NoteDataTable Note = new NoteDataTable();

		public CustomerData()
		{
			DataSetName = "CustomerData";
			Tables.Add(Note);
		}

		/// <summary>Takes the rows of the XML in place of the ones held; empty text leaves none.</summary>
		public void FromXml(string xml)
		{
			Clear();
			if (!string.IsNullOrEmpty(xml))
				ReadXml(new StringReader(xml), XmlReadMode.IgnoreSchema);
		}

		public class NoteDataTable : DataTable
		{
			public NoteDataTable() : base("Note")
			{
				Columns.Add("NoteText", typeof(string));
			}

			public int Count
			{
				get { return Rows.Count; }
			}

			public NoteRow this[int index]
			{
				get { return (NoteRow)Rows[index]; }
			}

			protected override Type GetRowType()
			{
				return typeof(NoteRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new NoteRow(builder);
			}
		}

		public class NoteRow : DataRow
		{
			internal NoteRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string NoteText
			{
				get { return IsNull("NoteText") ? "" : (string)this["NoteText"]; }
			}
		}
	}
}
