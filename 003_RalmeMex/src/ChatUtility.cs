/*
 * Serializes a message as a ';'-separated string of a message id, a '|'-separated list of
 * key:value properties, then any number of argument fields, and parses it back. Keys, values and
 * arguments are escaped with '^' codes so the separators ';', ':' and '|' never appear raw inside
 * them; the id is written as is. JoinToMsg and SplitMsg drive the format through the two
 * GetProperties overloads and PropEncode/PropDecode. A process-wide flag selects an older, smaller
 * escape set, and both ends of a message must use the same setting. A self-test builds random
 * messages and checks that join, split and rejoin agree.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace RalmeMex
{
    public class ChatUtility
    {
        /// <summary>
        /// Returned by SplitMsg when there are no argument fields, so callers get an empty array
        /// rather than null.
        /// </summary>
        private static string[] zerostringarray = new string[0];
        /// <summary>
        /// Characters the current encoding escapes; '^' is the escape character itself, so text
        /// containing it must be escaped too.
        /// </summary>
        private static char[] staticchars2 = new char[] { '^', ';', ':', '|', '<', '>', '#', '/', '%', '?', '!' };

        /// <summary>
        /// Layout is "id", "id;props" when there are no args, or "id;props;arg1;...;argN". With
        /// args, the props slot is kept even when empty so SplitMsg finds the args after the second
        /// ';'. Example: id "7", props {a:"x;y"}, args ["b", null] gives "7;a:x^1y;b;". msgid is
        /// not escaped, so it must not contain ';'.
        /// </summary>
        public static string JoinToMsg(string msgid, NameValueCollection nvc, params string[] args)
        {
            string props = null;
            // An empty or all-null collection leaves props null, and in the no-args case no props
            // slot is written at all.
            if (nvc != null && nvc.Count > 0)
                props = GetProperties(nvc);
            if (args == null || args.Length == 0)
            {
                if (props != null)
                    return msgid + ";" + props;
                else
                    return msgid;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(msgid);
            sb.Append(";");
            // StringBuilder.Append of null adds nothing, leaving "id;" directly followed by the
            // args.
            sb.Append(props);//一定存在，就算为空
            for (int i = 0; i < args.Length; i++)
            {
                sb.Append(';');
                string str = args[i];
                // A null or empty argument becomes an empty field, which SplitMsg returns as "".
                if (str != null && str.Length > 0)
                {
                    str = PropEncode(str);
                    sb.Append(str);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first ';' ends the id, the second ends the property block, and the rest is split on
        /// ';' into args; since separators inside fields are escaped, only real ones split.
        /// Example: "7;a:x^1y;b;" gives id "7", {a:"x;y"} and args ["b", ""].
        /// </summary>
        public static void SplitMsg(string msg, out string msgid, out NameValueCollection nvc, out string[] args)
        {
            nvc = null;
            args = zerostringarray;

            // With no ';' the whole text is the id, nvc stays null and args stays empty.
            int p0 = msg.IndexOf(';');
            if (p0 == -1)
            {
                msgid = msg;
                return;
            }
            msgid = msg.Substring(0, p0);
            msg = msg.Substring(p0 + 1);
            p0 = msg.IndexOf(';');
            if (p0 == -1)
            {
                // An empty props slot, as in "id;", makes GetProperties return null.
                nvc = GetProperties(msg);
            }
            else
            {
                nvc = GetProperties(msg.Substring(0, p0));
                string[] arr = msg.Substring(p0 + 1).Split(';');
                for (int i = 0; i < arr.Length; i++)
                {
                    string str = arr[i];
                    // Only fields holding the escape character need decoding; the rest are used as
                    // split.
                    if (str.IndexOf('^') != -1)
                    {
                        str = PropDecode(str);
                        arr[i] = str;
                    }
                }
                args = arr;
            }
        }

        static char[] staticchars_old = new char[] { '^', ';', ':', '|' };

       /// <summary>
       /// Read on every encode and decode call; changing it between joining and splitting the same
       /// message breaks decoding.
       /// </summary>
       static bool useoldencode = false;
        public static bool UseOldEncode
        {
            get
            {
                return useoldencode;
            }
            set
            {
                useoldencode = value; 
            }
        }

        /// <summary>
        /// Same scheme as PropEncode but only for '^', ';', ':' and '|'.
        /// </summary>
        static string PropEncode_old(string str)
        {
            if (str.IndexOfAny(staticchars_old) != -1)
            {
                str = str.Replace("^", "^0");
                str = str.Replace(";", "^1");
                str = str.Replace(":", "^2");
                str = str.Replace("|", "^3");
            }
            return str;
        }
        static string PropDecode_old(string str)
        {
            if (str.IndexOf('^') != -1)
            {
                str = str.Replace("^3", "|");
                str = str.Replace("^2", ":");
                str = str.Replace("^1", ";");
                str = str.Replace("^0", "^");
            }
            return str;
        }

        /// <summary>
        /// '^' is replaced first, so the '^' inserted by later replacements is never escaped again.
        /// Example: "a;b" becomes "a^1b", and "50%?" becomes "50^8^9". Text with none of the
        /// characters is returned unchanged.
        /// </summary>
        static string PropEncode(string str)
        {
            if (useoldencode)
                return PropEncode_old(str);
            if (str.IndexOfAny(staticchars2) != -1)
            {
                str = str.Replace("^", "^0");
                str = str.Replace(";", "^1");
                str = str.Replace(":", "^2");
                str = str.Replace("|", "^3");
                str = str.Replace("<", "^4");
                str = str.Replace(">", "^5");
                str = str.Replace("#", "^6");
                str = str.Replace("/", "^7");
                str = str.Replace("%", "^8");
                str = str.Replace("?", "^9");
                str = str.Replace("!", "^a");
            }
            return str;
        }

        /// <summary>
        /// Undoes PropEncode in reverse order with "^0" last. Example: "^1" encodes to "^01", which
        /// decodes back to "^1"; were "^0" undone first, it would turn into "^1" and then ";".
        /// </summary>
        static string PropDecode(string str)
        {
            if (useoldencode)
                return PropDecode_old(str);
            if (str.IndexOf('^') != -1)
            {
                str = str.Replace("^a", "!");
                str = str.Replace("^9", "?");
                str = str.Replace("^8", "%");
                str = str.Replace("^7", "/");
                str = str.Replace("^6", "#");
                str = str.Replace("^5", ">");
                str = str.Replace("^4", "<");
                str = str.Replace("^3", "|");
                str = str.Replace("^2", ":");
                str = str.Replace("^1", ";");
                str = str.Replace("^0", "^");
            }
            return str;
        }

        /// <summary>
        /// Produces "k:v|k:v" with keys and values escaped, skipping entries whose value is null.
        /// Returns null when nothing was written, which JoinToMsg treats as no properties.
        /// </summary>
        public static string GetProperties(NameValueCollection props)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in props.Keys)
            {
                // The NameValueCollection indexer joins several values of one key with commas, so
                // such a key goes out as a single value.
                string v = props[key];
                if (v != null)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    string k2 = PropEncode(key);
                    string v2 = PropEncode(v);
                    sb.Append(k2).Append(":").Append(v2);
                }
            }
            if (sb.Length == 0)
                return null;
            return sb.ToString();
        }

        /// <summary>
        /// Splits on '|' and then ':' before decoding, which is why both must be escaped on output.
        /// Each segment must contain a ':'. Null or empty input gives null.
        /// </summary>
        public static NameValueCollection GetProperties(string str)
        {
            if (str == null)
                return null;
            if (str.Length == 0)
                return null;
            NameValueCollection nvc = new NameValueCollection();
            string[] arr = str.Split('|');
            foreach (string str1 in arr)
            {
                string[] arr1 = str1.Split(':');
                string k2 = PropDecode(arr1[0]);
                string v2 = PropDecode(arr1[1]);
                // Add appends, so a repeated key gathers several values instead of replacing one.
                nvc.Add(k2, v2);
            }
            return nvc;
        }

        /// <summary>
        /// 测试JoinToMsg,SplitMsg函数是否正确.
        /// 只是简单测试覆盖了其中许多方案
        /// </summary>
        public static void TestSplitJoinToMsg()
        {
            // Character pool containing every escaped character plus line breaks and tabs.
            string chars = "\r\n\t" + @" ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890`-=\[];',./~!@#$%^&*()_+|{}:""<>?";
            Random r = new Random(Guid.NewGuid().GetHashCode());
            // A string of 1000 to 1009 characters must survive encode followed by decode
            // unchanged.
            string original = MakeRandomString(chars, r, 1000);
            string decoded = PropDecode(PropEncode(original));
            if (original != decoded)
                throw new Exception("error on encode. " + original + " ======== " + decoded);

            int a = r.Next();
            // propCount ranges from -5 to 9; a negative count means a null collection, and zero an
            // empty one, which also yields no props slot.
            int propCount = r.Next(15) - 5;//可以为负数 minlen只限制正数
            NameValueCollection nvc = null;
            if (propCount >= 0)
            {
                nvc = new NameValueCollection();
                for (int y = 0; y < propCount; y++)
                {
                    string key = MakeRandomString(chars, r, 5);
                    // minlen -5 gives lengths -5 to 4, so values may be null, "" or short,
                    // covering dropped and empty fields.
                    string value = MakeRandomString(chars, r, -5);
                    nvc.Add(key, value);
                }
            }
            int argCount = r.Next(15) - 5;
            string[] args = null;
            if (argCount >= 0)
            {
                args = new string[argCount];
                for (int y = 0; y < argCount; y++)
                {
                    args[y] = MakeRandomString(chars, r, -5);
                }
            }

            if (nvc != null)
            {
                string props = GetProperties(nvc);
                if (props != null)
                {
                    // Parsing and serializing again must reproduce the same text, including key
                    // order.
                    string reparsed = GetProperties(GetProperties(props));
                    if (props != reparsed)
                        throw new Exception("error on props. " + props + " ======== " + reparsed);
                }
            }

            string joined = JoinToMsg(a.ToString(), nvc, args);
            string msgid;
            SplitMsg(joined, out msgid, out var splitNvc, out var splitArgs);
            // Rejoining must give identical text: null args come back as "" and null values are
            // dropped, and JoinToMsg writes each pair of forms the same way.
            string rejoined = JoinToMsg(msgid, splitNvc, splitArgs);
            if (joined != rejoined)
                throw new Exception("error on join. " + joined + " ======== " + rejoined);
            if (a.ToString() != msgid)
                throw new Exception("error on msgid. " + a + " ======== " + msgid);

            if (nvc != null)
            {
                // splitNvc is null when nvc was empty or held only null values, so every original
                // value must then be null.
                if (splitNvc == null)
                {
                    foreach (string k in nvc.Keys)
                    {
                        if (nvc[k] != null)
                            throw new Exception("error on nvc.");
                    }
                }
                else
                {
                    foreach (string k in nvc.Keys)
                    {
                        if (nvc[k] != splitNvc[k])
                        {
                            // A mismatch is allowed only where a null value was dropped on join. A
                            // key absent from splitNvc reads as null, and then this check throws.
                            if (nvc[k] != null)
                                throw new Exception("error on nvc.");//其实值为null是不会被记录的，不存在值为null的可能性
                            if (splitNvc[k] != "")
                                throw new Exception("error on nvc.");
                        }
                    }
                }
            }
            else
            {
                if (splitNvc != null)
                    throw new Exception("error on nvc.");
            }
            if (args != null)
            {
                if (splitArgs == null)
                    throw new Exception("error on args");
                if (args.Length != splitArgs.Length)
                    throw new Exception("error on args");
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] != splitArgs[i])
                    {
                        if (args[i] != null)
                            throw new Exception("error on args");//其实值为null是不会被记录的，不存在值为null的可能性
                        if (splitArgs[i] != "")
                            throw new Exception("error on args");
                    }
                }
            }
            else
            {
                // A null args array and an empty one both come back as the empty array.
                if (splitArgs != null && splitArgs.Length != 0)
                    throw new Exception("error on args " + splitArgs.Length);
            }
        }
        /// <summary>
        /// Length is minlen plus 0 to 9; a negative length returns null and zero returns "".
        /// </summary>
        private static string MakeRandomString(string chars, Random r, int minlen)
        {
            int len = r.Next(10) + minlen;
            if (len < 0)
                return null;
            if (len == 0)
                return "";
            char[] buffer = new char[len];
            for (int i = 0; i < len; i++)
            {
                buffer[i] = chars[r.Next(chars.Length - 1)];
            }
            return new string(buffer);
        }
    }
}
