using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace RalmeMex
{
	/// <summary>
	/// The hourly update check of the main window: the main site's setup service gives the latest
	/// version, which is compared with this program's.
	/// </summary>
	public static class AutoUpdateUtility
	{
		/// <summary>The file UpdateForm leaves beside an updated program: the version it was installed as.</summary>
		const string VersionFile = "version.xml";

		/// <summary>Whether the main site has a newer version than this program (asks it; throws when it can't be asked).</summary>
		public static bool NeedUpdate
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(CreateUpdateService().GetVersionXml());
				return decimal.Parse(doc.DocumentElement.GetAttribute("version"), CultureInfo.InvariantCulture) > CurrentVersion;
			}
		}

		/// <summary>
		/// The version written in version.xml beside the program, or else (a program the update did
		/// not install) the assembly's major.minor.
		/// </summary>
		public static decimal CurrentVersion
		{
			get
			{
				string path = MyApp.CombineBaseDir(VersionFile);
				if (File.Exists(path))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(path);
					return decimal.Parse(doc.DocumentElement.GetAttribute("version"), CultureInfo.InvariantCulture);
				}
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				return decimal.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>The setup service on the main site the console signed in with (App.config's MainSite).</summary>
		public static mainsitesetup.mlcsetupsvc CreateUpdateService()
		{
			mainsitesetup.mlcsetupsvc service = new mainsitesetup.mlcsetupsvc();
			service.Url = MyApp.GetMainSiteUrlBase() + "/mlcsetupsvc.asmx";
			if (AppState.GetProxy() != null)
				service.Proxy = AppState.GetProxy();
			return service;
		}
	}
}
