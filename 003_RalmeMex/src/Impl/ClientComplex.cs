using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
    //复合数据对象: 命名成员, <i p="name" t=".." v=".."/>
    internal class ClientComplex : ClientType
    {
        /// <summary>
        /// This is a list, not a dictionary, so member order is kept for XML and JavaScript output
        /// and duplicate names are allowed. Find returns the first match.
        /// </summary>
        private List<KeyValuePair<string, ClientType>> members = new List<KeyValuePair<string, ClientType>>();

        internal ClientComplex(XmlElement e)
        {
            // Each child element becomes one member named by its "p" attribute. A missing
            // attribute gives an empty name.
            foreach (XmlElement i in e.SelectNodes("*"))
            {
                members.Add(new KeyValuePair<string, ClientType>(i.GetAttribute("p"), ParseXmlElement(i)));
            }
        }

        /// <summary>
        /// An IDictionary gives one member per entry, an enum its name and value, any other object
        /// its public instance fields and readable properties.
        /// </summary>
        internal ClientComplex(object obj)
        {
            // obj must not be null, because GetType throws on it.
            Type type = obj.GetType();
            if (obj is IDictionary)
            {
                foreach (DictionaryEntry de in (IDictionary)obj)
                    members.Add(new KeyValuePair<string, ClientType>(Convert.ToString(de.Key), FromObject(de.Value)));
                return;
            }
            if (type.IsEnum)
            {
                // Both the name and the value are stored, so ChangeToType can rebuild the enum
                // from either one.
                members.Add(new KeyValuePair<string, ClientType>("name", new ClientString(obj.ToString())));
                members.Add(new KeyValuePair<string, ClientType>("value", FromObject(Convert.ToInt64(obj))));
                return;
            }
            foreach (FieldInfo fi in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                members.Add(new KeyValuePair<string, ClientType>(fi.Name, FromObject(fi.GetValue(obj))));
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped, since reading them needs index arguments.
                if (pi.CanRead && pi.GetIndexParameters().Length == 0)
                    members.Add(new KeyValuePair<string, ClientType>(pi.Name, FromObject(pi.GetValue(obj, null))));
            }
        }

        private ClientType Find(string name)
        {
            foreach (var kv in members)
            {
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    return kv.Value;
            }
            return null;
        }

        protected internal override object ChangeToType(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }
            if (t == typeof(ClientType))
            {
                return this;
            }
            //转换为字典对象, 名称不区分大小写
            if (t == typeof(object))
            {
                // Names that differ only in case collapse to one key, and the later member wins.
                var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in members)
                    dict[kv.Key] = kv.Value.ChangeToType(typeof(object));
                return dict;
            }
            if (t.IsEnum)
            {
                ClientType name = Find("name");
                // The name is used in preference to the number and is parsed ignoring case.
                if (name != null)
                    return Enum.Parse(t, (string)name.ChangeToType(typeof(string)), true);
                return Enum.ToObject(t, (long)Find("value").ChangeToType(typeof(long)));
            }
            // Any other target type needs a public parameterless constructor, or
            // Activator.CreateInstance throws.
            object ret = Activator.CreateInstance(t);
            if (ret is IDictionary)
            {
                // The value type comes from IDictionary<TKey,TValue> when the target implements it.
                Type vt = typeof(object);
                // If more than one IDictionary<,> is implemented, the last one listed decides the
                // value type.
                foreach (Type it in t.GetInterfaces())
                {
                    if (it.IsGenericType && it.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                        vt = it.GetGenericArguments()[1];
                }
                foreach (var kv in members)
                    ((IDictionary)ret)[kv.Key] = kv.Value.ChangeToType(vt);
                return ret;
            }
            //按名称填充公共字段和属性, 未知成员忽略
            foreach (var kv in members)
            {
                // Fields are tried before properties, so a name that matches both sets only the
                // field.
                FieldInfo fi = t.GetField(kv.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (fi != null)
                {
                    fi.SetValue(ret, kv.Value.ChangeToType(fi.FieldType));
                    continue;
                }
                PropertyInfo pi = t.GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Properties without a setter are skipped, in the same way as unknown names.
                if (pi != null && pi.CanWrite)
                    pi.SetValue(ret, kv.Value.ChangeToType(pi.PropertyType), null);
            }
            return ret;
        }

        protected internal override void FormatElement(XmlElement e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // This is the layout the XmlElement constructor reads back: t="complex", with one <i
            // p="name"> child per member, in order.
            e.SetAttribute("t", "complex");
            foreach (var kv in members)
            {
                XmlElement item = e.OwnerDocument.CreateElement("i");
                e.AppendChild(item);
                item.SetAttribute("p", kv.Key);
                kv.Value.FormatElement(item);
            }
        }

        public override void WriteToJavaScript(StringBuilder sb)
        {
            sb.Append("{");
            for (int i = 0; i < members.Count; i++)
            {
                if (i > 0) sb.Append(",");
                sb.Append(ClientString.EncodeJScriptString(members[i].Key)).Append(":");
                members[i].Value.WriteToJavaScript(sb);
            }
            sb.Append("}");
        }
    }
}
