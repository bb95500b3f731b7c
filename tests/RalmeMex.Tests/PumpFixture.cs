using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Forms;

// AsyncManager, AppState and the Windows Forms tests are process-wide: run one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeMex.Tests
{
    /// <summary>The stand-in chat server that .ci/test starts (RALMEMEX_SERVER; agents and site id from
    /// stubs/ChatServer/site.json), its visitor's side, and the Windows Forms tests' lookups.</summary>
    static class StandIn
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("RALMEMEX_SERVER")
            ?? throw new InvalidOperationException("RALMEMEX_SERVER is not set: start stubs/ChatServer (see README).");

        public static string Visitor(string query) => new WebClient().DownloadString(Server + "visitor/" + query);

        public static string Unique(string name) => name + Environment.TickCount % 100000;

        /// <summary>Pumps the chat events and the windows' messages until the condition holds.</summary>
        public static bool Until(Func<bool> condition) => Pump.Until(() => { Application.DoEvents(); return condition(); });

        public static IEnumerable<T> All<T>(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        public static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) => items.Cast<ToolStripItem>()
            .SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? Items(d.DropDownItems) : new ToolStripItem[0]));
    }
}
