/*
 * Base for values exchanged with the remote side as XML elements tagged by a t attribute.
 * ParseXmlElement chooses the subclass from that tag, and FromObject chooses it from a .NET
 * object's runtime type. Each subclass writes itself with FormatElement, converts to a requested
 * .NET type with ChangeToType and can emit JavaScript. AjaxService uses FromObject and
 * FormatElement for arguments, and ParseXmlElement and ChangeToType for results.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using RalmeMex.Impl;

namespace RalmeMex
{
    internal abstract class ClientType
    {

        protected internal abstract object ChangeToType(Type t);
        protected internal abstract void FormatElement(XmlElement e);
        public abstract void WriteToJavaScript(StringBuilder sb);
        /// <summary>
        /// Throws when inType is not an interface; otherwise true when type is or implements it.
        /// </summary>
        public static bool IsInterface(Type type, Type inType)
        {
            if (!inType.IsInterface)
                throw new ArgumentException("inType is not typeof(interface)", "inType");
            if (inType.IsAssignableFrom(type))
                return true;
            return false;
        }
        public static object Convert_ChangeType(object v, Type t)
        {
            if (t == null)
                throw new ArgumentNullException("t");
            // Nullable targets are converted to their underlying type; e.g. "5" to int? yields a
            // boxed int 5, which unboxes as int?.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return System.Convert.ChangeType(v, t.GetGenericArguments()[0]);
            }
            return System.Convert.ChangeType(v, t);
        }
        public string DebugToXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<ToXml/>");
            this.FormatElement(doc.DocumentElement);
            return doc.InnerXml;
        }
        public static ClientType ParseXmlElement(XmlElement e)
        {
            if (e == null)
                throw new ArgumentNullException("e");
            if (!e.HasAttribute("t"))
                throw new Exception("element.@t not found");
            // Both undefined and null map to ClientNull; an unknown tag throws with the whole
            // document text appended.
            switch (e.GetAttribute("t"))
            {
                case "undefined":
                    return new ClientNull();
                case "null":
                    return new ClientNull();
                case "boolean":
                    return new ClientBoolean(e);
                case "number":
                    return new ClientNumber(e);
                case "string":
                    return new ClientString(e);
                case "datetime":
                    return new ClientDateTime(e);
                case "array":
                    return new ClientArray(e);
                case "complex":
                    return new ClientComplex(e);
                default:
                    throw new Exception("unknown @t : " + e.GetAttribute("t") + e.OwnerDocument.InnerXml);
            }
        }
        /// <summary>
        /// Order matters. String, bool, DateTime and enums are IConvertible, so they are caught
        /// before the number test, which would turn true into 1. IDictionary is tested before
        /// ICollection because dictionaries are also collections, so they go out as complex values
        /// rather than arrays.
        /// </summary>
        public static ClientType FromObject(object obj)
        {
            if (obj == null)
                return new ClientNull();

            //Type
            Type type = obj.GetType();
            if (type == typeof(string))
                return new ClientString((string)obj);

            //bool
            if (type == typeof(bool))
                return new ClientBoolean((bool)obj);

            //datetime
            if (type == typeof(DateTime))
                return new ClientDateTime((DateTime)obj);

            //enum
            if (type.IsEnum)
                return new ClientComplex(obj);

            //guid
            if (type == typeof(Guid))
                return new ClientString(obj.ToString());

            //IConvertible
            if (obj is IConvertible)
            {
                // Values that cannot become double, such as a char, throw InvalidCastException and
                // fall through to the collection checks.
                try
                {
                    return new ClientNumber(((IConvertible)obj).ToDouble(null));
                }
                catch
                {
                }
            }

            //IDictionary
            if (obj is IDictionary)
                return new ClientComplex(obj);

            //ICollection
            if (obj is ICollection)
                return new ClientArray((ICollection)obj);

            //IEnumerable or IEnumerator
            if (obj is IEnumerable || obj is IEnumerator)
                return FromIEnum(obj);
            // Anything that matched none of the tests is sent as a complex value.
            return new ClientComplex(obj);
        }

        /// <summary>
        /// A passed enumerator is consumed from its current position; an enumerable gets a fresh
        /// one, and the whole sequence is copied into an ArrayList.
        /// </summary>
        private static ClientType FromIEnum(object obj)
        {
            ArrayList arr = new ArrayList();
            IEnumerator e = obj as IEnumerator;
            if (e == null)
            {
                e = ((IEnumerable)obj).GetEnumerator();
            }
            while (e.MoveNext())
                arr.Add(e.Current);
            return new ClientArray(arr);
        }
    }
}
