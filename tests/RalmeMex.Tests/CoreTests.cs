using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace RalmeMex.Tests
{
    public class AjaxServiceTests
    {
        /// <summary>Undoes the request escaping: each '-' starts a two-character code.</summary>
        static string Unescape(string body)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] != '-') { sb.Append(body[i]); continue; }
                // Each '-' is followed by a digit 0–5 that indexes "-<>&'\"", so "a-1b" becomes
                // "a<b". Any other digit, or a trailing '-', throws.
                sb.Append("-<>&'\""[body[++i] - '0']);
            }
            return sb.ToString();
        }

        [Fact]
        public void Invoke_sends_escaped_typed_arguments_and_converts_each_result_type()
        {
            XmlDocument request = null;
            string raw = null;
            using (var server = new Loopback((req, body) =>
            {
                raw = body;
                request = new XmlDocument();
                request.LoadXml(Unescape(body));
                return Tuple.Create("text/xml; charset=utf-8",
                    "<response><result t=\"complex\">" +
                    "<i p=\"Name\" t=\"string\" v=\"a&lt;b\"/>" +
                    "<i p=\"Count\" t=\"number\" v=\"2.5\"/>" +
                    "<i p=\"Ok\" t=\"boolean\" v=\"true\"/>" +
                    "<i p=\"When\" t=\"datetime\" v=\"86400000\"/>" +
                    "<i p=\"List\" t=\"array\"><i t=\"string\" v=\"x\"/><i t=\"undefined\"/></i>" +
                    "<i p=\"Nothing\" t=\"null\"/></result></response>");
            }))
            {
                // One argument of each wire type: a string holding every escaped character, then a
                // number, boolean, datetime, array, null and complex.
                var args = new object[] { "a-<>&'\"", 3, true, new DateTime(2020, 1, 2, 3, 4, 5), new[] { "p", "q" }, null,
                    new Dictionary<string, object> { { "k", "v" }, { "n", 1 } } };
                var result = (Dictionary<string, object>)new AjaxService(server.Url).Invoke("Echo", args);

                // The whole body is escaped, XML markup included.
                Assert.DoesNotContain("<", raw);
                Assert.DoesNotContain("\"", raw);
                Assert.Equal("Echo", request.DocumentElement.GetAttribute("method"));
                var sent = request.DocumentElement.SelectNodes("arg");
                Assert.Equal(7, sent.Count);
                Assert.Equal("string", ((XmlElement)sent[0]).GetAttribute("t"));
                Assert.Equal("a-<>&'\"", ((XmlElement)sent[0]).GetAttribute("v"));
                Assert.Equal("number", ((XmlElement)sent[1]).GetAttribute("t"));
                Assert.Equal("boolean", ((XmlElement)sent[2]).GetAttribute("t"));
                Assert.Equal("datetime", ((XmlElement)sent[3]).GetAttribute("t"));
                Assert.Equal("array", ((XmlElement)sent[4]).GetAttribute("t"));
                Assert.Equal(2, sent[4].ChildNodes.Count);
                Assert.Equal("null", ((XmlElement)sent[5]).GetAttribute("t"));
                var complex = (XmlElement)sent[6];
                Assert.Equal("complex", complex.GetAttribute("t"));
                Assert.Equal("k", ((XmlElement)complex.ChildNodes[0]).GetAttribute("p"));
                Assert.Equal("v", ((XmlElement)complex.ChildNodes[0]).GetAttribute("v"));

                // "name" finds the server's "Name", so the returned dictionary is read
                // case-insensitively.
                Assert.Equal("a<b", result["name"]);
                Assert.Equal(2.5, result["Count"]);
                Assert.Equal(true, result["Ok"]);
                // A datetime is milliseconds since the Unix epoch in UTC. 86400000 ms is one day,
                // giving 1970-01-02 UTC, returned as local time.
                Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), result["When"]);
                // An undefined item becomes null.
                Assert.Equal(new List<object> { "x", null }, result["List"]);
                Assert.Null(result["Nothing"]);
            }
        }

        [Fact]
        public void Invoke_reads_the_servers_dot_decimals_under_a_comma_culture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma. The server's "2.5" must still read as 2.5, and a
            // fractional millisecond count must still parse.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var server = new Loopback((req, body) => Tuple.Create("text/xml",
                    "<response><result t=\"complex\"><i p=\"Count\" t=\"number\" v=\"2.5\"/>" +
                    "<i p=\"When\" t=\"datetime\" v=\"86400000.5\"/></result></response>")))
                {
                    var result = (Dictionary<string, object>)new AjaxService(server.Url).Invoke("Echo", null);
                    Assert.Equal(2.5, result["Count"]);
                    // Compared as a UTC date so the machine's time zone does not matter.
                    Assert.Equal(new DateTime(1970, 1, 2), ((DateTime)result["When"]).ToUniversalTime().Date);
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void Invoke_throws_on_an_exception_reply_and_on_a_reply_that_is_not_xml()
        {
            using (var server = new Loopback((req, body) => Unescape(body).Contains("Fail")
                ? Tuple.Create("text/xml", "<exception message=\"no such method\"/>")
                : Tuple.Create("text/html", "<html/>")))
            {
                var ex = Assert.Throws<Exception>(() => new AjaxService(server.Url).Invoke("Fail", null));
                Assert.Contains("no such method", ex.Message);
                ex = Assert.Throws<Exception>(() => new AjaxService(server.Url).Invoke("Other", null));
                // A reply that is not XML fails with its content type in the message.
                Assert.Contains("text/html", ex.Message);
            }
        }
    }

    public class ChatUtilityTests
    {
        [Fact]
        public void Join_and_split_round_trip_every_escaped_character()
        {
            // Every character the message format escapes, used in a key, a value and an argument.
            const string special = "^;:|<>#/%?!";
            var nvc = new NameValueCollection { { "k" + special, "v" + special }, { "plain", "1" } };
            string msg = ChatUtility.JoinToMsg("USER_MESSAGE", nvc, "a" + special, "", "z");
            Assert.StartsWith("USER_MESSAGE;", msg);
            Assert.DoesNotContain("<", msg);

            ChatUtility.SplitMsg(msg, out var id, out var back, out var args);
            Assert.Equal("USER_MESSAGE", id);
            Assert.Equal("v" + special, back["k" + special]);
            Assert.Equal("1", back["plain"]);
            // The empty argument must be kept as an empty slot.
            Assert.Equal(new[] { "a" + special, "", "z" }, args);
        }
    }

    public class RecordTests
    {
        static ItemArgs Args(params string[] a) => new ItemArgs(a, null);

        [Fact]
        public void ChatCustomer_reads_every_slot_of_a_customer_item()
        {
            var c = new ChatCustomer();
            // Slot 2 is the seconds since activity (90, checked below as 89–95 s ago). "x=1 2"
            // comes back with '+' for the space. The '|'-joined URLs come back newest first.
            c.FromItemArgs(Args("CUSTOMER", "id1", "90", "http://shop.example/a?x=1 2", "http://a.example/1|http://a.example/2",
                "u1", "guest1", "1", "Ann", "agent1", "Bob", "WAIT", "2024-05-06 07:08:09", "ann@example.com", "Sales",
                "Where is it?", "en-US", "Firefox", "Linux", "10.1.2.3", "http://www.google.com/search?q=red%20shoes", "3",
                "[]", "Shoes", "SKU1", "3:15|7|rest", "US|United States|CA|California|Fresno|36.7|-119.7", "UA/1.0",
                "1920x1080", "Shop", "s42", "agent9", "fb|acc|uid|a@b.c|Ann B|f|1|http://img|http://home"));

            Assert.Equal("u1", c.UserId);
            Assert.True(c.IsAnonymous);
            Assert.Equal("Ann", c.DisplayName);
            Assert.Equal("WAIT", c.Status);
            Assert.Equal("http://shop.example/a?x=1+2", c.Url);
            Assert.Equal(new[] { "http://a.example/2", "http://a.example/1" }, c.Urls);
            Assert.Equal(3, c.SessionCount);
            // From "3:15|7|rest": the parts are 15 and 7, the data is "rest", and the away
            // duration is the first part.
            Assert.Equal(new[] { "15", "7" }, c.ContextParts);
            Assert.Equal("rest", c.ContextData);
            Assert.Equal(15, c.AwayDuration);
            Assert.Equal("Fresno", c.IPData.City);
            Assert.Equal("Shop", c.PageTitle);
            Assert.Equal("s42", c.SessionId);
            Assert.Equal("agent9", c.RoutingAgentId);
            // The seventh OAuth field "1" marks the avatar as default; below, "0" gives false.
            Assert.True(c.OAuthAvatarIsDefault);
            Assert.Equal("http://home", c.OAuthHomePage);
            // Taken from the search referrer's q parameter, with %20 decoded.
            Assert.Equal("red shoes", c.CalcQueryKeyword());
            Assert.Equal("shop.example", c.CalcHostname());
            Assert.InRange((DateTime.Now - c.ActiveTime).TotalSeconds, 89, 95);
        }

        [Fact]
        public void ChatCustomer_takes_a_short_item_and_an_unparsable_time()
        {
            var c = new ChatCustomer();
            // Slots past the thirteenth are missing. A bad number ("x") and an unparsable time
            // must not throw; the time falls back to today's midnight.
            c.FromItemArgs(Args("CUSTOMER", "id1", "x", "", "", "u2", "", "0", "Dan", "", "", "VISIT", "bad time"));
            Assert.Equal("Dan", c.DisplayName);
            Assert.Null(c.IPData);
            Assert.Null(c.OAuthWebsite);
            Assert.InRange(c.BeginTime, DateTime.Today.AddSeconds(-1), DateTime.Today.AddSeconds(1));
        }

        [Fact]
        public void SupportSession_and_SupportFeedback_read_full_rows()
        {
            // Rows carry DateTime ticks of a UTC time. new DateTime(ticks) is Unspecified, and
            // ToLocalTime treats that as UTC.
            long ticks = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).Ticks;
            var s = new SupportSession();
            s.FromArgs(Args("7", ticks.ToString(), "2", "agent1", "cust1", "Ann", ticks.ToString(), "a@b.c", "10.0.0.1",
                "en", "Linux", "Firefox", "5", "data", "Q?", "[]", "Shoes", "K", "2:30|ctx", "US|USA|||Boston", "Title",
                "http://x.example/p", "http://ref.example/", "oak", ""));
            Assert.Equal(7, s.SessionId);
            Assert.Equal(2, s.DepartmentId);
            Assert.Equal(5, s.AgentRating);
            Assert.Equal("ctx", s.ContextData);
            // Empty fields keep their places, so the city is still the fifth field.
            Assert.Equal("Boston", s.IPData.City);
            Assert.Equal("x.example", s.CalcHostname());
            Assert.Equal(AppState.ToClientTime(new DateTime(ticks).ToLocalTime()), s.BeginTime);

            var f = new SupportFeedback();
            f.FromArgs(Args("9", ticks.ToString(), "cust1", "Ann", "Ann B", "a@b.c", "Hello", "Body", "Read", "agent1",
                "10.0.0.1", "en", "Firefox", "Linux", "[]", "Shoes", "K", "ctx", "US|USA", "T", "http://p", "http://r", "k",
                "w|a|u|e|d|g|0|av|hp"));
            Assert.Equal(9, f.FeedbackId);
            Assert.Equal("Body", f.Content);
            Assert.Equal("Read", f.Comment);
            Assert.Equal("USA", f.IPData.CountryName);
            Assert.Equal("hp", f.OAuthHomePage);
            Assert.False(f.OAuthAvatarIsDefault);
        }
    }

    public class AsyncManagerTests
    {
        [Fact]
        public void Process_runs_due_timeouts_in_order_then_callbacks_from_other_threads()
        {
            Pump.Init();
            var order = new List<string>();
            AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(60), () => order.Add("t60"));
            AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(20), () => order.Add("t20"));
            AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(20), () => order.Add("t20b"));
            AsyncManager.SetTimeout(TimeSpan.FromHours(1), () => order.Add("late"));
            var thread = new Thread(() => AsyncManager.AddCallback(() => order.Add("cb:" + Thread.CurrentThread.ManagedThreadId)));
            thread.Start();
            thread.Join();
            AsyncManager.Wrap(r => order.Add("wrapped"))(null);

            int pumpThread = Thread.CurrentThread.ManagedThreadId;
            Assert.True(Pump.Until(() => order.Count >= 5, 2000));
            Thread.Sleep(50);
            AsyncManager.Process(true, TimeSpan.FromMilliseconds(50));
            // Callbacks run first, in queued order, and on the pumping thread. Then due timeouts
            // run by due time, with equal delays in the order they were set. The one-hour timeout
            // never runs, as the extra Process above shows.
            Assert.Equal(new[] { "cb:" + pumpThread, "wrapped", "t20", "t20b", "t60" }, order);
        }
    }
}
