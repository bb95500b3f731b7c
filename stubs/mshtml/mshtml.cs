// Stand-in for the mshtml primary interop assembly (Internet Explorer's HTML DOM, Windows COM only,
// not served as a package). It declares the interfaces 001 calls, with the members it calls, and
// implements them on AngleSharp's DOM; scripts (execScript, a button's onclick) run in AngleSharp.Js,
// with window.external as the host gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Scripting;

namespace mshtml
{
    public interface DispHTMLDocument
    {
        IHTMLElement body { get; }
        IHTMLWindow2 parentWindow { get; }
        IHTMLElement createElement(string eTag);
        IHTMLElement getElementById(string v);
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language = "JScript");
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
        string innerText { get; set; }
        string innerHTML { get; set; }
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLElement2
    {
        IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement);
    }

    public interface HTMLTableCell : IHTMLElement
    {
    }

    public interface IHTMLStyle
    {
        object width { get; set; }
        object height { get; set; }
        string display { get; set; }
        string cursor { get; set; }
    }

    public interface IHTMLStyle2
    {
        string position { get; set; }
    }

    public interface IHTMLStyle3
    {
        object zoom { get; set; }
    }

    /// <summary>
    /// A document and its window. The host reads Document (the AngleSharp DOM) to show it, and
    /// Changed tells it when a script or a call has changed it.
    /// </summary>
    public class HTMLDocumentClass : DispHTMLDocument, IHTMLWindow2
    {
        readonly JsScriptingService _js = new JsScriptingService();

        static HTMLDocumentClass()
        {
            // AngleSharp registers the System.Text.Encoding.CodePages package's provider, which asks
            // Windows for the ANSI code page (code page 0) and fails under Mono (HttpListener asks for
            // it). Under Mono the system's default encoding answers first.
            if (Type.GetType("Mono.Runtime") != null)
                System.Text.Encoding.RegisterProvider(new AnsiCodePageProvider());
        }

        class AnsiCodePageProvider : System.Text.EncodingProvider
        {
            public override System.Text.Encoding GetEncoding(int codepage) => codepage == 0 ? System.Text.Encoding.Default : null;

            public override System.Text.Encoding GetEncoding(string name) => null;
        }

        public IDocument Document { get; }

        public event EventHandler Changed;

        /// <summary>Parses the page and runs its scripts; external is what the page sees as window.external.</summary>
        public HTMLDocumentClass(string html, string url, object external)
        {
            if (external != null)
                _js.External["external"] = external;
            IBrowsingContext context = BrowsingContext.New(Configuration.Default.With(_js));
            // AngleSharp loads asynchronously; off the UI thread so that waiting for it can't deadlock.
            Document = Task.Run(() => context.OpenAsync(r => r.Content(html ?? "").Address(url ?? "http://localhost/"))).Result;
        }

        public IHTMLElement body => Wrap(Document.Body);

        public IHTMLWindow2 parentWindow => this;

        public IHTMLElement createElement(string eTag) => Wrap(Document.CreateElement(eTag));

        public IHTMLElement getElementById(string v) => Wrap(Document.GetElementById(v));

        public object execScript(string code, string language = "JScript")
        {
            object result = _js.EvaluateScript(Document, code, null, "text/javascript");
            NotifyChanged();
            return result;
        }

        /// <summary>What a click on the element does in a browser: its onclick runs.</summary>
        public void Click(IElement element)
        {
            string onclick = element.GetAttribute("onclick");
            if (!string.IsNullOrEmpty(onclick))
                execScript(onclick);
        }

        public IHTMLElement Wrap(IElement element) => element == null ? null : new HTMLElementClass(this, element);

        public void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class HTMLElementClass : IHTMLElement, IHTMLElement2, HTMLTableCell
    {
        readonly HTMLDocumentClass _doc;

        public IElement Element { get; }

        public HTMLElementClass(HTMLDocumentClass doc, IElement element)
        {
            _doc = doc;
            Element = element;
        }

        public IHTMLStyle style => new HTMLStyleClass(this);

        public string innerText
        {
            get { return Element.TextContent; }
            set { Element.TextContent = value; _doc.NotifyChanged(); }
        }

        public string innerHTML
        {
            get { return Element.InnerHtml; }
            set { Element.InnerHtml = value; _doc.NotifyChanged(); }
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1)
        {
            Element.SetAttribute(strAttributeName, Convert.ToString(AttributeValue));
            _doc.NotifyChanged();
        }

        public IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement)
        {
            IElement node = ((HTMLElementClass)insertedElement).Element;
            switch (where.ToLowerInvariant())
            {
                case "beforebegin": Element.Parent.InsertBefore(node, Element); break;
                case "afterbegin": Element.InsertBefore(node, Element.FirstChild); break;
                case "beforeend": Element.AppendChild(node); break;
                case "afterend": Element.Parent.InsertBefore(node, Element.NextSibling); break;
                default: throw new ArgumentException("Invalid argument.", nameof(where));
            }
            _doc.NotifyChanged();
            return insertedElement;
        }

        /// <summary>The style attribute's declarations, in order.</summary>
        internal string GetStyle(string name)
        {
            return ParseStyle().Where(d => d.Key == name).Select(d => d.Value).FirstOrDefault() ?? "";
        }

        internal void SetStyle(string name, object value)
        {
            List<KeyValuePair<string, string>> decls = ParseStyle().Where(d => d.Key != name).ToList();
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(text))
                decls.Add(new KeyValuePair<string, string>(name, text));
            Element.SetAttribute("style", string.Join(";", decls.Select(d => d.Key + ":" + d.Value)));
            _doc.NotifyChanged();
        }

        List<KeyValuePair<string, string>> ParseStyle()
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (string decl in (Element.GetAttribute("style") ?? "").Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon > 0)
                    list.Add(new KeyValuePair<string, string>(decl.Substring(0, colon).Trim().ToLowerInvariant(), decl.Substring(colon + 1).Trim()));
            }
            return list;
        }
    }

    public class HTMLStyleClass : IHTMLStyle, IHTMLStyle2, IHTMLStyle3
    {
        readonly HTMLElementClass _el;

        public HTMLStyleClass(HTMLElementClass el)
        {
            _el = el;
        }

        public object width { get { return _el.GetStyle("width"); } set { _el.SetStyle("width", value); } }
        public object height { get { return _el.GetStyle("height"); } set { _el.SetStyle("height", value); } }
        public string display { get { return _el.GetStyle("display"); } set { _el.SetStyle("display", value); } }
        public string cursor { get { return _el.GetStyle("cursor"); } set { _el.SetStyle("cursor", value); } }
        public string position { get { return _el.GetStyle("position"); } set { _el.SetStyle("position", value); } }
        public object zoom { get { return _el.GetStyle("zoom"); } set { _el.SetStyle("zoom", value); } }
    }
}
