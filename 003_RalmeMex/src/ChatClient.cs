using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace RalmeMex
{
	/// <summary>
	/// One chat place on the subsite's ChatAjax.ashx: "SupportAgent" (the console) or
	/// "SupportSession:{visitor id}" (one chat). CONNECT, then SYNCDATA every SyncInterval carrying
	/// the queued client messages and bringing the server's, then DISCONNECT. The client keeps the
	/// place's tables (users, customers, own info, department tree, server properties, offline
	/// messages) and raises its events on the UI thread through AsyncManager, which the program pumps.
	/// Events (name, type, info1, info2):
	///   CONNECTION  CONNECTING | READY | CONNECTED | ERROR (message) | DISCONNECT | an end code
	///               such as ANOTHERLOGIN or REJECTED (server message)
	///   MYINFO      UPDATED (ChatUser, the previous one or null)
	///   USER        ADDED | UPDATED (ChatUser, the previous one or null) | REMOVED (ChatUser);
	///               TYPING (ChatUser)
	///   CUSTOMER    ADDED | UPDATED (ChatCustomer, the previous one or null) | REMOVED (ChatCustomer)
	///   MESSAGE     NEW (live) | ADDED (the chat so far, on joining) (ChatMessage)
	///   FEEDBACK    ADDED | UPDATED | REMOVED (SupportFeedback)
	///   FEEDBACKHISTORY, AGENTSESSION, CUSTOMERSESSION, SESSIONMESSAGE
	///               START, NEW (SupportFeedback | SupportSession | ChatMessage), END
	///   SERVERSTATUS NEW (xml)
	///   COBROWSE    COBROWSE_UPDATE (url)
	///   RAWSTCMSG   the message id (string[] args, NameValueCollection properties), for every server
	///               message but COBROWSE_UPDATE
	/// </summary>
	public class ChatClient
	{
		const int Disconnected = 0, Connecting = 1, Online = 2;

		private string _url;
		private string _place;
		private int _state;
		private bool _retrying;
		private int _generation;
		private Connection _conn;
		private string _onlineStatus = "ONLINE";

		private object _gate = new object();
		private List<string> _outgoing = new List<string>();
		private SemaphoreSlim _poke = new SemaphoreSlim(0, 1);
		private DateTime _typingTime = DateTime.MinValue, _typingSent = DateTime.MinValue;

		// The tables are used on the UI thread only. The last item of each customer is kept for the
		// partial updates (CIU) to be merged into.
		private Dictionary<string, ItemArgs> _customerItems = new Dictionary<string, ItemArgs>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, ChatUser> _users = new Dictionary<string, ChatUser>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, ChatCustomer> _customers = new Dictionary<string, ChatCustomer>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private List<SupportFeedback> _feedbacks = new List<SupportFeedback>();
		private Dictionary<string, ChatEventHandler> _chatEvents = new Dictionary<string, ChatEventHandler>();
		private bool _inHistory;
		private string _departmentKey;
		private HashSet<string> _myDepartments;

		public event ChatEventHandler AllEvent;

		/// <summary>Raised once the first data of a connection has been read, and again after a retry succeeds.</summary>
		public event EventHandler Connected;

		public ChatClient(string url, string place)
		{
			_url = url;
			_place = place;
		}

		/// <summary>The cookies sent with every request (the sign-in cookies).</summary>
		public CookieContainer CookieContainer { get; set; } = AppState.AppCookie;

		public TimeSpan SyncInterval { get; set; } = TimeSpan.FromMilliseconds(500);

		public ChatUser MyInfo { get; private set; }

		/// <summary>The last LSDEPARTMENTTREE: &lt;x&gt;&lt;department name departmentid&gt;&lt;agent userid name/&gt;.</summary>
		public string LastDepartmentXml { get; private set; }

		public ChatUser[] Users
		{
			get { return new List<ChatUser>(_users.Values).ToArray(); }
		}

		public ChatCustomer[] Customers
		{
			get { return new List<ChatCustomer>(_customers.Values).ToArray(); }
		}

		/// <summary>The offline messages announced on this connection (FEEDBACK).</summary>
		public SupportFeedback[] Feedbacks
		{
			get { return _feedbacks.ToArray(); }
		}

		// ---- events ----

		public void AttachAllEvent(ChatEventHandler handler)
		{
			AllEvent += handler;
		}

		public void DetachAllEvent(ChatEventHandler handler)
		{
			AllEvent -= handler;
		}

		public void AttachChatEvent(string name, ChatEventHandler handler)
		{
			ChatEventHandler h;
			_chatEvents.TryGetValue(name, out h);
			_chatEvents[name] = h + handler;
		}

		public void DetachChatEvent(string name, ChatEventHandler handler)
		{
			ChatEventHandler h;
			if (_chatEvents.TryGetValue(name, out h))
				_chatEvents[name] = h - handler;
		}

		void Raise(string name, string type, object info1, object info2, object info3)
		{
			ChatEventHandler h;
			if (_chatEvents.TryGetValue(name, out h) && h != null)
				h(name, type, info1, info2, info3);
			AllEvent?.Invoke(name, type, info1, info2, info3);
		}

		/// <summary>Runs the callback on the UI thread, unless the connection it belongs to is gone.</summary>
		void Post(int generation, Callback callback)
		{
			AsyncManager.AddCallback(delegate ()
			{
				if (generation == _generation)
					callback();
			});
		}

		// ---- connection ----

		/// <summary>True once the first data of the connection has been read, until it ends.</summary>
		public bool IsConnected()
		{
			return _state == Online;
		}

		public bool IsConnecting()
		{
			return _state == Connecting;
		}

		/// <summary>True while the last request failed and the client is trying again.</summary>
		public bool IsConnectedRetry()
		{
			return _retrying;
		}

		public void Connect()
		{
			if (_state != Disconnected)
				return;
			_state = Connecting;
			_retrying = false;
			int generation = ++_generation;
			lock (_gate) _outgoing.Clear();
			_customerItems.Clear();
			_users.Clear();
			_customers.Clear();
			_properties.Clear();
			_feedbacks.Clear();
			_inHistory = false;

			HttpClientHandler handler = new HttpClientHandler() { CookieContainer = CookieContainer ?? new CookieContainer(), UseCookies = true };
			if (AppState.GetProxy() != null)
			{
				handler.UseProxy = true;
				handler.Proxy = AppState.GetProxy();
			}
			Connection conn = new Connection() { Http = new HttpClient(handler) };
			_conn = conn;
			Post(generation, () => Raise("CONNECTION", "CONNECTING", null, null, null));
			conn.Running = Task.Run(() => RunAsync(generation, conn));
		}

		/// <summary>Ends the connection; with notifyServer what is still queued goes out, then the server is told (DISCONNECT).</summary>
		public void Disconnect(bool notifyServer)
		{
			if (_state == Disconnected)
				return;
			_state = Disconnected;
			_retrying = false;
			int generation = ++_generation;
			Connection conn = _conn;
			conn.Loop.Cancel();
			if (notifyServer && conn.Id != null)
			{
				string[] queued = TakeOutgoing();
				Task.Run(async () =>
				{
					try
					{
						// The loop's last request goes first.
						await conn.Running.ConfigureAwait(false);
						if (queued.Length > 0)
							await PostFormAsync(conn, BuildForm(conn, "SYNCDATA", queued, null), CancellationToken.None).ConfigureAwait(false);
						await PostFormAsync(conn, BuildForm(conn, "DISCONNECT", null, null), CancellationToken.None).ConfigureAwait(false);
					}
					catch (Exception ex) { AppState.LogToServer("DISCONNECT failed: " + ex.Message); }
				});
			}
			Post(generation, () => Raise("CONNECTION", "DISCONNECT", null, null, null));
		}

		/// <summary>A return code other than READY ends the connection for good.</summary>
		void End(string code, string message)
		{
			_state = Disconnected;
			_retrying = false;
			_generation++;
			Raise("CONNECTION", code, message, null, null);
		}

		async Task RunAsync(int generation, Connection conn)
		{
			CancellationToken ct = conn.Loop.Token;
			bool connected = false, first = true;
			int errors = 0;
			while (!ct.IsCancellationRequested)
			{
				string[] sent = null;
				ChatAjaxReply reply;
				try
				{
					if (connected)
					{
						sent = TakeOutgoing();
						// Not cancelled: the messages taken reach the server even when Disconnect stops the loop meanwhile.
						reply = await SendAsync(conn, "SYNCDATA", sent, null, CancellationToken.None).ConfigureAwait(false);
					}
					else
					{
						reply = await SendAsync(conn, "CONNECT", null, ConnectValues(), ct).ConfigureAwait(false);
					}
				}
				catch (Exception ex)
				{
					if (ct.IsCancellationRequested)
						return;
					// The queued messages go out again with the next try.
					if (sent != null)
						lock (_gate) _outgoing.InsertRange(0, sent);
					// One ERROR per run of failures; the wait grows by 500 ms a failure, up to 5 s.
					if (++errors == 1)
						Post(generation, () => { _retrying = true; Raise("CONNECTION", "ERROR", ex.Message, null, null); });
					try { await Task.Delay(Math.Min(5000, 500 * errors), ct).ConfigureAwait(false); }
					catch (OperationCanceledException) { return; }
					continue;
				}

				bool recovered = errors > 0;
				errors = 0;
				if (reply.ReturnCode != "READY")
				{
					Post(generation, () => End(reply.ReturnCode, reply.ServerMessage));
					return;
				}
				if (!connected)
				{
					// The first SYNCDATA follows at once and brings the place's state.
					connected = true;
					Post(generation, () =>
					{
						_retrying = false;
						Raise("CONNECTION", "READY", null, null, null);
						HandleMessages(reply.Messages);
					});
					continue;
				}
				bool announce = first || recovered;
				first = false;
				Post(generation, () =>
				{
					HandleMessages(reply.Messages);
					if (announce)
					{
						_state = Online;
						_retrying = false;
						Raise("CONNECTION", "CONNECTED", null, null, null);
						Connected?.Invoke(this, EventArgs.Empty);
					}
				});
				// Queued messages end the wait early.
				try { await _poke.WaitAsync(SyncInterval, ct).ConfigureAwait(false); }
				catch (OperationCanceledException) { return; }
			}
		}

		Dictionary<string, string> ConnectValues()
		{
			Dictionary<string, string> nvc = new Dictionary<string, string>();
			nvc["Client"] = "RalmeMex";
			nvc["Version"] = typeof(ChatClient).Assembly.GetName().Version.ToString();
			nvc["OnlineStatus"] = _onlineStatus;
			if (string.Equals(_onlineStatus, "APPEAROFFLINE", StringComparison.OrdinalIgnoreCase))
				nvc["AppearOffline"] = "1";
			return nvc;
		}

		string[] TakeOutgoing()
		{
			lock (_gate)
			{
				// USER_TYPING goes out at most every 4 s, while the last keystroke is under 4 s old.
				DateTime now = DateTime.Now;
				if (now - _typingTime < TimeSpan.FromSeconds(4) && now - _typingSent > TimeSpan.FromSeconds(4))
				{
					_typingSent = now;
					_outgoing.Add(ChatUtility.JoinToMsg("USER_TYPING", null, new string[1]));
				}
				string[] sent = _outgoing.ToArray();
				_outgoing.Clear();
				return sent;
			}
		}

		// ---- transport ----

		/// <summary>One connection: its HTTP client, the cookie the server keeps it by, and its loop and the loop's cancellation.</summary>
		class Connection
		{
			public HttpClient Http;
			public CancellationTokenSource Loop = new CancellationTokenSource();
			public Task Running;
			public string Id, Key, GuestName;
			public int ResponseId = -1;
		}

		class ChatAjaxReply
		{
			public string ReturnCode;
			public string ServerMessage;
			public List<string> Messages = new List<string>();
		}

		string BuildForm(Connection conn, string method, string[] args, Dictionary<string, string> nvc)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("PLACE=").Append(WebUtility.UrlEncode(_place));
			sb.Append("&METHOD=").Append(method);
			if (args == null)
				args = new string[0];
			sb.Append("&ARGCOUNT=").Append(args.Length);
			for (int i = 0; i < args.Length; i++)
				if (args[i] != null)
					sb.Append("&ARG").Append(i).Append('=').Append(WebUtility.UrlEncode(args[i]));
			int count = 0;
			if (nvc != null)
			{
				foreach (KeyValuePair<string, string> kv in nvc)
				{
					if (kv.Value == null)
						continue;
					sb.Append("&KEY").Append(count).Append('=').Append(WebUtility.UrlEncode(kv.Key));
					sb.Append("&VAL").Append(count).Append('=').Append(WebUtility.UrlEncode(kv.Value));
					count++;
				}
			}
			sb.Append("&NVCCOUNT=").Append(count);
			sb.Append("&COOKIE_ResponseId=").Append(conn.ResponseId);
			if (conn.Id != null)
				sb.Append("&COOKIE_ConnectionId=").Append(WebUtility.UrlEncode(conn.Id));
			if (conn.GuestName != null)
				sb.Append("&COOKIE_GuestName=").Append(WebUtility.UrlEncode(conn.GuestName));
			if (conn.Key != null)
				sb.Append("&COOKIE_ConnectionKey=").Append(WebUtility.UrlEncode(conn.Key));
			return sb.ToString();
		}

		async Task<string> PostFormAsync(Connection conn, string form, CancellationToken ct)
		{
			using (StringContent content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"))
			using (HttpResponseMessage response = await conn.Http.PostAsync(_url, content, ct).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}

		async Task<ChatAjaxReply> SendAsync(Connection conn, string method, string[] args, Dictionary<string, string> nvc, CancellationToken ct)
		{
			string text = await PostFormAsync(conn, BuildForm(conn, method, args, nvc), ct).ConfigureAwait(false);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			XmlElement root = doc.DocumentElement;
			if (root.LocalName == "exception")
				throw new InvalidOperationException(root.InnerText);
			ChatAjaxReply reply = new ChatAjaxReply();
			reply.ReturnCode = root.HasAttribute("ReturnCode") ? root.GetAttribute("ReturnCode") : "ERROR";
			reply.ServerMessage = root.GetAttribute("ServerMessage");
			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;
				if (e.LocalName == "cookie")
				{
					// Only the attributes present replace the kept values.
					if (e.HasAttribute("ConnectionId")) conn.Id = e.GetAttribute("ConnectionId");
					if (e.HasAttribute("ConnectionKey")) conn.Key = e.GetAttribute("ConnectionKey");
					if (e.HasAttribute("GuestName")) conn.GuestName = e.GetAttribute("GuestName");
					int responseId;
					if (int.TryParse(e.GetAttribute("ResponseId"), out responseId)) conn.ResponseId = responseId;
				}
				else if (e.LocalName == "message" && e.HasAttribute("value"))
				{
					reply.Messages.Add(e.GetAttribute("value"));
				}
			}
			return reply;
		}

		// ---- server messages ----

		void HandleMessages(List<string> messages)
		{
			foreach (string msg in messages)
			{
				// One bad message (or a failing handler) must not cost the others.
				try { HandleMessage(msg); }
				catch (Exception ex) { AppState.LogToServer("ChatClient: " + msg + " : " + ex); }
			}
		}

		void HandleMessage(string msg)
		{
			string id;
			NameValueCollection nvc;
			string[] args;
			ChatUtility.SplitMsg(msg, out id, out nvc, out args);
			Dictionary<string, string> props = null;
			if (nvc != null)
			{
				props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string key in nvc.Keys)
					props[key] = nvc[key];
			}
			ItemArgs info = new ItemArgs((string[])args.Clone(), props);

			switch (id)
			{
				case "MYINFO_UPDATED":
					ChatUser old = MyInfo;
					MyInfo = ChatUser.FromItemArgs(info);
					Raise("MYINFO", "UPDATED", MyInfo, old, null);
					break;
				case "ITEM_ADDED":
				case "ITEM_UPDATED":
				case "ITEM_REMOVED":
					HandleItem(id.Substring(5), info);
					break;
				case "CIU":
					// A partial customer update: its empty slots keep the known values.
					info[0] = "CUSTOMER";
					ItemArgs known;
					if (_customerItems.TryGetValue(info[1], out known))
						info.MergeItem(known);
					HandleItem("UPDATED", info);
					break;
				case "HISTORY_BEGIN":
					_inHistory = true;
					break;
				case "HISTORY_END":
					_inHistory = false;
					break;
				case "USER_MESSAGE":
					Raise("MESSAGE", _inHistory ? "ADDED" : "NEW", ChatMessage.FromArgs(info), null, null);
					break;
				case "USER_TYPING":
					Raise("USER", "TYPING", FindUser(info[0]) ?? new ChatUser() { UserId = info[0] }, null, null);
					break;
				case "LSDEPARTMENTTREE":
					LastDepartmentXml = info[0];
					break;
				case "LS_PROPERTY":
					_properties[info[0]] = info[1];
					break;
				case "FEEDBACK":
				case "FEEDBACKUPDATE":
				case "FEEDBACKDELETE":
					HandleFeedback(id, info);
					break;
				case "FEEDBACKHISTORY":
					SupportFeedback fb = new SupportFeedback();
					fb.FromArgs(info);
					Raise("FEEDBACKHISTORY", "NEW", fb, null, null);
					break;
				case "AGENTSESSION":
				case "CUSTOMERSESSION":
					SupportSession session = new SupportSession();
					session.FromArgs(info);
					Raise(id, "NEW", session, null, null);
					break;
				case "SESSIONMESSAGE":
					Raise(id, "NEW", ChatMessage.FromArgs(info), null, null);
					break;
				case "FEEDBACKHISTORYSTART":
				case "AGENTSESSIONSTART":
				case "CUSTOMERSESSIONSTART":
				case "SESSIONMESSAGESTART":
					Raise(id.Substring(0, id.Length - 5), "START", null, null, null);
					break;
				case "FEEDBACKHISTORYEND":
				case "AGENTSESSIONEND":
				case "CUSTOMERSESSIONEND":
				case "SESSIONMESSAGEEND":
					Raise(id.Substring(0, id.Length - 3), "END", null, null, null);
					break;
				case "SERVERSTATUS":
					Raise("SERVERSTATUS", "NEW", info[0], null, null);
					break;
				case "COBROWSE_UPDATE":
					// Its listeners take info1 as the url, whatever the event's name.
					Raise("COBROWSE", "COBROWSE_UPDATE", info[0], null, null);
					return;
			}
			Raise("RAWSTCMSG", id, args, nvc, null);
		}

		void HandleItem(string mode, ItemArgs info)
		{
			string prefix = info[0];
			string key = info[1];
			if (prefix == "USER")
			{
				ChatUser old;
				_users.TryGetValue(key, out old);
				if (mode == "REMOVED")
				{
					_users.Remove(key);
					Raise("USER", mode, old ?? ChatUser.FromItemArgs(info), null, null);
					return;
				}
				ChatUser user = ChatUser.FromItemArgs(info);
				_users[key] = user;
				Raise("USER", old == null ? "ADDED" : mode, user, old, null);
			}
			else if (prefix == "CUSTOMER")
			{
				ChatCustomer old;
				_customers.TryGetValue(key, out old);
				if (mode == "REMOVED")
				{
					_customerItems.Remove(key);
					_customers.Remove(key);
					if (old == null)
					{
						old = new ChatCustomer();
						old.FromItemArgs(info);
					}
					Raise("CUSTOMER", mode, old, null, null);
					return;
				}
				_customerItems[key] = info;
				ChatCustomer customer = new ChatCustomer();
				customer.FromItemArgs(info);
				_customers[key] = customer;
				Raise("CUSTOMER", old == null ? "ADDED" : mode, customer, old, null);
			}
		}

		void HandleFeedback(string id, ItemArgs info)
		{
			SupportFeedback fb = new SupportFeedback();
			fb.FromArgs(info);
			_feedbacks.RemoveAll(f => f.FeedbackId == fb.FeedbackId);
			if (id != "FEEDBACKDELETE")
				_feedbacks.Add(fb);
			Raise("FEEDBACK", id == "FEEDBACK" ? "ADDED" : id == "FEEDBACKUPDATE" ? "UPDATED" : "REMOVED", fb, null, null);
		}

		// ---- tables ----

		public ChatUser FindUser(string userId)
		{
			foreach (ChatUser user in _users.Values)
				if (string.Equals(user.UserId, userId, StringComparison.OrdinalIgnoreCase))
					return user;
			return null;
		}

		public ChatCustomer FindCustomer(string userId)
		{
			foreach (ChatCustomer customer in _customers.Values)
				if (string.Equals(customer.UserId, userId, StringComparison.OrdinalIgnoreCase))
					return customer;
			return null;
		}

		public bool IsMyInfo(ChatUser user)
		{
			return user != null && IsMyInfo(user.UserId);
		}

		public bool IsMyInfo(string userId)
		{
			return MyInfo != null && string.Equals(MyInfo.UserId, userId, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>A server property (LS_PROPERTY), or null.</summary>
		public string GetProperty(string name)
		{
			string value;
			return _properties.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>Whether the own private property holds the value (the value comes first).</summary>
		public bool PriPropEquals(string value, string name)
		{
			return MyInfo != null && string.Equals(MyInfo.PrivateProperties[name], value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Whether the signed-in agent belongs to the department (its name or id); read from the department tree once per tree.</summary>
		public bool FastGetIsInDepartment(string department)
		{
			if (MyInfo == null || string.IsNullOrEmpty(LastDepartmentXml))
				return false;
			string key = MyInfo.UserId + "\n" + LastDepartmentXml;
			if (key != _departmentKey)
			{
				HashSet<string> mine = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(LastDepartmentXml);
				foreach (XmlElement dep in doc.DocumentElement.SelectNodes("department"))
				{
					foreach (XmlElement agent in dep.SelectNodes("agent"))
					{
						if (IsMyInfo(agent.GetAttribute("userid")))
						{
							mine.Add(dep.GetAttribute("name"));
							mine.Add(dep.GetAttribute("departmentid"));
						}
					}
				}
				_myDepartments = mine;
				_departmentKey = key;
			}
			return _myDepartments.Contains(department);
		}

		// ---- outgoing messages (sent with the next SYNCDATA) ----

		public void PushCTSMessage(string msgid, NameValueCollection nvc, params string[] args)
		{
			lock (_gate) _outgoing.Add(ChatUtility.JoinToMsg(msgid, nvc, args));
			try
			{
				if (_poke.CurrentCount == 0)
					_poke.Release();
			}
			catch (SemaphoreFullException)
			{
			}
		}

		/// <summary>ONLINE, AWAY, BUSY or APPEAROFFLINE; kept for the next CONNECT too.</summary>
		public void SetOnlineStatus(string status)
		{
			_onlineStatus = status;
			PushCTSMessage("USER_COMMAND", null, "ONLINESTATUS", status);
		}

		public void SetPrivateProperty(string name, string value)
		{
			PushCTSMessage("USER_COMMAND", null, "PRIVATEPROPERTY", name, value);
		}

		/// <summary>A null value removes the property.</summary>
		public void SetPublicProperty(string name, string value)
		{
			PushCTSMessage("USER_COMMAND", null, "PUBLICPROPERTY", name, value);
		}

		public void SendMessage(string text, string html)
		{
			PushCTSMessage("USER_MESSAGE", null, text, html, null, null, "0");
		}

		public void SendWhisperMessage(string targetUserId, string text, string html)
		{
			ChatUser target = FindUser(targetUserId);
			PushCTSMessage("USER_MESSAGE", null, text, html, targetUserId, target == null ? null : target.DisplayName, "1");
		}

		public void SendEmotion(string emotion)
		{
			PushCTSMessage("USER_MESSAGE", new NameValueCollection() { { "Emotion", emotion } }, "", "", null, null, "0");
		}

		/// <summary>Only stamps the time: the sync loop sends USER_TYPING.</summary>
		public void SetIsTyping()
		{
			lock (_gate) _typingTime = DateTime.Now;
		}

		public void SendAnnouncement(string text, string html)
		{
			PushCTSMessage("LSADMIN_COMMAND", null, "SENDANNOUNCEMENT", text, html);
		}

		public void LoadServerStatus()
		{
			PushCTSMessage("LSADMIN_COMMAND", null, "LOADSERVERSTATUS");
		}

		public void AcceptCustomer(string customerUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "ACCEPTCUSTOMER", customerUserId);
		}

		public void InviteCustomer(string customerUserId, string message)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "INVITECUSTOMER", customerUserId, message);
		}

		public void InviteToSession(string customerUserId, string agentUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "INVITETOSESSION", customerUserId, agentUserId);
		}

		public void TransferToSession(string customerUserId, string agentUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "TRANSFERTOSESSION", customerUserId, agentUserId);
		}

		public void ChangeToOffline(string agentUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "CHANGETOOFFLINE", agentUserId);
		}

		public void NewDepartment(string name)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "DEPARTMENT_CREATE", name);
		}

		public void RenameDepartment(string department, string newName)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "DEPARTMENT_RENAME", department, newName);
		}

		public void DeleteDepartment(string department)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "DEPARTMENT_DELETE", department);
		}

		/// <summary>An unknown agent name is answered with COMMAND_RETURN MESSAGE_ADDAGENT_NOUSER.</summary>
		public void AddAgent(string department, string agentName)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "DEPARTMENT_ADDAGENT", department, agentName);
		}

		public void RemoveAgent(string department, string agentUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "DEPARTMENT_REMOVEAGENT", department, agentUserId);
		}

		public void LoadFeedbackHistory()
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "FEEDBACK_HISTORY");
		}

		public void SetFeedbackComment(int feedbackId, string comment)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "FEEDBACK_COMMENT", feedbackId.ToString(), comment);
		}

		public void DeleteFeedback(int feedbackId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "FEEDBACK_DELETE", feedbackId.ToString());
		}

		public void LoadAgentSessions(string agentUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "LOADAGENTSESSIONS", agentUserId);
		}

		public void LoadCustomerSessions(string customerUserId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "LOADCUSTOMERSESSIONS", customerUserId);
		}

		/// <summary>Dates as yyyy-MM-dd; an empty criterion matches any.</summary>
		public void SearchAgentSessions(string beginDate, string endDate, string agentUserId, string departmentId,
			string customer, string email, string ipAddress, string culture)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "SEARCHAGENTSESSIONS", beginDate, endDate, agentUserId, departmentId,
				customer, email, ipAddress, culture);
		}

		public void LoadSessionMessages(int sessionId)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "LOADSESSIONMESSAGES", sessionId.ToString());
		}

		/// <summary>Answered with LSAGENT_COMMAND SETTING name value (a RAWSTCMSG event).</summary>
		public void LoadSetting(string name)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "LOADSETTING", name);
		}

		public void SaveSetting(string name, string value)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "SAVESETTING", name, value);
		}

		/// <summary>Hides (or shows again) the visitors who are only browsing.</summary>
		public void SetHideVisitor(bool hide)
		{
			PushCTSMessage("LSAGENT_COMMAND", null, "HideVisitCustomer", hide.ToString());
		}

		/// <summary>
		/// Uploads the file into this place's chat through consoleupload.ashx, beside ChatAjax.ashx;
		/// the server then posts it to the chat. A refusal ("ERROR:text") throws.
		/// </summary>
		public void OperatorSendFile(string path)
		{
			byte[] bytes = File.ReadAllBytes(path);
			string hash;
			using (MD5 md5 = MD5.Create())
				hash = Convert.ToBase64String(md5.ComputeHash(bytes));
			string url = _url.Substring(0, _url.LastIndexOf('/') + 1) + "consoleupload.ashx?filename=" + Uri.EscapeDataString(Path.GetFileName(path))
				+ "&place=" + Uri.EscapeDataString(_place) + "&hash=" + Uri.EscapeDataString(hash);
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = "POST";
			req.CookieContainer = CookieContainer;
			if (AppState.GetProxy() != null)
				req.Proxy = AppState.GetProxy();
			using (Stream stream = req.GetRequestStream())
				stream.Write(bytes, 0, bytes.Length);
			string reply;
			using (WebResponse res = req.GetResponse())
			using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
				reply = reader.ReadToEnd();
			if (reply.StartsWith("ERROR:", StringComparison.Ordinal))
				throw new InvalidOperationException(reply.Substring(6));
		}

		// ---- web console calls (consoleajax.ashx, with this client's cookies) ----

		AjaxService ConsoleAjax()
		{
			return new AjaxService(AppState.SiteUrl + "webconsole/consoleajax.ashx?hccid=" + Uri.EscapeDataString(AppState.SiteId ?? ""))
			{
				CookieContainer = CookieContainer
			};
		}

		static bool Flag(IDictionary<string, object> map, string name)
		{
			object value;
			return map.TryGetValue(name, out value) && value is bool && (bool)value;
		}

		static string Text(IDictionary<string, object> map, string name)
		{
			object value;
			return map.TryGetValue(name, out value) ? Convert.ToString(value) : null;
		}

		/// <summary>Any other web console call (LoadSessionInfo, SaveSessionInfo, SaveVisitorNote ...); its result as AjaxService gives it.</summary>
		public Task<object> InvokeConsoleAsync(string method, params object[] args)
		{
			return ConsoleAjax().InvokeAsync(method, args);
		}

		/// <summary>Null when the service answers with no record.</summary>
		public async Task<AiHandoffInfo> GetAiHandoffInfoAsync(string place)
		{
			IDictionary<string, object> map = await ConsoleAjax().InvokeAsync("GetAiHandoffInfo", new object[] { place }).ConfigureAwait(false) as IDictionary<string, object>;
			if (map == null)
				return null;
			return new AiHandoffInfo()
			{
				// Names are matched ignoring case, so aiActive covers AiActive.
				AiActive = Flag(map, "aiActive") || Flag(map, "IsAiActive"),
				Exists = Flag(map, "Exists"),
				Summary = Text(map, "Summary"),
				Reason = Text(map, "Reason"),
			};
		}

		public async Task<bool> TakeOverAiSessionAsync(string place)
		{
			IDictionary<string, object> map = await ConsoleAjax().InvokeAsync("TakeOverAiSession", new object[] { place }).ConfigureAwait(false) as IDictionary<string, object>;
			return map != null && Flag(map, "ok");
		}

		/// <summary>The translation, or "" when the service has none.</summary>
		public async Task<string> TranslateTextAsync(string text, string targetLanguage)
		{
			object result = await ConsoleAjax().InvokeAsync("TranslateText", new object[] { text, targetLanguage }).ConfigureAwait(false);
			IDictionary<string, object> map = result as IDictionary<string, object>;
			if (map != null)
				return Text(map, "text") ?? "";
			return Convert.ToString(result) ?? "";
		}

		public async Task<AiDraftReply> GetAiDraftReplyAsync(string place)
		{
			IDictionary<string, object> map = await ConsoleAjax().InvokeAsync("GetAiDraftReply", new object[] { place }).ConfigureAwait(false) as IDictionary<string, object>;
			if (map == null)
				return null;
			return new AiDraftReply() { Available = Flag(map, "Available"), Draft = Text(map, "Draft") };
		}
	}

	/// <summary>The web console's GetAiHandoffInfo answer.</summary>
	public class AiHandoffInfo
	{
		public bool AiActive;
		public bool Exists;
		public string Summary;
		public string Reason;
	}

	/// <summary>The web console's GetAiDraftReply answer.</summary>
	public class AiDraftReply
	{
		public bool Available;
		public string Draft;
	}
}
