/*
 * ClientArray holds a list of ClientType items, built either from the child elements of an XML
 * element or from the members of a collection, converting each one through ParseXmlElement or
 * FromObject. ChangeToType turns the list into a one-dimensional array or an IList implementation
 * by converting every item to the target item type in turn. FormatElement writes it back as XML
 * marked t="array" with one "i" child per item, and WriteToJavaScript emits a bracketed,
 * comma-separated literal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
    //列表数据对象
    internal class ClientArray : ClientType
    {
        /// <summary>
        /// Items are kept in source order as object and cast back to ClientType on every read, so a
        /// non-ClientType entry would make those casts throw.
        /// </summary>
        private List<object> al = new List<object>();

        /// <summary>
        /// 构造函数 
        /// </summary>
        /// <param name="e">XML数据源</param>
        internal ClientArray(XmlElement e)
        {
            // The "*" path selects only child elements, so text and comment nodes inside e are
            // skipped.
            foreach (XmlElement i in e.SelectNodes("*"))
            {
                al.Add(ParseXmlElement(i));
            }
        }
        /// <summary>
        /// 构造函数 
        /// </summary>
        /// <param name="ic">ICollection</param>
        internal ClientArray(ICollection ic)
        {
            foreach (object obj in ic)
            {
                al.Add(FromObject(obj));
            }
        }

        /// <summary>
        /// 将当前对象转换为specifyType类型对象
        /// </summary>
        /// <param name="t">目标类型</param>
        /// <returns></returns>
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
            //转换为列表<object>对象
            if (t == typeof(object))
            {
                // Asking for object yields a List<object>, which goes through the IList branch
                // with item type object.
                return ChangeToType(typeof(List<object>));
            }
            //转换数组类型
            if (t.IsArray)
            {
                //只支持一维数组
                if (t.GetArrayRank() != 1)
                {
                    throw new Exception("cant convert ClientArray to:" + t.FullName + "\nthetype.Rank > 1");
                }
                Type elemType = t.GetElementType();
                // The array length equals the item count, and each slot gets its item converted to
                // the element type; for an int[] target, every item is converted with
                // ChangeToType(typeof(int)).
                Array ret = Array.CreateInstance(elemType, al.Count);
                for (int def = 0; def < al.Count; def++)
                {
                    ret.SetValue(((ClientType)al[def]).ChangeToType(elemType), def);
                }
                return ret;
            }
            //转换列表对象
            if (IsInterface(t, typeof(IList)))
            {
                // The item type comes from the int indexer; when none is found, items are
                // converted as object.
                Type at = GetIListItemType(t);
                if (at == null)
                {
                    at = typeof(object);
                }
                // t must be a concrete type with a public parameterless constructor, or
                // CreateInstance throws.
                IList list = (IList)Activator.CreateInstance(t);
                for (int i = 0; i < al.Count; i++)
                {
                    list.Add(((ClientType)al[i]).ChangeToType(at));
                }
                return list;
            }
            throw new Exception("cant convert ClientArray to:" + t.FullName + "\nthetype is not Array or IList");
        }

        private static Type GetIListItemType(Type t)
        {
            // The lookup finds the indexer taking one int, so for List<string> the item type is
            // string.
            System.Reflection.PropertyInfo pd = t.GetProperty("Item", new Type[] { typeof(int) });
            if (pd == null)
            {
                return null;
            }
            if (pd.Name == "Item")
            {
                return pd.PropertyType;
            }
            return null;
        }

        /// <summary>
        /// 格式化类型并添加至e中（在类型前添加t=""属性）
        /// </summary>
        /// <param name="e">XmlElement</param>
        /// <exception cref="ArgumentNullException">当e为null时异常</exception>
        protected internal override void FormatElement(XmlElement e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            //添加列表标识"t=array" 
            e.SetAttribute("t", "array");
            foreach (ClientType ct in al)
            {
                // Each item gets its own "i" element, appended before the item formats itself into
                // it.
                XmlElement items = e.OwnerDocument.CreateElement("i");
                e.AppendChild(items);
                ct.FormatElement(items);
            }
        }


        /// <summary>
        /// 将当前类型对象写到JavaScript对象中
        /// </summary>
        /// <param name="sb">StringBuilder对象</param>
        public override void WriteToJavaScript(StringBuilder sb)
        {
            sb.Append("[");
            for (int i = 0; i < al.Count; i++)
            {
                ClientType ct = (ClientType)al[i];
                // A comma precedes every item but the first, so three items give "[a,b,c]" and an
                // empty list gives "[]".
                if (i > 0) sb.Append(",");
                ct.WriteToJavaScript(sb);
            }
            sb.Append("]");
        }

    }
}
