using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using RalmeMex.Controls;

namespace RalmeMex
{
	/// <summary>
	/// The console's process-wide parts: the signed-in client, addresses and cookies (kept on
	/// AppState), the main window with its tray icon, the dialogs, DPI scaling and the visitor
	/// actions that several controls share.
	/// </summary>
	public static class MyApp
	{
		public static MainForm MainForm;
		public static MyChatTabGroup ChatTabGroup;

		/// <summary>Set when the agent logs off, so the program signs in again after the main window closes.</summary>
		public static bool Logoff;

		/// <summary>The site's settings read at sign-in, then the application config's.</summary>
		public static readonly SettingList Settings = new SettingList();

		public static string InviteMessageText = "Please type the invitation message";

		public static ChatClient AppClient
		{
			get { return AppState.AppClient; }
			set { AppState.AppClient = value; }
		}

		public static string SiteUrl
		{
			get { return AppState.SiteUrl; }
		}

		public static string RalmeMexWebsite
		{
			get { return AppState.RalmeMexWebsite; }
		}

		public static CookieContainer AppCookie
		{
			get { return AppState.AppCookie; }
		}

		public static string LoginToSubsiteUrl(string path)
		{
			return AppState.LoginToSubsiteUrl(path);
		}

		/// <summary>The main site's address without the closing slash.</summary>
		public static string GetMainSiteUrlBase()
		{
			return (AppState.RalmeMexWebsite ?? "").TrimEnd('/');
		}

		/// <summary>A path under the program's folder (Languages, templates, Sound).</summary>
		public static string CombineBaseDir(string path)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
		}

		// ---- idle policy (minutes, from the site's settings; 0 is off) ----

		public static int IdlePolicyAwayTimeout
		{
			get { return SettingMinutes("IdlePolicyAwayTimeout"); }
		}

		public static int IdlePolicyDisconnectTimeout
		{
			get { return SettingMinutes("IdlePolicyDisconnectTimeout"); }
		}

		public static int IdlePolicyLockTimeout
		{
			get { return SettingMinutes("IdlePolicyLockTimeout"); }
		}

		public static int IdlePolicyLogoutTimeout
		{
			get { return SettingMinutes("IdlePolicyLogoutTimeout"); }
		}

		static int SettingMinutes(string name)
		{
			int minutes;
			return int.TryParse(Settings[name], out minutes) ? minutes : 0;
		}

		// ---- forms and controls ----

		/// <summary>
		/// Every form and control of the console calls this once built: texts written "@KEY" take
		/// the display language's text, and the main window and the chat tabs are kept here.
		/// </summary>
		public static void Init(Control ctrl)
		{
			if (ctrl is MainForm)
				SetMainForm((MainForm)ctrl);
			if (ctrl is MyChatTabGroup)
				ChatTabGroup = (MyChatTabGroup)ctrl;
			Localize(ctrl);
		}

		static void Localize(Control ctrl)
		{
			if (IsKey(ctrl.Text))
				ctrl.Text = Localizer.Instance.GetString(ctrl.Text.Substring(1));
			if (ctrl is ToolStrip)
				foreach (ToolStripItem item in ((ToolStrip)ctrl).Items)
					Localize(item);
			foreach (Control child in ctrl.Controls)
				Localize(child);
		}

		static void Localize(ToolStripItem item)
		{
			if (IsKey(item.Text))
				item.Text = Localizer.Instance.GetString(item.Text.Substring(1));
			if (item is ToolStripDropDownItem)
				foreach (ToolStripItem sub in ((ToolStripDropDownItem)item).DropDownItems)
					Localize(sub);
		}

		static bool IsKey(string text)
		{
			return text != null && text.Length > 1 && text[0] == '@';
		}

		/// <summary>The open form of the type, brought to the front, or a new one shown.</summary>
		public static T ShowSingletonForm<T>() where T : Form, new()
		{
			T form = Application.OpenForms.OfType<T>().FirstOrDefault() ?? new T();
			ShowForm(form);
			return form;
		}

		/// <summary>Shows the form in front, restored when it is minimized.</summary>
		public static void ShowForm(Form form)
		{
			form.Show();
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Activate();
		}

		/// <summary>A window that shows what the console traces (AppState.LogToServer).</summary>
		public static void ShowDebugForm()
		{
			Form form = new Form() { Text = "Debug", Width = CalcSizeByDPI(600), Height = CalcSizeByDPI(400) };
			TextBox box = new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
			form.Controls.Add(box);
			TextBoxTraceListener listener = new TextBoxTraceListener(box);
			Trace.Listeners.Add(listener);
			form.FormClosed += delegate { Trace.Listeners.Remove(listener); };
			form.Show();
		}

		class TextBoxTraceListener : TraceListener
		{
			TextBox _box;

			public TextBoxTraceListener(TextBox box)
			{
				_box = box;
			}

			public override void Write(string message)
			{
				if (_box.IsHandleCreated)
					_box.BeginInvoke((MethodInvoker)delegate { _box.AppendText(message); });
			}

			public override void WriteLine(string message)
			{
				Write(message + Environment.NewLine);
			}
		}

		/// <summary>An object's properties and fields in a property grid.</summary>
		public static void ShowPropertyGrid(string name, object obj)
		{
			Form form = new Form() { Text = name, Width = CalcSizeByDPI(500), Height = CalcSizeByDPI(600) };
			form.Controls.Add(new PropertyGrid() { Dock = DockStyle.Fill, SelectedObject = WrappedObject.Wrap(obj) });
			form.Show();
		}

		// ---- dialogs ----

		public static void Alert(string msg, string title)
		{
			MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void Alert(IWin32Window owner, string msg, string title)
		{
			MessageBox.Show(owner, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool Confirm(IWin32Window owner, string msg, string title)
		{
			return MessageBox.Show(owner, msg, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
		}

		/// <summary>Asks for a line of text; null when cancelled.</summary>
		public static string Prompt(IWin32Window owner, string msg, string title)
		{
			return Prompt(owner, msg, title, "");
		}

		public static string Prompt(IWin32Window owner, string msg, string title, string defaultValue)
		{
			using (Form form = new Form())
			{
				form.Text = title;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(CalcSizeByDPI(360), CalcSizeByDPI(110));
				Label label = new Label() { Text = msg, Left = CalcSizeByDPI(10), Top = CalcSizeByDPI(10), Width = CalcSizeByDPI(340), Height = CalcSizeByDPI(30) };
				TextBox box = new TextBox() { Name = "promptTextBox", Text = defaultValue ?? "", Left = CalcSizeByDPI(10), Top = CalcSizeByDPI(42), Width = CalcSizeByDPI(340) };
				Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Left = CalcSizeByDPI(190), Top = CalcSizeByDPI(75), Width = CalcSizeByDPI(75) };
				Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = CalcSizeByDPI(275), Top = CalcSizeByDPI(75), Width = CalcSizeByDPI(75) };
				form.Controls.AddRange(new Control[] { label, box, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				return form.ShowDialog(owner) == DialogResult.OK ? box.Text : null;
			}
		}

		public static string PromptEmail(IWin32Window owner, string title, string msg)
		{
			return Prompt(owner, msg, title);
		}

		// ---- DPI ----

		static int _realdpi;

		/// <summary>The screen's scale in percent: 100 at 96 DPI, 150 at 144 DPI.</summary>
		public static int RealDPI
		{
			get
			{
				if (_realdpi == 0)
				{
					using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
						_realdpi = (int)Math.Round(g.DpiX * 100 / 96);
				}
				return _realdpi;
			}
		}

		/// <summary>A size designed for 96 DPI, scaled to the screen.</summary>
		public static int CalcSizeByDPI(int size)
		{
			return size * RealDPI / 100;
		}

		// ---- visitors ----

		/// <summary>Takes the waiting visitor and opens the chat with them.</summary>
		public static void DoAcceptCustomer(string customerId)
		{
			AppClient.AcceptCustomer(customerId);
			ChatCustomer customer = AppClient.FindCustomer(customerId);
			if (customer != null && ChatTabGroup != null)
				ChatTabGroup.ChatWith(customer, false);
		}

		/// <summary>Invites a browsing visitor to chat; with prompt the agent types the invitation first.</summary>
		public static void DoInviteCustomer(string customerId, bool prompt)
		{
			string message = "";
			if (prompt)
			{
				message = Prompt(MainForm, InviteMessageText, "Invite");
				if (message == null)
					return;
			}
			AppClient.InviteCustomer(customerId, message);
		}

		/// <summary>
		/// Whether the agent can take one more chat: connected, and under the MaxCustomers limit of
		/// the agent's own settings (no limit when it is unset or 0).
		/// </summary>
		public static bool CanHandleMoreCustomer()
		{
			if (!AppClient.IsConnected() || AppClient.MyInfo == null)
				return false;
			int max;
			if (!int.TryParse(AppClient.MyInfo.PrivateProperties[SetAgentForm.PropertyName], out max) || max <= 0)
				return true;
			return AppClient.Customers.Count(c => c.Status == "SERVICE" && AppClient.IsMyInfo(c.AgentUserId)) < max;
		}

		public static void PlaySound(string soundName)
		{
			// MyUtility plays through winmm (MCI), which only Windows has.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				MyUtility.PlaySound(soundName);
		}

		// ---- connection ----

		public static void AppClient_Connect()
		{
			AppClient_Connect(true);
		}

		/// <summary>
		/// Connects the client again. With relogon the agent is signed in again first: a sign-in
		/// that lapsed, or that the server ended (Change To Offline), refuses the connection.
		/// </summary>
		public static void AppClient_Connect(bool relogon)
		{
			ChatClient client = AppClient;
			if (!relogon)
			{
				client.Connect();
				return;
			}
			ThreadPool.QueueUserWorkItem(delegate
			{
				string error;
				try
				{
					error = Program.LogOn(AppState.UserName, AppState.Password);
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
				AsyncManager.AddCallback(delegate
				{
					if (error != null)
						Alert(error, "Connect");
					else if (client == AppClient)
						client.Connect();
				});
			});
		}

		// ---- tray icon ----

		static NotifyIcon _tray;
		static EventHandler _balloonClick;
		static string _balloonIconName;
		static ToolStripMenuItem _balloonButton;

		public static string TrayOpenText = "Open RalmeMex";
		public static string TrayExitText = "Exit";

		static void SetMainForm(MainForm form)
		{
			MainForm = form;
			NotifyIcon tray = new NotifyIcon() { Text = form.Text, Icon = form.Icon };
			tray.ContextMenuStrip = new ContextMenuStrip();
			tray.ContextMenuStrip.Items.Add(TrayOpenText, null, delegate { ShowForm(form); });
			tray.ContextMenuStrip.Items.Add(TrayExitText, null, delegate { form.CloseAndExit(); });
			// Double-clicking shows or hides the main window.
			tray.DoubleClick += delegate
			{
				if (form.Visible)
					form.HideToNotifyIcon();
				else
					ShowForm(form);
			};
			tray.BalloonTipClicked += delegate (object sender, EventArgs e)
			{
				if (_balloonClick != null)
					_balloonClick(sender, e);
			};
			tray.Visible = true;
			form.FormClosed += delegate
			{
				tray.Visible = false;
				tray.Dispose();
				if (_tray == tray)
					_tray = null;
			};
			_tray = tray;
		}

		public static void ShowBalloonInfo(string title, string msg)
		{
			ShowBalloonInfo(10000, title, msg, null);
		}

		/// <summary>
		/// A balloon at the tray icon; click runs when it is clicked. The balloon shows with the next
		/// pump, so SetBalloonIconName and SetBalloonButton called right after still apply to it.
		/// </summary>
		public static void ShowBalloonInfo(int timeout, string title, string msg, EventHandler click)
		{
			if (_tray == null)
				return;
			_balloonClick = click;
			_balloonIconName = null;
			SetBalloonButton(null, null);
			NotifyIcon tray = _tray;
			AsyncManager.AddCallback(delegate
			{
				if (tray != _tray)
					return;
				ToolTipIcon icon = ToolTipIcon.None;
				if (_balloonIconName == "request")
					icon = ToolTipIcon.Info;
				else if (_balloonIconName != null)
					Enum.TryParse(_balloonIconName, true, out icon);
				tray.BalloonTipTitle = title;
				tray.BalloonTipText = msg;
				tray.BalloonTipIcon = icon;
				tray.ShowBalloonTip(timeout);
			});
		}

		/// <summary>The balloon's icon: "request" (a visitor waiting), "info", "warning" or "error".</summary>
		public static void SetBalloonIconName(string name)
		{
			_balloonIconName = name;
		}

		/// <summary>
		/// A button for the balloon's action. Tray balloons have no buttons, so it stands first in
		/// the tray icon's menu until the next balloon.
		/// </summary>
		public static void SetBalloonButton(string text, EventHandler click)
		{
			if (_balloonButton != null)
			{
				_balloonButton.Owner?.Items.Remove(_balloonButton);
				_balloonButton = null;
			}
			if (_tray == null || text == null)
				return;
			ToolStripMenuItem button = new ToolStripMenuItem(text);
			button.Click += delegate (object sender, EventArgs e)
			{
				SetBalloonButton(null, null);
				click(sender, e);
			};
			_tray.ContextMenuStrip.Items.Insert(0, button);
			_balloonButton = button;
		}

		/// <summary>
		/// Settings by name (null when missing): the site's, read at sign-in, before the application
		/// config's appSettings.
		/// </summary>
		public class SettingList : IEnumerable<KeyValuePair<string, string>>
		{
			public string this[string name]
			{
				get
				{
					string value;
					return AppState.Settings.TryGetValue(name, out value) ? value : ConfigurationManager.AppSettings[name];
				}
			}

			public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
			{
				List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>(AppState.Settings);
				foreach (string key in ConfigurationManager.AppSettings.AllKeys)
					if (!AppState.Settings.ContainsKey(key))
						list.Add(new KeyValuePair<string, string>(key, ConfigurationManager.AppSettings[key]));
				return list.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
