// Issue 6: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	public class GeoMap : UserControl
	{
		public GeoMap(ChatCustomer customer)
		{
		}
	}
}
