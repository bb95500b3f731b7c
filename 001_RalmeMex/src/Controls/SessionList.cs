// Issue 7: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	public class SessionList : UserControl
	{
		public event EventHandler SelectedSessionChanged;

		public event EventHandler NoLoadSessionPermission;

		public SupportSession GetSelectedSession()
		{
			return null;
		}

		public SupportSession[] GetSessions()
		{
			return new SupportSession[0];
		}

		public void AddSession(SupportSession session)
		{
		}

		public void ClearRows()
		{
		}
	}
}
