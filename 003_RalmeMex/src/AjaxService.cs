/*
 * Calls a named method on a remote server over HTTP and returns its decoded result. Invoke builds
 * a request XML document with one arg child per argument, each serialized through ClientType. It
 * escapes the markup into a dash-code text form, POSTs it, then loads the XML reply and converts
 * its result element back to an object. One cookie container is kept per instance, so cookies the
 * server sets are sent again on later calls. InvokeAsync runs the same synchronous Invoke on a
 * thread-pool task.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Net.Security;

namespace RalmeMex
{
    public class AjaxService
    {
        private string _url;
        /// <summary>
        /// Shared by every request from this instance; assigning a different container through the
        /// property gives later calls a different cookie set.
        /// </summary>
        private CookieContainer _reqcookie = new CookieContainer();
        public AjaxService(string url)
        {
            _url = url;
        }
        internal CookieContainer CookieContainer
        {
            get
            {
                return _reqcookie;
            }
            set
            {
                _reqcookie = value;
            }
        }
        public Task<object> InvokeAsync(string method, object[] args)
        {
            return Task.Run(() => Invoke(method, args));
        }
        public object Invoke(string method, object[] args)
        {
            // A null argument array is sent as a call with no arg children.
            if (args == null)
                args = new object[0];

            XmlDocument reqdoc = new XmlDocument();
            reqdoc.LoadXml("<request/>");
            reqdoc.DocumentElement.SetAttribute("method", method);

            for (int i = 0; i < args.Length; i++)
            {
                XmlElement arg = reqdoc.CreateElement("arg");
                ClientType.FromObject(args[i]).FormatElement(arg);
                reqdoc.DocumentElement.AppendChild(arg);
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_url);
            req.Method = "POST";
            req.Pipelined = false;


            if (_reqcookie != null)
            {
                req.CookieContainer = _reqcookie;
            }
            using (Stream reqstream = req.GetRequestStream())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(reqdoc.OuterXml);
                // The dash is replaced first so the dashes added by the later replacements are not
                // escaped again; e.g. "<a x='-'/>" becomes "-1a x=-4-0-4/-2".
                sb.Replace("-", "-0").Replace("<", "-1").Replace(">", "-2").Replace("&", "-3").Replace("'", "-4").Replace("\"", "-5");
                byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
                reqstream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse httpres = (HttpWebResponse)req.GetResponse())
            {
                // Any reply not declared as text/xml is rejected before it is parsed.
                if (!httpres.ContentType.Contains("text/xml"))
                {
                    throw new Exception("response contenttype is " + httpres.ContentType);
                }
                // The request document object is reused to hold the reply.
                reqdoc.Load(httpres.GetResponseStream());
            }

            // A root element named exception carries the server's message attribute and is raised
            // instead of returning a result.
            if (reqdoc.DocumentElement.LocalName == "exception")
            {
                throw new Exception("ajax server error : " + reqdoc.DocumentElement.GetAttribute("message"));
            }
            // A reply without a result child passes null to ParseXmlElement, which throws
            // ArgumentNullException.
            return ClientType.ParseXmlElement((XmlElement)(reqdoc.DocumentElement.SelectSingleNode("result"))).ChangeToType(typeof(object));
        }
    }
}
