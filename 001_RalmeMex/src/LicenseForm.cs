// Issue 7: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex
{
	public class LicenseForm : Form
	{
	}
}
