using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>Help > About: the console's name and version, and the site it is signed in to.</summary>
	public class AboutForm : Form
	{
		public string AboutText = "RalmeMex agent console\r\nVersion {0}\r\n\r\nRalmeMex ID: {1}\r\nServer: {2}";

		public AboutForm()
		{
			Text = "About RalmeMex";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(MyApp.CalcSizeByDPI(360), MyApp.CalcSizeByDPI(150));
			Label about = new Label() { Name = "aboutLabel", AutoSize = false };
			// {0} is the assembly version, {1} the site id and {2} the site URL. AboutText is read
			// here, so later changes to it are not shown.
			about.Text = string.Format(AboutText, Assembly.GetExecutingAssembly().GetName().Version, AppState.SiteId, AppState.SiteUrl);
			about.SetBounds(MyApp.CalcSizeByDPI(12), MyApp.CalcSizeByDPI(10), MyApp.CalcSizeByDPI(336), MyApp.CalcSizeByDPI(96));
			Button ok = new Button() { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
			ok.SetBounds(MyApp.CalcSizeByDPI(263), MyApp.CalcSizeByDPI(114), MyApp.CalcSizeByDPI(85), MyApp.CalcSizeByDPI(26));
			Controls.AddRange(new Control[] { about, ok });
			// OK is both the accept and the cancel button, so Enter and Esc both close the form.
			AcceptButton = CancelButton = ok;
			MyApp.Init(this);
		}
	}
}
