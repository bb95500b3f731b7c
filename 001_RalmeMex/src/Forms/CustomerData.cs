// Issue 7: to be completed (compile-only: the members its callers use).
using System.Data;

namespace RalmeMex.Forms
{
	public class CustomerData : DataSet
	{
		public readonly NoteDataTable Note = new NoteDataTable();

		public void FromXml(string xml)
		{
		}

		public class NoteDataTable : DataTable
		{
			public int Count
			{
				get { return Rows.Count; }
			}

			public NoteRow this[int index]
			{
				get { return (NoteRow)Rows[index]; }
			}
		}

		public class NoteRow : DataRow
		{
			internal NoteRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string NoteText
			{
				get { return ""; }
			}
		}
	}
}
