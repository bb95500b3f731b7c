using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AngleSharp.Dom;
using mshtml;

namespace RalmeMex.Controls
{
	/// <summary>
	/// Shows an HTML page whose DOM the code reads and scripts through Document (an mshtml
	/// document). The system browser renders it where there is one; Mono has no browser engine, so
	/// there the control shows the page's text, with its buttons as buttons that run their onclick.
	/// The page's script sees window.external.Target as ExternalTarget.
	/// </summary>
	public class HtmlControl : UserControl
	{
		/// <summary>Whether the system has a browser engine for WebBrowser (Mono has none).</summary>
		internal static readonly bool HasBrowser = Type.GetType("Mono.Runtime") == null;

		HTMLDocumentClass _doc;
		WebBrowser _browser;
		FlowLayoutPanel _view;
		bool _renderQueued;
		readonly External _external = new External();

		/// <summary>The page takes the control's font.</summary>
		public bool ApplyControlStyle { get; set; }

		/// <summary>The page is zoomed to the screen's DPI when loaded.</summary>
		public bool ApplyDPIZoom { get; set; } = true;

		/// <summary>What the page's script reaches as window.external.Target.</summary>
		public object ExternalTarget
		{
			get { return _external.Target; }
			set { _external.Target = value; }
		}

		/// <summary>The page, an mshtml.DispHTMLDocument.</summary>
		public object Document
		{
			get { return _doc; }
		}

		public HtmlControl()
		{
			if (HasBrowser)
			{
				_browser = new WebBrowser() { Dock = DockStyle.Fill, ObjectForScripting = _external, ScriptErrorsSuppressed = true };
				Controls.Add(_browser);
			}
			else
			{
				_view = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = Color.White };
				_view.Resize += delegate { FitLabels(); };
				Controls.Add(_view);
			}
			LoadHtml("<html><body></body></html>", null);
		}

		/// <summary>Loads the page from a file; the load has ended when this returns, whether or not waitComplete is set.</summary>
		public void LoadDocument(string path, bool waitComplete)
		{
			LoadHtml(File.ReadAllText(path), new Uri(Path.GetFullPath(path)).AbsoluteUri);
		}

		/// <summary>An empty page with the text in it.</summary>
		public void LoadAboutBlank(string text)
		{
			LoadHtml("<html><body>" + MyUtility.HtmlEncode(text, true) + "</body></html>", null);
		}

		protected void LoadHtml(string html, string url)
		{
			_doc = new HTMLDocumentClass(html, url, _external);
			if (ApplyControlStyle)
				_doc.body.setAttribute("style", "font-family:'" + Font.Name + "';font-size:" + Math.Round(Font.SizeInPoints) + "pt");
			if (ApplyDPIZoom && MyApp.RealDPI > 100)
				((IHTMLStyle3)_doc.body.style).zoom = Convert.ToString(MyApp.RealDPI / 100f, System.Globalization.CultureInfo.InvariantCulture);
			_doc.Changed += delegate { QueueRender(); };
			Render();
		}

		/// <summary>Changes come in runs (a script call per field): the page is drawn again once, on the next pump.</summary>
		void QueueRender()
		{
			if (_renderQueued)
				return;
			_renderQueued = true;
			HTMLDocumentClass doc = _doc;
			AsyncManager.AddCallback(delegate
			{
				_renderQueued = false;
				if (doc == _doc && !IsDisposed)
					Render();
			});
		}

		void Render()
		{
			if (_browser != null)
			{
				_browser.DocumentText = _doc.Document.DocumentElement.OuterHtml;
				return;
			}
			_view.SuspendLayout();
			while (_view.Controls.Count > 0)
				_view.Controls[0].Dispose();
			StringBuilder text = new StringBuilder();
			FlowLayoutPanel buttons = null;
			Walk(_doc.Document.Body, text, ref buttons);
			AddText(text);
			FitLabels();
			_view.ResumeLayout();
		}

		/// <summary>The text of the node in reading order; a button ends the text before it and joins the row of buttons next to it.</summary>
		void Walk(INode node, StringBuilder text, ref FlowLayoutPanel buttons)
		{
			if (node is IText)
			{
				string s = System.Text.RegularExpressions.Regex.Replace(node.TextContent, "\\s+", " ");
				if (s.Trim().Length > 0)
					buttons = null;
				text.Append(s);
				return;
			}
			IElement el = node as IElement;
			if (el == null)
				return;
			string tag = el.LocalName;
			if (tag == "script" || tag == "style" || tag == "head" || (el.GetAttribute("style") ?? "").Replace(" ", "").Contains("display:none"))
				return;
			if (tag == "button")
			{
				AddText(text);
				if (buttons == null)
				{
					buttons = new FlowLayoutPanel() { AutoSize = true, WrapContents = true, Margin = new Padding(0) };
					_view.Controls.Add(buttons);
				}
				Button button = new Button() { Text = el.TextContent.Trim(), AutoSize = true, Enabled = !el.HasAttribute("disabled") };
				button.Click += delegate { _doc.Click(el); };
				buttons.Controls.Add(button);
				return;
			}
			bool block = tag == "div" || tag == "p" || tag == "tr" || tag == "table" || tag == "li" || tag == "br" || (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]));
			if (block && text.Length > 0 && text[text.Length - 1] != '\n')
				text.Append('\n');
			foreach (INode child in el.ChildNodes)
				Walk(child, text, ref buttons);
			if (tag == "td" || tag == "th")
				text.Append('\t');
			if (block && text.Length > 0 && text[text.Length - 1] != '\n')
				text.Append('\n');
		}

		void AddText(StringBuilder text)
		{
			string s = System.Text.RegularExpressions.Regex.Replace(text.ToString(), "[ \t]*\n[ \t]*", "\n").Trim('\n', ' ');
			text.Length = 0;
			if (s.Length > 0)
				_view.Controls.Add(new Label() { Text = s.Replace("\t", "    "), AutoSize = true, UseMnemonic = false });
		}

		void FitLabels()
		{
			foreach (Control c in _view.Controls)
			{
				c.MaximumSize = new Size(Math.Max(50, _view.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8), 0);
			}
		}

		/// <summary>window.external of the page.</summary>
		[ComVisible(true)]
		public class External
		{
			public object Target { get; set; }
		}
	}
}
