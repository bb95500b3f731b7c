// Issue 6: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	public class MyChatTabGroup : UserControl
	{
		public MyChatTabGroup()
		{
			MyApp.Init(this);
		}

		public void ChatWith(ChatCustomer customer, bool monitor)
		{
		}

		public bool HasAgentsChat()
		{
			return false;
		}

		public void OpenAgentsChat()
		{
		}

		public void CloseAgentsChat()
		{
		}
	}
}
