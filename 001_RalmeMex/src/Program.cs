using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace RalmeMex
{
	/// <summary>
	/// Starts the console: signs in with the site id, agent and password given on the command line
	/// (in that order) or in the application config, pumps AsyncManager on the UI thread and runs
	/// the main window. After Log Off it signs in again.
	/// </summary>
	public static class Program
	{
		const string MainSiteNamespace = "http://www.ralmemex.com/mlcws/";

		static DateTime _lastActivity = DateTime.Now;
		static Timer _pump;

		[STAThread]
		static int Main(string[] args)
		{
			if (UpdateForm.CheckInstallState())
				return 0;

			Application.EnableVisualStyles();
			Application.AddMessageFilter(new ActivityFilter());
			string siteId = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SiteId"];
			string agent = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["AgentName"];
			string password = args.Length > 2 ? args[2] : ConfigurationManager.AppSettings["Password"];

			AsyncManager.Initialize();
			_pump = new Timer() { Interval = 25 };
			_pump.Tick += delegate { AsyncManager.Process(true, TimeSpan.FromMilliseconds(50)); };
			_pump.Start();

			do
			{
				MyApp.Logoff = false;
				string error = SignIn(ConfigurationManager.AppSettings["MainSite"], siteId, agent, password);
				if (error != null)
				{
					MyApp.Alert(error, "Sign In");
					return 1;
				}
				MyApp.AppClient.Connect();
				Application.Run(new MainForm());
				MyApp.AppClient.Disconnect(true);
			}
			while (MyApp.Logoff);
			return 0;
		}

		/// <summary>
		/// Signs in as the other consoles do: the main site gives the site's subsite, whose support
		/// service checks the agent; then the server's clock and the site's settings are read and
		/// the agent's chat client is made (not yet connected). Returns null, or why it failed.
		/// </summary>
		public static string SignIn(string mainSite, string siteId, string agent, string password)
		{
			try
			{
				AppState.RalmeMexWebsite = mainSite;
				siteId = (siteId ?? "").Trim();
				// An account e-mail instead of a site id finds the site id.
				if (siteId.Length == 0 && (agent ?? "").Contains("@"))
					siteId = CallMainSite("GetCustomerHCCID", "email", agent).Value;
				int number;
				if (!int.TryParse(siteId, out number))
					return "Please enter a valid RalmeMex ID.";

				string subsite = CallMainSite("GetCustomerSubsite", "hccid", siteId).Value;
				if (string.IsNullOrWhiteSpace(subsite))
					return "You have entered an invalid RalmeMex ID.";
				AppState.SetupUrlBase(subsite, AppState.GetDefaultProxy());
				// The subsite keeps the site id in a cookie on its own host.
				AppState.AppCookie.Add(new Cookie("HCCID", siteId, "/", new Uri(AppState.SiteUrl).Host));

				string error = LogOn(agent, password);
				if (error != null)
					return error;
				if (!SubsiteSupportService.SupportIsLogonAsync().GetAwaiter().GetResult())
					return "Login succeeded but the chat support service is not logged on.";
				AppState.SetServerTime(SubsiteSupportService.GetServerTimeAsync().GetAwaiter().GetResult());

				AppState.Settings.Clear();
				XElement settings = CallMainSite("LoadSettings", "hccid", siteId, "agentname", agent, "agentpwd", password);
				XNamespace ns = MainSiteNamespace;
				string[] keys = Array.ConvertAll(settings.Element(ns + "keys")?.Elements(ns + "string").ToArray() ?? new XElement[0], e => e.Value);
				string[] vals = Array.ConvertAll(settings.Element(ns + "vals")?.Elements(ns + "string").ToArray() ?? new XElement[0], e => e.Value);
				for (int i = 0; i < keys.Length && i < vals.Length; i++)
					AppState.Settings[keys[i]] = vals[i];

				AppState.SiteId = siteId;
				AppState.UserName = agent;
				AppState.Password = password;
				AppState.AppClient = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", "SupportAgent");
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>The subsite's sign-in of the agent; returns null, or the refusal in words.</summary>
		public static string LogOn(string agent, string password)
		{
			SupportLoginResult result = SubsiteSupportService.LoginRalmeMexAsync(agent, password).GetAwaiter().GetResult();
			switch (result.ResultCode)
			{
				case 0:
					return null;
				case 2:
					return (agent ?? "").Contains("@")
						? "You have entered an invalid username. Please use an agent account instead of a RalmeMex account email."
						: "You have entered an invalid agent account.";
				case 3:
					return "You have entered an invalid password.";
				case 4:
					return "You have entered an invalid agent account.";
				case 5:
					return "You don't have permission to access the service.";
				case 11:
					return "You have entered an invalid RalmeMex ID.";
				case 12:
					return "Your account has been disabled.";
			}
			if (result.ResultCode > 6000000 && result.ResultCode < 6999999)
				return "The maximum number of seats (" + (result.ResultCode - 6000000) + ") allowed for the account has been reached.";
			return !string.IsNullOrWhiteSpace(result.ErrorMessage) ? result.ErrorMessage
				: "You have entered an invalid username/password or you don't have permission to access the service.";
		}

		/// <summary>One operation of the main site's SOAP service (mlcws.asmx); returns its response element.</summary>
		internal static XElement CallMainSite(string operation, params string[] namesAndValues)
		{
			XNamespace ns = MainSiteNamespace;
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			XElement body = new XElement(ns + operation);
			for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
				body.Add(new XElement(ns + namesAndValues[i], namesAndValues[i + 1] ?? ""));
			XElement envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName), new XElement(soap + "Body", body));
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Proxy = AppState.GetDefaultProxy();
				client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
				client.Headers["SOAPAction"] = "\"" + MainSiteNamespace + operation + "\"";
				string reply = client.UploadString(MyApp.GetMainSiteUrlBase() + "/mlcws.asmx", envelope.ToString(SaveOptions.DisableFormatting));
				return XDocument.Parse(reply).Root.Element(soap + "Body").Element(ns + (operation + "Response"));
			}
		}

		/// <summary>Marks the user active now (keys and mouse in any window of the console).</summary>
		public static void SetActivity()
		{
			_lastActivity = DateTime.Now;
		}

		/// <summary>Whether an idle policy of the given seconds applies now: it is on (above 0) and the user has been idle that long.</summary>
		public static bool UseIdlePolicy(int seconds)
		{
			return seconds > 0 && DateTime.Now - _lastActivity >= TimeSpan.FromSeconds(seconds);
		}

		class ActivityFilter : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				// WM_KEYFIRST..WM_KEYLAST and WM_MOUSEFIRST..WM_MOUSELAST.
				if ((m.Msg >= 0x100 && m.Msg <= 0x109) || (m.Msg >= 0x200 && m.Msg <= 0x20E))
					SetActivity();
				return false;
			}
		}
	}
}
