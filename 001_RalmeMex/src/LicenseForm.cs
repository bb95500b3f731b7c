using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace RalmeMex
{
	/// <summary>
	/// Help > License: the site's licence as the main site's licence look-up (mlcws LoadLicense)
	/// reports it, or why it could not be had.
	/// </summary>
	public class LicenseForm : Form
	{
		public string LoadingText = "Loading the licence...";
		public string RefusedText = "The licence could not be loaded: {0}";
		public string LicenseText = "Licence: {0}\r\nExpires: {1}";

		Label _status = new Label() { Name = "statusLabel", AutoSize = false };

		public LicenseForm()
		{
			Text = "License";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(MyApp.CalcSizeByDPI(380), MyApp.CalcSizeByDPI(150));
			Label site = new Label() { Text = "RalmeMex ID: " + AppState.SiteId + "\r\nAgent: " + AppState.UserName, AutoSize = false };
			site.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(10), MyApp.CalcSizeByDPI(356), MyApp.CalcSizeByDPI(36));
			_status.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(50), MyApp.CalcSizeByDPI(356), MyApp.CalcSizeByDPI(54));
			_status.Text = LoadingText;
			Button ok = new Button() { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
			ok.SetBounds(MyApp.CalcSizeByDPI(283), MyApp.CalcSizeByDPI(114), MyApp.CalcSizeByDPI(85), MyApp.CalcSizeByDPI(26));
			Controls.AddRange(new Control[] { site, _status, ok });
			AcceptButton = CancelButton = ok;
			// The look-up runs on a pool thread so the dialog opens at once; LoadLicense touches
			// no control itself.
			Load += delegate { ThreadPool.QueueUserWorkItem(LoadLicense); };
			MyApp.Init(this);
		}

		void LoadLicense(object state)
		{
			string text;
			try
			{
				XElement response = Program.CallMainSite("LoadLicense", "hccid", AppState.SiteId, "agentname", AppState.UserName, "agentpwd", AppState.Password);
				XNamespace ns = response.Name.Namespace;
				string error = (string)response.Element(ns + "errormessage") ?? "";
				// Anything but "0", including a missing LoadLicenseResult element, counts as
				// refused; errormessage then gives the reason, or "unknown error" when it is empty
				// or absent.
				if ((string)response.Element(ns + "LoadLicenseResult") != "0")
					text = string.Format(RefusedText, error.Length > 0 ? error : "unknown error");
				else
					text = string.Format(LicenseText, (string)response.Element(ns + "licensetype"), (string)response.Element(ns + "expirydate"));
			}
			catch (Exception ex)
			{
				// A failed call shows in the same line as a refusal, with the exception's message.
				text = string.Format(RefusedText, ex.Message);
			}
			AsyncManager.AddCallback(delegate
			{
				// The dialog may have been closed before the answer comes back, so a disposed form
				// is left alone.
				if (!IsDisposed)
					_status.Text = text;
			});
		}
	}
}
