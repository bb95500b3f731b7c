using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace RalmeMex
{
	/// <summary>
	/// The display language: texts by key from Languages/{culture}.xml (file name = culture tag,
	/// &lt;resource name="KEY"&gt;text&lt;/resource&gt; elements), or from a language file the agent
	/// imported; a key missing there comes from English, else the key itself is shown. The chosen
	/// culture and the imported file are kept in the user's application data.
	/// </summary>
	public class Localizer
	{
		public static readonly Localizer Instance = new Localizer();

		string _culture;
		Dictionary<string, string> _texts;
		Dictionary<string, string> _english;

		static string DataDir
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorriVex", "RalmeMex"); }
		}

		static string CultureFile
		{
			get { return Path.Combine(DataDir, "language.txt"); }
		}

		static string ImportedFile
		{
			get { return Path.Combine(DataDir, "language.xml"); }
		}

		Localizer()
		{
			string culture = File.Exists(CultureFile) ? File.ReadAllText(CultureFile).Trim() : CultureInfo.CurrentUICulture.Name;
			// A culture without its own file takes its parent's (fr-CA: fr), else English.
			if (!File.Exists(LanguagePath(culture)) && culture.Contains("-"))
				culture = culture.Substring(0, culture.IndexOf('-'));
			_culture = File.Exists(LanguagePath(culture)) ? culture : "en";
			Load();
		}

		/// <summary>The culture's name in CultureInfo.Name form, e.g. "zh-CN".</summary>
		public string CultureName
		{
			get { return _culture; }
		}

		public string GetString(string key)
		{
			string text;
			if (_texts.TryGetValue(key, out text) || _english.TryGetValue(key, out text))
				return text;
			return key;
		}

		public void ChangeLanguage(CultureInfo culture)
		{
			_culture = culture.Name;
			Load();
		}

		public void SaveLanguage()
		{
			Directory.CreateDirectory(DataDir);
			File.WriteAllText(CultureFile, _culture);
		}

		/// <summary>Takes a language file in place of the culture's own.</summary>
		public void ImportLanguageFile(string path)
		{
			Directory.CreateDirectory(DataDir);
			File.Copy(path, ImportedFile, true);
			Load();
		}

		public void ClearLanguageFile()
		{
			if (File.Exists(ImportedFile))
				File.Delete(ImportedFile);
			Load();
		}

		static string LanguagePath(string culture)
		{
			return MyApp.CombineBaseDir(Path.Combine("Languages", culture + ".xml"));
		}

		void Load()
		{
			_english = Read(LanguagePath("en"));
			_texts = Read(File.Exists(ImportedFile) ? ImportedFile : LanguagePath(_culture));
		}

		static Dictionary<string, string> Read(string path)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!File.Exists(path))
				return texts;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			foreach (XmlElement resource in doc.DocumentElement.SelectNodes("resource"))
				texts[resource.GetAttribute("name")] = resource.InnerText;
			return texts;
		}
	}
}
