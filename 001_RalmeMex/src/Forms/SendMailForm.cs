// Issue 7: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	public class SendMailForm : Form
	{
		public string SendTo { get; set; }

		public string Subject { get; set; }
	}
}
