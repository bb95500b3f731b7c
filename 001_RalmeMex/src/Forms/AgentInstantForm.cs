using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Whisper to one agent (the agent tree's Whisper, or a double-click on another agent): the
	/// private lines between the two of them while it is open, and a box to type the next one.
	/// </summary>
	public class AgentInstantForm : Form
	{
		public string TitleText = "Whisper to {0}";
		public string EmptyMessageText = "Please type a message.";

		ChatUser _agent;
		TextBox _history = new TextBox() { Name = "historyTextBox", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BackColor = SystemColors.Window };
		TextBox _input = new TextBox() { Name = "inputTextBox", Dock = DockStyle.Fill };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, Dock = DockStyle.Bottom, Height = MyApp.CalcSizeByDPI(18) };

		/// <summary>The open whisper window with the agent brought to the front, or a new one shown.</summary>
		public static void ActiveAgentInstantForm(ChatUser agent)
		{
			MyApp.ShowForm(Find(agent.UserId) ?? new AgentInstantForm(agent));
		}

		/// <summary>The open whisper window with the agent, or null.</summary>
		static AgentInstantForm Find(string userId)
		{
			return Application.OpenForms.OfType<AgentInstantForm>().FirstOrDefault(f => string.Equals(f._agent.UserId, userId, StringComparison.OrdinalIgnoreCase));
		}

		AgentInstantForm(ChatUser agent)
		{
			_agent = agent;
			Text = string.Format(TitleText, agent.DisplayName);
			ClientSize = new Size(MyApp.CalcSizeByDPI(380), MyApp.CalcSizeByDPI(300));
			TableLayoutPanel bottom = new TableLayoutPanel() { Dock = DockStyle.Bottom, ColumnCount = 2, Height = MyApp.CalcSizeByDPI(32) };
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			Button send = new Button() { Name = "buttonSend", Text = "Send" };
			send.Click += send_Click;
			bottom.Controls.Add(_input, 0, 0);
			bottom.Controls.Add(send, 1, 0);
			Controls.Add(_history);
			Controls.Add(bottom);
			Controls.Add(_error);
			AcceptButton = send;
			ActiveControl = _input;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			MyApp.Init(this);
		}

		/// <summary>
		/// A whisper to this agent from another (the agent tree passes every USER_MESSAGE on):
		/// when no window with the sender is open, one is shown with the line in it.
		/// </summary>
		public static void ShowWhisper(string[] args)
		{
			ChatClient client = MyApp.AppClient;
			if (args == null || args.Length < 8 || args[7] != "1" || !client.IsMyInfo(args[5]) || client.IsMyInfo(args[1]))
				return;
			ChatUser sender = client.FindUser(args[1]);
			if (sender == null || Find(sender.UserId) != null)
				return;
			AgentInstantForm form = new AgentInstantForm(sender);
			form.Show();
			form.AddLine(args);
		}

		void send_Click(object sender, EventArgs e)
		{
			string text = _input.Text.Trim();
			if (text.Length == 0)
			{
				_error.Text = EmptyMessageText;
				return;
			}
			_error.Text = "";
			MyApp.AppClient.SendWhisperMessage(_agent.UserId, text, MyUtility.HtmlEncode(text, true));
			_input.Text = "";
		}

		/// <summary>A whisper line (args: guid, user id, name, text, html, target id, target name, whisper) from or to this agent.</summary>
		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			string[] args = info1 as string[];
			if (name != "RAWSTCMSG" || type != "USER_MESSAGE" || args == null || args.Length < 8 || args[7] != "1")
				return;
			ChatClient client = MyApp.AppClient;
			bool fromAgent = string.Equals(args[1], _agent.UserId, StringComparison.OrdinalIgnoreCase) && client.IsMyInfo(args[5]);
			bool toAgent = client.IsMyInfo(args[1]) && string.Equals(args[5], _agent.UserId, StringComparison.OrdinalIgnoreCase);
			if (fromAgent || toAgent)
				AddLine(args);
		}

		void AddLine(string[] args)
		{
			_history.AppendText(DateTime.Now.ToString("HH:mm") + " " + args[2] + ": " + args[3] + "\r\n");
		}
	}
}
