using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>
	/// The locked console (MainForm.ShowLockForm, on the idle policy's lock timeout): it stays over
	/// the main window until the signed-in agent's password is typed. Its Text says why it locked.
	/// </summary>
	public class LockForm : Form
	{
		public string AgentText = "Agent: {0}";
		public string PasswordText = "Password";
		public string UnlockText = "Unlock";
		public string EmptyPasswordText = "Please enter your password.";
		public string WrongPasswordText = "The password is not correct.";

		Label _reason = new Label() { Name = "reasonLabel", AutoSize = false };
		TextBox _password = new TextBox() { Name = "passwordTextBox", UseSystemPasswordChar = true };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, AutoSize = false };
		bool _unlocked;

		public LockForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(MyApp.CalcSizeByDPI(340), MyApp.CalcSizeByDPI(150));
			int x = MyApp.CalcSizeByDPI(12), w = MyApp.CalcSizeByDPI(316);
			_reason.SetBounds(x, MyApp.CalcSizeByDPI(10), w, MyApp.CalcSizeByDPI(20));
			Label agent = new Label() { Text = string.Format(AgentText, AppState.UserName), AutoSize = false };
			agent.SetBounds(x, MyApp.CalcSizeByDPI(32), w, MyApp.CalcSizeByDPI(20));
			Label password = new Label() { Text = PasswordText, AutoSize = false };
			password.SetBounds(x, MyApp.CalcSizeByDPI(58), MyApp.CalcSizeByDPI(80), MyApp.CalcSizeByDPI(20));
			_password.SetBounds(MyApp.CalcSizeByDPI(96), MyApp.CalcSizeByDPI(56), MyApp.CalcSizeByDPI(232), MyApp.CalcSizeByDPI(22));
			_error.SetBounds(x, MyApp.CalcSizeByDPI(86), w, MyApp.CalcSizeByDPI(20));
			Button unlock = new Button() { Name = "buttonUnlock", Text = UnlockText };
			unlock.SetBounds(MyApp.CalcSizeByDPI(238), MyApp.CalcSizeByDPI(112), MyApp.CalcSizeByDPI(90), MyApp.CalcSizeByDPI(26));
			unlock.Click += unlock_Click;
			Controls.AddRange(new Control[] { _reason, agent, password, _password, _error, unlock });
			// No CancelButton is set, so Esc does not close the lock.
			AcceptButton = unlock;
			MyApp.Init(this);
		}

		protected override void OnShown(EventArgs e)
		{
			// The caller sets Text after construction, so the reason is copied when the form is
			// shown, not in the constructor.
			_reason.Text = Text;
			_password.Focus();
			base.OnShown(e);
		}

		void unlock_Click(object sender, EventArgs e)
		{
			if (_password.Text.Length == 0)
			{
				_error.Text = EmptyPasswordText;
				return;
			}
			// Checked against the password kept from sign-in; the server is not asked.
			if (_password.Text != AppState.Password)
			{
				_error.Text = WrongPasswordText;
				// A wrong try clears the box so the next one starts empty.
				_password.Text = "";
				_password.Focus();
				return;
			}
			// Set before Close so OnFormClosing lets this close pass.
			_unlocked = true;
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>Only the password closes it (the program's own exit still does).</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only UserClosing (the close box, Alt+F4) is held back; closing for Windows shutdown,
			// the application's exit or the owner closing still goes through.
			if (!_unlocked && e.CloseReason == CloseReason.UserClosing)
				e.Cancel = true;
			base.OnFormClosing(e);
		}
	}
}
