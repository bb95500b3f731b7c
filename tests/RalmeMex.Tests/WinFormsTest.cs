using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>What the Windows Forms tests share: alice signed in to the stand-in server (RALMEMEX_SERVER)
    /// as 001's Program does, with her main window; bob, a second agent on a client of his own; visitors
    /// who play through /visitor/ and leave when the test ends.</summary>
    public abstract class WinFormsTest : IDisposable
    {
        protected MainForm form;
        protected ChatClient bob;
        protected readonly List<object[]> bobEvents = new List<object[]>();
        protected readonly List<string> visitors = new List<string>();

        /// <summary>Signs alice in, connects and shows the main window until its panels are built (a moment after it loads).</summary>
        protected void Open()
        {
            Pump.Init();
            Assert.Null(Program.SignIn(Server, "100200", "alice", "alice-pw"));
            MyApp.AppClient.Connect();
            form = new MainForm();
            form.Show();
            Assert.True(Until(() => MyApp.AppClient.IsConnected() && All<DragDropTabControl>(form).Any()));
        }

        /// <summary>Bob signs in with cookies of his own and connects to the agents' place.</summary>
        protected void Bob()
        {
            CookieContainer alice = AppState.AppCookie;
            AppState.AppCookie = new CookieContainer();
            try
            {
                Assert.Equal(0, SubsiteSupportService.LoginRalmeMexAsync("bob", "bob-pw").Result.ResultCode);
                bob = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", "SupportAgent");
            }
            finally { AppState.AppCookie = alice; }
            bob.AllEvent += (name, type, i1, i2, i3) => bobEvents.Add(new[] { name, type, i1 });
            bob.Connect();
            Assert.True(Until(() => bob.IsConnected() && MyApp.AppClient.FindUser("2") != null));
        }

        public void Dispose()
        {
            foreach (string id in visitors)
                Visitor("leave?id=" + id);
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                open.Dispose();
            if (form != null && !form.IsDisposed)
                form.CloseAndExit();
            MyApp.AppClient?.Disconnect(true);
            bob?.Disconnect(true);
        }

        /// <summary>A visitor who arrives and asks for a chat; returns its id once the console knows it.</summary>
        protected string Waiting(string name)
        {
            string id = Visitor("arrive?name=" + name + "&email=" + name + "@shop.test&department=Sales&question=Where%20is%20my%20order%3F"
                + "&url=http://shop.test/cart&geo=DE%7CGermany%7CBE%7CBerlin%7CBerlin%7C52.52%7C13.40");
            visitors.Add(id);
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            Assert.True(Until(() => MyApp.AppClient.FindCustomer(id)?.Status == "WAIT"));
            return id;
        }

        protected static T Find<T>(Control root, string name) where T : Control => root.Controls.Find(name, true).OfType<T>().First();

        protected static void Click(Control root, string name) => Find<Button>(root, name).PerformClick();

        protected static void Type(Control root, string name, string text) => Find<Control>(root, name).Text = text;

        /// <summary>The item of that name in the tool strips and menus under root, drop-downs included.</summary>
        protected static ToolStripItem Item(Control root, string name) => All<ToolStrip>(root).SelectMany(s => Items(s.Items)).First(i => i.Name == name);

        /// <summary>Runs act on the dialog that open shows, inside its modal loop; it is closed after.</summary>
        protected static void Modal<T>(Action open, Action<T> act, Func<T, bool> which = null) where T : Form
        {
            Exception error = null;
            Timer timer = new Timer() { Interval = 100 };
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal && (which == null || which(f)));
                if (dialog == null)
                    return;
                timer.Dispose();
                try { act(dialog); }
                catch (Exception ex) { error = ex; }
                if (!dialog.IsDisposed && dialog.Visible)
                    dialog.Dispose();
            };
            timer.Start();
            open();
            timer.Dispose();
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>Answers the message box that open shows with OK.</summary>
        protected static void Ok(Action open) => Modal<Form>(open, box => box.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick(), f => f.GetType().Name == "MessageBoxForm");
    }
}
