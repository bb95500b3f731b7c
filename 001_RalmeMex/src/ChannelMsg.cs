using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>
	/// The conversation of one chat place: the lines that arrive (messages, system lines, nudges,
	/// and the chat so far on joining), who is typing, and the composer (HtmlBox) whose toolbar
	/// the chat's other actions join. What the agent writes goes out through the place's
	/// ChatClient, and the server sends it back as a line.
	/// </summary>
	public class ChannelMsg : UserControl
	{
		public string SendText = "Send";
		public string TypingText = "{0} is typing...";

		/// <summary>Raised for each new line that is not the agent's own.</summary>
		public event EventHandler NewEvent;

		public readonly HtmlEditBox HtmlBox = new HtmlEditBox();

		readonly TextBox _list = new TextBox() { Name = "messageList", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BackColor = SystemColors.Window };
		readonly Label _typing = new Label() { Name = "typingLabel", Dock = DockStyle.Bottom, AutoSize = false, ForeColor = Color.Gray };
		readonly ToolStripButton _send;
		ChatClient _client;
		DateTime _typingUntil;

		public ChannelMsg()
		{
			_typing.Height = MyApp.CalcSizeByDPI(18);
			HtmlBox.Dock = DockStyle.Bottom;
			HtmlBox.Height = MyApp.CalcSizeByDPI(100);
			_send = new ToolStripButton(SendText) { Name = "sendButton", Alignment = ToolStripItemAlignment.Right };
			_send.Click += delegate { SendNow(); };
			HtmlBox.ToolBar.Items.Add(_send);
			HtmlBox.Editor.KeyDown += Editor_KeyDown;
			HtmlBox.Editor.TextChanged += delegate
			{
				if (_client != null && HtmlBox.Editor.TextLength > 0)
					_client.SetIsTyping();
			};
			Controls.Add(_list);
			Controls.Add(_typing);
			Controls.Add(HtmlBox);
			MyApp.Init(this);
		}

		/// <summary>Whether the agent may only read (monitoring): the composer takes no text.</summary>
		public bool ReadOnly
		{
			get { return HtmlBox.Editor.ReadOnly; }
			set
			{
				HtmlBox.Editor.ReadOnly = value;
				_send.Enabled = !value;
			}
		}

		/// <summary>Shows the chat of the client's place, connected or not, and sends through it.</summary>
		public void SetClient(ChatClient client)
		{
			_client = client;
			client.AllEvent += client_AllEvent;
			this.Disposed += delegate { client.AllEvent -= client_AllEvent; };
		}

		/// <summary>Connects to the place (such as "SupportSession:{visitor id}") and shows its chat; the place is left when the control goes.</summary>
		public void LoadChannel(string location)
		{
			ChatClient client = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", location);
			SetClient(client);
			this.Disposed += delegate { client.Disconnect(true); };
			client.Connect();
		}

		void client_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "MESSAGE")
			{
				ChatMessage msg = (ChatMessage)info1;
				AppendLine(LineOf(msg));
				if (type != "NEW" || (msg.Sender != null && _client.IsMyInfo(msg.Sender.UserId)))
					return;
				if (msg.Sender != null)
					_typing.Text = "";
				if (NewEvent != null)
					NewEvent(this, EventArgs.Empty);
			}
			else if (name == "USER" && type == "TYPING")
			{
				ChatUser user = (ChatUser)info1;
				if (_client.IsMyInfo(user))
					return;
				_typing.Text = string.Format(TypingText, user.DisplayName ?? user.UserId);
				// The server repeats it every few seconds while the user types.
				DateTime until = _typingUntil = DateTime.Now.AddSeconds(5);
				AsyncManager.SetTimeout(TimeSpan.FromSeconds(5), delegate
				{
					if (_typingUntil == until && !IsDisposed)
						_typing.Text = "";
				});
			}
			else if (name == "CONNECTION" && type != "CONNECTING" && type != "READY" && type != "CONNECTED" && type != "DISCONNECT")
			{
				// ERROR (retrying) or the code that ended the connection.
				AppendLine(DateTime.Now.ToString("HH:mm") + " * " + type + (info1 == null ? "" : ": " + info1));
			}
		}

		/// <summary>"HH:mm Name: text"; a system line has a star for the name, a nudge shows as (BUZZ).</summary>
		public static string LineOf(ChatMessage msg)
		{
			string text = string.IsNullOrEmpty(msg.Text) && msg.Emotion != null ? "(" + msg.Emotion + ")" : msg.Text;
			string who = msg.Sender == null ? "*" : (msg.Sender.DisplayName ?? msg.Sender.UserId) + (msg.Whisper ? " (whisper)" : "") + ":";
			return msg.ClientTime.ToString("HH:mm") + " " + who + " " + text;
		}

		void AppendLine(string line)
		{
			if (_list.TextLength > 0)
				_list.AppendText(Environment.NewLine);
			_list.AppendText(line.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
		}

		void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter sends; Shift+Enter starts a new line.
			if (e.KeyCode == Keys.Enter && !e.Shift)
			{
				e.SuppressKeyPress = true;
				SendNow();
			}
		}

		void SendNow()
		{
			string text = HtmlBox.Editor.Text.Trim();
			if (text.Length == 0 || _client == null || ReadOnly)
				return;
			_client.SendMessage(text, MyUtility.HtmlEncode(text, true));
			HtmlBox.Editor.Clear();
			HtmlBox.Editor.Focus();
		}

		/// <summary>The composer: a toolbar over the text being written.</summary>
		public class HtmlEditBox : UserControl
		{
			public readonly ToolStrip ToolBar = new ToolStrip() { Name = "toolBar", GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };

			internal readonly TextBox Editor = new TextBox() { Name = "editor", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

			public HtmlEditBox()
			{
				Controls.Add(Editor);
				Controls.Add(ToolBar);
			}

			/// <summary>Puts the text where the caret is (a canned reply, for one).</summary>
			public void InsertText(string text)
			{
				int end = Editor.SelectionStart + text.Length;
				Editor.SelectedText = text;
				Editor.Focus();
				Editor.Select(end, 0);
			}
		}
	}
}
