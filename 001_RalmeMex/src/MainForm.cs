/*
 * Builds the main window from a filling layout, a top menu and a bottom status bar, and runs the
 * close flow, an idle-policy loop and a background update check. WndProc marks WM_CLOSE requests
 * and forces an exit on session end. OnClosing then lets the exiting flag, the AskOnExit setting
 * or a CloseDialog decide between quitting, cancelling, or hiding to the notify icon.
 * CheckIdlePolicy reschedules itself every two seconds and compares idle time with minute-based
 * thresholds to set away, disconnect, lock or log off, while key processing records activity for
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using RalmeMex.Properties;
using System.Threading;
using System.Drawing.Drawing2D;
using RalmeMex.Controls;
using System.Runtime;

namespace RalmeMex
{
	public class MainForm : Form
	{		
		/// <summary>
		/// Windows message numbers tested in WndProc: a close request and the query sent before the
		/// session ends.
		/// </summary>
		private const int WM_CLOSE = 0x0010;
		private const int WM_QUERYENDSESSION = 0x0011;

		/// <summary>
		/// Once true, OnClosing lets the close go ahead without checking the setting or showing the
		/// dialog.
		/// </summary>
		private bool exiting;
		/// <summary>
		/// True only while WndProc is handling a WM_CLOSE, because every message resets it first.
		/// </summary>
		private bool shouldConfirmClose;
		/// <summary>
		/// Set only when the idle loop switched the status to AWAY, so renewed activity restores
		/// ONLINE only in that case.
		/// </summary>
		bool _autoawayset = false;
		/// <summary>
		/// Guards ShowLockForm against opening a second lock form while one is showing.
		/// </summary>
		bool _alertinglock = false;
		/// <summary>
		/// Stays true while the idle-disconnect prompt is open, so later ticks do not stack more
		/// prompts.
		/// </summary>
		bool _alertingdisconnect = false;
		
		private IContainer components;

		public string NotifyTitle   = "RalmeMex";
		public string RunBackgroundMessage   = "The application is still running in the background. \r\n Double-click the icon to restore the live chat window.\r\n Right click the icon for more options.";
		public string WelcomeTitle   = "Welcome to RalmeMex";
		public string WelcomeMessage  = "You can show or hide the main window by double-clicking this icon.";
		public string AutoLogoutMessage   = "You have been signed out. This service is set to sign out after {0} minutes of inactivity.";

		/// <summary>
		/// WinForms docks controls in reverse order of their index, so the menu and status bar
		/// added after the Fill layout take their edges first and the layout fills what remains.
		/// </summary>
		public MainForm()
		{
			MainLayout main = new MainLayout();
			main.Dock = DockStyle.Fill;
			Controls.Add(main);

			RalmeMex.Controls.MyMainMenu menu = new RalmeMex.Controls.MyMainMenu();
			menu.Dock = DockStyle.Top;
			Controls.Add(menu);

			RalmeMex.Controls.MyMainStatus stat = new RalmeMex.Controls.MyMainStatus();
			stat.Dock = DockStyle.Bottom;
			Controls.Add(stat);

			InitializeComponent();

			MyApp.Init(this);
		}

		//Welcome 
		public void ShowWelcome()
		{
			MyApp.ShowBalloonInfo(WelcomeTitle,WelcomeMessage);
		}
		
		/// <summary>
		/// Setting exiting before Close makes OnClosing skip both the AskOnExit check and the
		/// dialog.
		/// </summary>
		public void CloseAndExit()
		{
			exiting = true;
			Close();		
		}

		/// <summary>
		/// Marked obsolete as an error, so any outside call fails to compile and callers must use
		/// HideToNotifyIcon or Visible.
		/// </summary>
		[Obsolete("use HideToNotifyIcon or Visible instead", true)]
		new public void Hide()
		{
			base.Hide();
		}

		public void HideToNotifyIcon()
		{
			if(!this.Visible)
				return;
			
			base.Hide();		
		}

		//OnExit
		protected override void WndProc(ref Message m)
		{
			shouldConfirmClose = false;

			if (m.Msg == WM_CLOSE)
			{
				shouldConfirmClose = true;
			}
			if (m.Msg == WM_QUERYENDSESSION) //just exit for system maintenance
			{
				// Returning 1 allows the session to end; the form then closes without a dialog,
				// and base handling is skipped.
				m.Result = new IntPtr(1);
				CloseAndExit();
				return;
			}

			base.WndProc(ref m);

		}

		/// <summary>
		/// The base call runs first so Closing handlers can cancel. If exiting was never set and
		/// the message was not WM_CLOSE, the close goes ahead without asking.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			
			if (e.Cancel) return;
			if (exiting) return;

			//decision by setting
			if (MyApp.AppClient.PriPropEquals("False", "AskOnExit"))
			{
				exiting = true;
				return;
			}

			//decision by dialog- role
			if (shouldConfirmClose)
			{
				using (CloseDialog dlg = new CloseDialog())
				{
					dlg.ShowDialog(this);

					if (dlg.ExitApplication)
					{
						exiting = true;
						return;
					}
		
					// Any choice other than exit cancels the close, and the hide choice also sends
					// the window to the notify icon.
					e.Cancel = true;
				
					if (dlg.HideApplication)
					{
						HideToNotifyIcon();
						ShowRunBackMsg();
					}
				
				}
			}		
		}

		public void ShowRunBackMsg()
		{
			MyApp.ShowBalloonInfo(NotifyTitle,RunBackgroundMessage);
		}
		public void ToggleTopMost()
		{
			TopMost = !TopMost;
			// Stores the new state as the string "True" or "False".
			MyApp.AppClient.SetPrivateProperty("MainFormTopMost", TopMost.ToString());
			UpdateUI();
		}

		private void UpdateUI()
		{
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// Fixed size and position, scaled for DPI, replace the designer's ClientSize and
			// CenterScreen start.
			this.Width = MyApp.CalcSizeByDPI(1280);
			this.Height = MyApp.CalcSizeByDPI(680);
			this.Left = MyApp.CalcSizeByDPI(64);
			this.Top = MyApp.CalcSizeByDPI(30);

			CheckIdlePolicy();

			QueueCheckAutoUpdate();
			
		}

		void QueueCheckAutoUpdate()
		{
			ThreadPool.QueueUserWorkItem(CheckAutoUpdate);
		}

		/// <summary>
		/// Runs on a thread-pool thread. An exception from NeedUpdate counts as no update, and the
		/// check repeats after an hour.
		/// </summary>
		void CheckAutoUpdate(object state)
		{
			bool needupdate=false;
			try
			{
				needupdate = AutoUpdateUtility.NeedUpdate;
			}
			catch
			{
			}
			if(!needupdate)
			{
				AsyncManager.SetTimeout(TimeSpan.FromHours(1), QueueCheckAutoUpdate);
				return;
			}

			// When an update exists, the prompt comes after five seconds with No as the default
			// button; only an OK from UpdateForm closes the app.
			AsyncManager.SetTimeout(TimeSpan.FromSeconds(5), ()=>{
				if(this.IsDisposed)
					return;
				if(DialogResult.Yes != MessageBox.Show(this,"A new version of RalmeMex agent console is available. Would you like to quit this application and install it now?","Update", MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
					return;
				UpdateForm form = new UpdateForm();
				form.StartPosition = FormStartPosition.CenterParent;
				if(DialogResult.OK == form.ShowDialog(this))
				{
					this.CloseAndExit();
				}
			});
		}

		private void MainForm_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			
		}

		/// <summary>
		/// Each key that reaches dialog or command-key processing counts as activity for the idle
		/// checks.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			Program.SetActivity();
			return base.ProcessDialogKey(keyData);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Program.SetActivity();
			return base.ProcessCmdKey(ref msg, keyData);
		}

		void CheckIdlePolicy()
		{
			if (this.IsDisposed) return;

			// Rescheduled before any check, so the early returns below do not stop the loop; it
			// ends only once the form is disposed.
			AsyncManager.SetTimeout(TimeSpan.FromSeconds(2), CheckIdlePolicy);

			// Thresholds are minutes turned into seconds: an away timeout of 5 passes 300.
			if (Program.UseIdlePolicy(MyApp.IdlePolicyAwayTimeout * 60))
			{
				if (MyApp.AppClient.IsConnected() && !MyApp.AppClient.MyInfo.AppearOffline && MyApp.AppClient.MyInfo.OnlineStatus=="ONLINE" && !_autoawayset)
				{
					MyApp.AppClient.SetOnlineStatus("AWAY");
					_autoawayset = true;
				}

			}
			else
			{
				if (_autoawayset && MyApp.AppClient.IsConnected())
				{
					_autoawayset = false;
					MyApp.AppClient.SetOnlineStatus("ONLINE");
				}
			}

			if (Program.UseIdlePolicy(MyApp.IdlePolicyDisconnectTimeout * 60) && MyApp.AppClient.IsConnected())
			{
				MyApp.AppClient.Disconnect(false);

				// The prompt is modal. The return skips the lock and logout checks on this tick.
				if (!_alertingdisconnect)
				{
					_alertingdisconnect = true;

					if (MyApp.Confirm(this,"You have been signed out. This service is set to sign out after " + MyApp.IdlePolicyDisconnectTimeout.ToString() +  " minutes of inactivity. \r\n Click OK to connect to server or click Cancel to keep disconnecting.", "Idle"))
					{
						if (!MyApp.AppClient.IsConnected())
						{
							MyApp.AppClient_Connect(false);
						}
					}
					_alertingdisconnect = false;
					return;
				}
			}

			// The lock form is modal, so the loop's ticks keep arriving; _alertinglock stops a
			// second lock form.
			if (Program.UseIdlePolicy(MyApp.IdlePolicyLockTimeout * 60) && !_alertinglock)
			{
				ShowLockForm("Idle","Locked by idle timeout.");
				return;
			}

			if (Program.UseIdlePolicy(MyApp.IdlePolicyLogoutTimeout * 60))
			{
				// Marks the exit as a logoff, closes, and shows the sign-out notice 300 ms later.
				MyApp.Logoff = true;
				MyApp.MainForm.CloseAndExit();

				AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(300), ()=>{
					MyApp.Alert(string.Format(AutoLogoutMessage,MyApp.IdlePolicyLogoutTimeout), "Idle");
				});
			}
		}

		public void ShowLockForm(string reason, string message)
		{
			if (this._alertinglock) return;
			this._alertinglock = true;
			// The public Locked property is "1" only while the modal lock form is open, and it is
			// cleared with null afterwards.
			MyApp.AppClient.SetPublicProperty("Locked", "1");
			LockForm lockform = new LockForm();
			lockform.Text = message;
			lockform.ShowDialog(this);
			MyApp.AppClient.SetPublicProperty("Locked", null);
			this._alertinglock = false;
		}

		#region designer
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(896, 525);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RalmeMex";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.MainForm_PreviewKeyDown);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
