// Issue 6: to be completed (compile-only: the members its callers use).
using System;
using System.Windows.Forms;

namespace RalmeMex
{
	public class ChannelMsg : UserControl
	{
		public event EventHandler NewEvent;

		public readonly HtmlEditBox HtmlBox = new HtmlEditBox();

		public class HtmlEditBox
		{
			public readonly ToolStrip ToolBar = new ToolStrip();
		}
	}
}
