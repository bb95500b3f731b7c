using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>
	/// "Set Max # of Chats" of the agent tree (administrators): how many chats the agent takes at
	/// once, the agent's private property MaxCustomers (0 or empty: no limit), which
	/// MyApp.CanHandleMoreCustomer reads. The agent's own is set directly; another agent's through
	/// the server's admin command SETAGENTPROPERTY.
	/// </summary>
	public class SetAgentForm : Form
	{
		public const string PropertyName = "MaxCustomers";

		public string AgentText = "Agent: {0}";
		public string MaxChatsText = "Max # of chats (0: no limit)";
		public string NotANumberText = "Please enter a whole number, 0 or more.";

		Label _agent = new Label() { Name = "agentLabel", AutoSize = false };
		TextBox _max = new TextBox() { Name = "maxTextBox" };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, AutoSize = false };
		string _userId;

		public SetAgentForm()
		{
			Text = "Set Max # of Chats";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(MyApp.CalcSizeByDPI(320), MyApp.CalcSizeByDPI(130));
			_agent.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(10), MyApp.CalcSizeByDPI(296), MyApp.CalcSizeByDPI(20));
			Label max = new Label() { Text = MaxChatsText, AutoSize = false };
			max.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(38), MyApp.CalcSizeByDPI(200), MyApp.CalcSizeByDPI(20));
			_max.SetBounds(MyApp.CalcSizeByDPI(218), MyApp.CalcSizeByDPI(36), MyApp.CalcSizeByDPI(90), MyApp.CalcSizeByDPI(22));
			_error.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(66), MyApp.CalcSizeByDPI(296), MyApp.CalcSizeByDPI(20));
			Button ok = new Button() { Name = "buttonOK", Text = "OK" };
			ok.SetBounds(MyApp.CalcSizeByDPI(128), MyApp.CalcSizeByDPI(94), MyApp.CalcSizeByDPI(85), MyApp.CalcSizeByDPI(26));
			ok.Click += ok_Click;
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(MyApp.CalcSizeByDPI(223), MyApp.CalcSizeByDPI(94), MyApp.CalcSizeByDPI(85), MyApp.CalcSizeByDPI(26));
			Controls.AddRange(new Control[] { _agent, max, _max, _error, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			MyApp.Init(this);
		}

		/// <summary>The agent to set; the own limit is shown (other agents' settings are not sent to this console).</summary>
		public void SetAgent(string userId, string name)
		{
			_userId = userId;
			_agent.Text = string.Format(AgentText, name);
			_max.Text = MyApp.AppClient.IsMyInfo(userId) ? MyApp.AppClient.MyInfo.PrivateProperties[PropertyName] ?? "" : "";
		}

		void ok_Click(object sender, EventArgs e)
		{
			int max;
			if (!int.TryParse(_max.Text.Trim(), out max) || max < 0)
			{
				_error.Text = NotANumberText;
				return;
			}
			if (MyApp.AppClient.IsMyInfo(_userId))
				MyApp.AppClient.SetPrivateProperty(PropertyName, max.ToString());
			else
				MyApp.AppClient.PushCTSMessage("LSADMIN_COMMAND", null, "SETAGENTPROPERTY", _userId, PropertyName, max.ToString());
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
