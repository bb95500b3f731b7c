// Issue 6: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	public class CoBrowseCtrl : UserControl
	{
		public string HttpsWarning = "";

		public string Url { get; set; }

		public event EventHandler UrlChanged;

		public event EventHandler CancelCoBrowse;

		public CoBrowseCtrl(ChatClient client)
		{
		}

		public bool GetShowWarning(string url)
		{
			return false;
		}

		public void CoStart()
		{
		}

		public void CoStop()
		{
		}
	}
}
