using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Generate Resources (the Debug menu, or Ctrl with Help > About): a language file of the
	/// console's texts, every key of the English file with the current display language's text,
	/// to translate and bring back with Tools > Load Language File.
	/// </summary>
	public class ResourceGenerator : Form
	{
		TextBox _xml = new TextBox() { Name = "xmlTextBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };

		public ResourceGenerator()
		{
			Text = "Generate Resources (" + Localizer.Instance.CultureName + ")";
			ClientSize = new Size(MyApp.CalcSizeByDPI(600), MyApp.CalcSizeByDPI(420));
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			Button close = new Button() { Name = "buttonClose", Text = "Close", DialogResult = DialogResult.Cancel };
			Button save = new Button() { Name = "buttonSave", Text = "Save As...", AutoSize = true };
			save.Click += save_Click;
			buttons.Controls.AddRange(new Control[] { close, save });
			Controls.Add(_xml);
			Controls.Add(buttons);
			CancelButton = close;
			_xml.Text = Generate();
			MyApp.Init(this);
		}

		/// <summary>&lt;resources&gt;&lt;resource name="KEY"&gt;text&lt;/resource&gt;...&lt;/resources&gt;, the form Localizer reads.</summary>
		static string Generate()
		{
			XmlDocument english = new XmlDocument() { XmlResolver = null };
			english.Load(MyApp.CombineBaseDir(Path.Combine("Languages", "en.xml")));
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("resources"));
			foreach (XmlElement resource in english.DocumentElement.SelectNodes("resource"))
			{
				XmlElement el = doc.CreateElement("resource");
				el.SetAttribute("name", resource.GetAttribute("name"));
				el.InnerText = Localizer.Instance.GetString(resource.GetAttribute("name"));
				doc.DocumentElement.AppendChild(el);
			}
			// Saved as UTF-8 (a string writer would declare UTF-16).
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
				doc.Save(writer);
			return sb.ToString();
		}

		void save_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog() { Filter = "RalmeMex console language file|*.xml", FileName = Localizer.Instance.CultureName + ".xml" })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
					File.WriteAllText(dlg.FileName, _xml.Text, new UTF8Encoding(false));
			}
		}
	}
}
