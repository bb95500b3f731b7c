/*
 * Calls three operations of a SOAP 1.1 support service found at AppState.BaseUrl plus
 * "SupportService.asmx". Each public method builds its body element in SoapNamespace and passes it
 * to SendAsync. SendAsync wraps that element in an envelope and posts it through a new HttpClient
 * whose handler takes AppState's cookie container and proxy. It rejects error statuses and SOAP
 * faults, then returns the parsed reply. Results are picked out by element local name, so
 * namespaces in the reply are ignored.
 */
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace RalmeMex;

/// <summary>
/// Minimal client for the support ASMX service.
/// </summary>
public static class SubsiteSupportService
{
	private const string SoapNamespace = "http://tempuri.org/";
	private const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

	public static async Task<SupportLoginResult> LoginRalmeMexAsync( string username, string password, CancellationToken cancellationToken
		= default )
	{
		// Null credentials are sent as empty elements rather than being left out.
		XDocument response = await SendAsync( "LoginRalmeMex",
			new XElement(
				XName.Get("LoginRalmeMex", SoapNamespace),
				new XElement(XName.Get("loginName", SoapNamespace), username ?? string.Empty),
				new XElement(XName.Get("password", SoapNamespace), password ?? string.Empty) ),
			cancellationToken ).ConfigureAwait( false );

		int resultCode = 0;
		// A missing or non-numeric result element leaves resultCode at 0.
		int.TryParse( response.Descendants().FirstOrDefault( e => e.Name.LocalName == "LoginRalmeMexResult" )?.Value, out resultCode );
		string errorMessage = response.Descendants().FirstOrDefault( e => e.Name.LocalName == "errormessage" )?.Value?.Trim() ?? string.Empty;

		return new SupportLoginResult
		{
			ResultCode = resultCode,
			ErrorMessage = errorMessage
		};
	}

	public static async Task<bool> SupportIsLogonAsync( CancellationToken cancellationToken = default )
	{
		XDocument response = await SendAsync( "SupportIsLogon",
			new XElement( XName.Get("SupportIsLogon", SoapNamespace) ), cancellationToken ).ConfigureAwait( false );

		bool result = false;
		// Any text bool.TryParse rejects, or a missing element, yields false; "True" and "false"
		// parse regardless of case.
		bool.TryParse( response.Descendants().FirstOrDefault( e => e.Name.LocalName == "SupportIsLogonResult" )?.Value, out result );
		return result;
	}

	public static async Task<DateTime> GetServerTimeAsync( CancellationToken cancellationToken = default )
	{
		XDocument response = await SendAsync( "GetServerTime",
			new XElement( XName.Get("GetServerTime", SoapNamespace) ), cancellationToken ).ConfigureAwait( false );

		string? text = response.Descendants().FirstOrDefault( e => e.Name.LocalName == "GetServerTimeResult" )?.Value;
		DateTime result;
		// DateTime.TryParse uses the current culture; a missing or unparsable value throws instead
		// of returning a default.
		return DateTime.TryParse( text, out result ) ? result : throw new InvalidOperationException( "The support service returned an invalid server time." );
	}

	private static async Task<XDocument> SendAsync( string actionName, XElement bodyContent, CancellationToken cancellationToken )
	{
		string url = AppState.BaseUrl + "SupportService.asmx";
		XNamespace soap = SoapEnvelopeNamespace;
		XDocument envelope = new(
			new XDeclaration("1.0", "utf-8", null),
			new XElement(
				soap + "Envelope",
				new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
				new XElement(soap + "Body", bodyContent) ) );

		using HttpClientHandler handler = CreateHandler();
		using HttpClient client = new(handler, disposeHandler: false);
		using HttpRequestMessage request = new(HttpMethod.Post, url);
		// The header value is SoapNamespace followed by the action name, wrapped in double quotes.
		request.Headers.Add("SOAPAction", "\"" + SoapNamespace + actionName + "\"");
		request.Content = new StringContent( envelope.ToString( SaveOptions.DisableFormatting ), Encoding.UTF8, "text/xml" );

		using HttpResponseMessage response = await client.SendAsync( request, cancellationToken ).ConfigureAwait( false );
		// A non-success status throws HttpRequestException here, before the body is read, so a
		// fault sent with an error status never reaches ThrowIfFault.
		response.EnsureSuccessStatusCode();

		string body = await response.Content.ReadAsStringAsync().ConfigureAwait( false );
		XDocument document = XDocument.Parse( body );
		ThrowIfFault( document );
		return document;
	}

	private static HttpClientHandler CreateHandler()
	{
		// Every handler gets AppState.AppCookie as its cookie store and sends the process's
		// default credentials.
		HttpClientHandler handler = new()
		{
			CookieContainer = AppState.AppCookie,
			UseCookies = true,
			UseDefaultCredentials = true
		};

		// A proxy from AppState.GetProxy takes precedence, then the default proxy; if both are
		// null, the handler keeps its own proxy settings.
		IWebProxy? proxy = AppState.GetProxy() ?? AppState.GetDefaultProxy();
		if ( proxy != null )
		{
			handler.UseProxy = true;
			handler.Proxy = proxy;
		}

		return handler;
	}

	private static void ThrowIfFault( XDocument document )
	{
		XElement? fault = document.Descendants().FirstOrDefault( e => e.Name.LocalName == "Fault" );
		if ( fault == null )
		{
			return;
		}

		// The fault's faultstring becomes the exception message, and a blank or missing one falls
		// back to a generic message.
		string? faultString = fault.Descendants().FirstOrDefault( e => e.Name.LocalName == "faultstring" )?.Value;
		throw new InvalidOperationException( string.IsNullOrWhiteSpace( faultString )
			? "The support service returned an error."
			: faultString );
	}
}
