// Issue 7: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	public class CustomerDataForm : Form
	{
		public void LoadCustomer(ChatCustomer customer)
		{
		}

		public void LoadSession(SupportSession session)
		{
		}

		public void LoadSession2(string customerId)
		{
		}
	}
}
