using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>ChatClient on the stand-in chat server that .ci/test starts (RALMEMEX_SERVER; agents and
    /// site id from stubs/ChatServer/site.json; the visitor plays through its /visitor/ endpoints).</summary>
    [Collection("AppState")]
    public class ChatClientTests
    {
        /// <summary>Signs in as a program does; returns the login result code.</summary>
        static int SignIn(string user, string password)
        {
            Pump.Init();
            AppState.SetupUrlBase(Server, null);
            // Must match the site id in stubs/ChatServer/site.json.
            AppState.SiteId = "100200";
            // A fresh cookie container makes every sign-in a new session. Signing in twice as dave
            // is what makes the server end the first client with ANOTHERLOGIN.
            AppState.AppCookie = new CookieContainer();
            return SubsiteSupportService.LoginRalmeMexAsync(user, password).Result.ResultCode;
        }

        /// <summary>A client of the place whose events are recorded as (name, type, info1, info2).</summary>
        static ChatClient Client(string place, List<object[]> events)
        {
            var client = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", place);
            // Fast polling keeps each Pump.Until wait short.
            client.SyncInterval = TimeSpan.FromMilliseconds(100);
            // Only name, type, info1 and info2 are recorded; i3 is dropped.
            client.AttachAllEvent((name, type, i1, i2, i3) => events.Add(new[] { name, type, i1, i2 }));
            return client;
        }

        /// <summary>Pumps until the event (of any type for null) has been raised; returns it.</summary>
        static object[] Await(List<object[]> events, string name, string type, Func<object[], bool> match = null)
        {
            object[] found = null;
            // FirstOrDefault returns the earliest match, and the list is never cleared. An event
            // from an earlier step can satisfy this, so callers narrow it by id and status.
            Assert.True(Pump.Until(() => (found = events.FirstOrDefault(e => (string)e[0] == name && (type == null || (string)e[1] == type)
                && (match == null || match(e)))) != null), name + " " + type);
            return found;
        }

        /// <summary>Pumps until the event has been raised with a matching info1; returns info1.</summary>
        static T Await<T>(List<object[]> events, string name, string type, Func<T, bool> match = null) =>
            (T)Await(events, name, type, e => e[2] is T t && (match == null || match(t)))[2];

        [Fact]
        public void Agent_takes_a_visitor_chats_and_finds_the_chat_in_the_history()
        {
            Assert.Equal(0, SignIn("alice", "alice-pw"));
            var events = new List<object[]>();
            var agent = Client("SupportAgent", events);
            int connected = 0;
            agent.Connected += (s, e) => connected++;
            agent.Connect();
            Assert.True(agent.IsConnecting());
            Assert.True(Pump.Until(agent.IsConnected));
            // The connection events must arrive in exactly this order.
            Assert.Equal(new[] { "CONNECTING", "READY", "CONNECTED" }, events.Where(e => (string)e[0] == "CONNECTION").Select(e => e[1]));
            Assert.Equal(1, connected);
            Assert.True(agent.MyInfo.IsAdmin);
            Assert.True(agent.IsMyInfo(agent.FindUser("1")));
            Assert.Equal("1", agent.GetProperty("LS_ShowAllCustomers"));
            Assert.True(agent.FastGetIsInDepartment("Sales"));
            Assert.False(agent.FastGetIsInDepartment("Nowhere"));
            // A setting that does not exist reads as null rather than throwing.
            Assert.Null(agent.MyInfo.PrivateProperties["NoSuchSetting"]);

            string id = Visitor("arrive?name=Tom&email=tom@example.test&department=Sales&question=Prices%3F&url=http://shop.test/a");
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            Assert.Equal("Prices?", Await<ChatCustomer>(events, "CUSTOMER", null, c => c.UserId == id && c.Status == "WAIT").Question);
            agent.AcceptCustomer(id);
            Await<ChatCustomer>(events, "CUSTOMER", "UPDATED", c => c.UserId == id && c.Status == "SERVICE" && c.AgentUserId == "1");

            var chatEvents = new List<object[]>();
            var chat = Client("SupportSession:" + id, chatEvents);
            chat.Connect();
            Assert.True(Pump.Until(chat.IsConnected));
            Assert.Equal("Tom", chat.FindUser(id).DisplayName);
            // The visitor reads the plain text as "sender name, tab, text"; the second argument is
            // its HTML-escaped form.
            chat.SendMessage("Hello <Tom>; 100% yes", "Hello &lt;Tom&gt;; 100% yes");
            Assert.True(Pump.Until(() => Visitor("read?id=" + id).Contains("Alice\tHello <Tom>; 100% yes")));
            // '|', ':' and '^' are among the characters ChatUtility escapes, so the text must
            // survive that escaping unchanged.
            Visitor("say?id=" + id + "&text=" + Uri.EscapeDataString("Thanks | bye: ^1"));
            var said = Await<ChatMessage>(chatEvents, "MESSAGE", "NEW", m => m.Sender != null && m.Sender.UserId == id);
            Assert.Equal("Thanks | bye: ^1", said.Text);
            Visitor("typing?id=" + id);
            Assert.Equal("Tom", Await<ChatUser>(chatEvents, "USER", "TYPING").DisplayName);

            agent.SetOnlineStatus("AWAY");
            // info1 is the new state and info2 the previous one.
            var away = Await(events, "MYINFO", "UPDATED", e => ((ChatUser)e[2]).OnlineStatus == "AWAY");
            Assert.Equal("ONLINE", ((ChatUser)away[3]).OnlineStatus);

            // The random suffix keeps a department left over by an earlier run against the same
            // server from matching.
            string dep = "Billing " + Guid.NewGuid().ToString("N").Substring(0, 6);
            agent.NewDepartment(dep);
            Await<string[]>(events, "RAWSTCMSG", "LSDEPARTMENTTREE", a => a[0].Contains(dep));
            Assert.Contains(dep, agent.LastDepartmentXml);
            agent.AddAgent(dep, "nobody");
            // An unknown agent comes back as a command return, not an exception.
            Await<string[]>(events, "RAWSTCMSG", "COMMAND_RETURN", a => a[0] == "MESSAGE_ADDAGENT_NOUSER");
            agent.DeleteDepartment(dep);

            Visitor("leave?id=" + id);
            Await<ChatCustomer>(events, "CUSTOMER", "REMOVED", c => c.UserId == id);
            Assert.Null(agent.FindCustomer(id));
            // "1" is alice's user id, as the AgentUserId check above shows.
            agent.LoadAgentSessions("1");
            var session = Await<SupportSession>(events, "AGENTSESSION", "NEW", s => s.CustomerId == id);
            Await(events, "AGENTSESSION", "END");
            agent.LoadSessionMessages(session.SessionId);
            Await<ChatMessage>(events, "SESSIONMESSAGE", "NEW", m => m.Text == "Thanks | bye: ^1");
            // Not awaited: this message was sent before the visitor's, which has already arrived.
            Assert.Contains(events, e => (string)e[0] == "SESSIONMESSAGE" && (e[2] as ChatMessage)?.Text == "Hello <Tom>; 100% yes");

            chat.Disconnect(true);
            agent.Disconnect(true);
            Assert.False(agent.IsConnected());
            Await(events, "CONNECTION", "DISCONNECT");
        }

        [Fact]
        public void Disconnecting_the_own_chat_ends_it_into_the_history()
        {
            Assert.Equal(0, SignIn("alice", "alice-pw"));
            var events = new List<object[]>();
            var agent = Client("SupportAgent", events);
            agent.Connect();
            Assert.True(Pump.Until(agent.IsConnected));
            string id = Visitor("arrive?name=Lena");
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            agent.AcceptCustomer(id);
            Await<ChatCustomer>(events, "CUSTOMER", "UPDATED", c => c.UserId == id && c.Status == "SERVICE");

            // As 002's chat tab: its own session client, then End Chat (Disconnect(true)).
            var chat = Client("SupportSession:" + id, new List<object[]>());
            chat.Connect();
            Assert.True(Pump.Until(chat.IsConnected));
            chat.Disconnect(true);
            // Ending the chat returns the visitor to VISIT.
            Assert.True(Pump.Until(() => Visitor("read?id=" + id) == "STATUS VISIT"));
            agent.LoadAgentSessions("1");
            Await<SupportSession>(events, "AGENTSESSION", "NEW", s => s.CustomerId == id);
            agent.Disconnect(true);
        }

        [Fact]
        public void A_message_sent_just_before_Disconnect_reaches_the_visitor()
        {
            Assert.Equal(0, SignIn("alice", "alice-pw"));
            var events = new List<object[]>();
            var agent = Client("SupportAgent", events);
            agent.Connect();
            Assert.True(Pump.Until(agent.IsConnected));
            string id = Visitor("arrive?name=Max");
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            agent.AcceptCustomer(id);
            Await<ChatCustomer>(events, "CUSTOMER", "UPDATED", c => c.UserId == id && c.Status == "SERVICE");
            agent.Disconnect(true);

            // Bob joins Alice's chat, says a last line and closes his tab at once.
            Assert.Equal(0, SignIn("bob", "bob-pw"));
            var joined = Client("SupportSession:" + id, new List<object[]>());
            joined.Connect();
            Assert.True(Pump.Until(joined.IsConnected));
            joined.SendMessage("Bye for now", "Bye for now");
            // Disconnect comes straight after SendMessage. The line must still reach the visitor,
            // so disconnecting must not drop a send that is still pending.
            joined.Disconnect(true);
            Assert.True(Pump.Until(() => Visitor("read?id=" + id).Contains("Bob\tBye for now")));
            Visitor("leave?id=" + id);
        }

        [Fact]
        public void Connection_is_refused_without_a_sign_in_and_ends_when_the_agent_signs_in_again()
        {
            // 3 is the result for a wrong password; the connection that follows has no valid
            // session and is rejected.
            Assert.Equal(3, SignIn("erin", "wrong"));
            var events = new List<object[]>();
            var refused = Client("SupportAgent", events);
            refused.Connect();
            Await(events, "CONNECTION", "REJECTED");
            Assert.False(refused.IsConnected() || refused.IsConnecting());

            Assert.Equal(0, SignIn("dave", "dave-pw"));
            var first = Client("SupportAgent", events);
            first.Connect();
            Assert.True(Pump.Until(first.IsConnected));
            Assert.Equal(0, SignIn("dave", "dave-pw"));
            var second = Client("SupportAgent", new List<object[]>());
            second.Connect();
            Assert.True(Pump.Until(second.IsConnected));
            // This list also holds REJECTED from the refused client, so the type must be matched.
            Await(events, "CONNECTION", "ANOTHERLOGIN");
            Assert.False(first.IsConnected());
            second.Disconnect(true);
        }
    }
}
