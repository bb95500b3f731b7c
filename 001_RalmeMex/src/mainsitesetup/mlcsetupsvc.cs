using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace RalmeMex.mainsitesetup
{
	/// <summary>
	/// The main site's setup service (SOAP 1.1, mlcsetupsvc.asmx): the console's current version and
	/// its files, &lt;x version&gt;&lt;files&gt;&lt;file filename modify/&gt;...&lt;/files&gt;&lt;/x&gt;, which
	/// UpdateForm downloads from the same host. Url is set by AutoUpdateUtility.CreateUpdateService.
	/// </summary>
	[WebServiceBinding(Name = "mlcsetupsvcSoap", Namespace = "http://www.ralmemex.com/mlcsetupsvc/")]
	[DesignerCategory("code")]
	public class mlcsetupsvc : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://www.ralmemex.com/mlcsetupsvc/GetVersionXml", RequestNamespace = "http://www.ralmemex.com/mlcsetupsvc/", ResponseNamespace = "http://www.ralmemex.com/mlcsetupsvc/")]
		public string GetVersionXml()
		{
			return (string)Invoke("GetVersionXml", new object[0])[0];
		}
	}
}
