using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// Push Page: the page the agent shows the visitor. MySupportPanel sends COBROWSE_START and an
	/// UPDATE with each address (UrlChanged), and COBROWSE_STOP (CancelCoBrowse). The agent types
	/// another address and presses Go, or Stop; an address another agent in the chat pushes is
	/// followed. The page itself shows where there is a browser engine; under Mono, its address.
	/// </summary>
	public class CoBrowseCtrl : UserControl
	{
		public string HttpsWarning = "This is a secure (https) page. The visitor's browser may warn about it or refuse to show it in the chat window. Push it anyway?";
		public string GoText = "Go";
		public string StopText = "Stop pushing";
		public string ShownText = "The visitor is shown {0}";

		readonly ChatClient _client;
		readonly TextBox _address = new TextBox() { Name = "addressBox", Dock = DockStyle.Fill };
		readonly Label _shown = new Label() { Name = "shownLabel", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
		WebBrowser _browser;
		string _url;

		public event EventHandler UrlChanged;

		public event EventHandler CancelCoBrowse;

		public CoBrowseCtrl(ChatClient client)
		{
			_client = client;
			Panel bar = new Panel() { Dock = DockStyle.Top, Height = MyApp.CalcSizeByDPI(26) };
			Button go = new Button() { Name = "goButton", Text = GoText, Dock = DockStyle.Right, Width = MyApp.CalcSizeByDPI(50) };
			Button stop = new Button() { Name = "stopButton", Text = StopText, Dock = DockStyle.Right, Width = MyApp.CalcSizeByDPI(100) };
			go.Click += delegate { Go(_address.Text.Trim()); };
			stop.Click += delegate
			{
				if (CancelCoBrowse != null)
					CancelCoBrowse(this, EventArgs.Empty);
			};
			_address.KeyDown += delegate (object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
				{
					e.SuppressKeyPress = true;
					Go(_address.Text.Trim());
				}
			};
			bar.Controls.Add(_address);
			bar.Controls.Add(go);
			bar.Controls.Add(stop);
			if (HtmlControl.HasBrowser)
			{
				_browser = new WebBrowser() { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
				// Links the agent follows in the page are pushed too.
				_browser.Navigated += delegate (object sender, WebBrowserNavigatedEventArgs e) { Go(e.Url.ToString()); };
				Controls.Add(_browser);
			}
			else
			{
				Controls.Add(_shown);
			}
			Controls.Add(bar);
			MyApp.Init(this);
		}

		/// <summary>The address shown; setting it shows the page without telling anyone.</summary>
		public string Url
		{
			get { return _url; }
			set
			{
				_url = value;
				_address.Text = value;
				_shown.Text = string.Format(ShownText, value);
			}
		}

		/// <summary>Whether pushing the address needs the agent's consent first (an https page).</summary>
		public bool GetShowWarning(string url)
		{
			return (url ?? "").Trim().StartsWith("https:", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Shows the page, and from now on follows what others in the chat push.</summary>
		public void CoStart()
		{
			_client.AttachChatEvent("COBROWSE", client_Cobrowse);
			Navigate();
		}

		public void CoStop()
		{
			_client.DetachChatEvent("COBROWSE", client_Cobrowse);
			if (_browser != null)
				_browser.Navigate("about:blank");
		}

		void client_Cobrowse(string name, string type, object info1, object info2, object info3)
		{
			if (type == "COBROWSE_UPDATE" && (string)info1 != _url)
			{
				Url = (string)info1;
				Navigate();
			}
		}

		/// <summary>The agent's new address goes to the visitor.</summary>
		void Go(string url)
		{
			if (url.Length == 0 || url == _url || url == "about:blank")
				return;
			Url = url;
			Navigate();
			if (UrlChanged != null)
				UrlChanged(this, EventArgs.Empty);
		}

		void Navigate()
		{
			if (_browser != null && (_browser.Url == null || _browser.Url.ToString() != _url))
				_browser.Navigate(_url);
		}
	}
}
