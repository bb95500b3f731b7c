using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>Asked when the main window is closed: exit, keep running in the notification area, or cancel.</summary>
	public class CloseDialog : Form
	{
		public string QuestionText = "Do you want to exit RalmeMex, or keep it running in the notification area?";
		public string ExitText = "Exit";
		public string HideText = "Hide";
		public string CancelText = "Cancel";

		/// <summary>The agent chose to exit.</summary>
		public bool ExitApplication { get; private set; }

		/// <summary>The agent chose to hide the window to the tray.</summary>
		public bool HideApplication { get; private set; }

		public CloseDialog()
		{
			Text = "RalmeMex";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(MyApp.CalcSizeByDPI(380), MyApp.CalcSizeByDPI(100));

			// The text fields are read here, so changing them after construction has no effect on
			// the dialog.
			Label question = new Label() { Text = QuestionText, Left = MyApp.CalcSizeByDPI(12), Top = MyApp.CalcSizeByDPI(12), Width = MyApp.CalcSizeByDPI(356), Height = MyApp.CalcSizeByDPI(40) };
			Button exit = AddButton("buttonExit", ExitText, 0, delegate { ExitApplication = true; });
			Button hide = AddButton("buttonHide", HideText, 1, delegate { HideApplication = true; });
			Button cancel = AddButton("buttonCancel", CancelText, 2, null);
			Controls.Add(question);
			// Enter exits and Esc cancels; cancel leaves both flags false.
			AcceptButton = exit;
			CancelButton = cancel;
			MyApp.Init(this);
		}

		Button AddButton(string name, string text, int index, EventHandler click)
		{
			Button button = new Button() { Name = name, Text = text, Width = MyApp.CalcSizeByDPI(90), Top = MyApp.CalcSizeByDPI(62) };
			// Three 100-pixel slots are counted from the right edge. At a scale of one with width
			// 380, the lefts are 80, 180 and 280.
			button.Left = ClientSize.Width - (3 - index) * MyApp.CalcSizeByDPI(100);
			if (click != null)
				button.Click += click;
			// This runs after the choice's handler, so the flag is set before the dialog closes.
			button.Click += delegate { Close(); };
			Controls.Add(button);
			return button;
		}
	}
}
