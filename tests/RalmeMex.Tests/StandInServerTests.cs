using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>The core's subsite and console calls against the stand-in chat server that .ci/test
    /// starts (RALMEMEX_SERVER; agents and site id from stubs/ChatServer/site.json). AppState is
    /// process-wide, so tests that set it share one collection.</summary>
    [Collection("AppState")]
    public class StandInServerTests
    {
        /// <summary>
        /// Result code 0 is success and 3 is a wrong password, as the test below asserts.
        /// </summary>
        static async Task<int> Login(string user, string password) =>
            (await SubsiteSupportService.LoginRalmeMexAsync(user, password)).ResultCode;

        [Fact]
        public async Task Agent_signs_in_on_the_subsite_and_the_login_cookie_keeps_the_session()
        {
            AppState.SetupUrlBase(Server, null);
            // A fresh container, so no session cookie from an earlier test signs this one in.
            AppState.AppCookie = new CookieContainer();

            Assert.False(await SubsiteSupportService.SupportIsLogonAsync());
            Assert.Equal(3, await Login("bob", "wrong"));
            // A failed login must leave no session behind.
            Assert.False(await SubsiteSupportService.SupportIsLogonAsync());

            Assert.Equal(0, await Login("bob", "bob-pw"));
            Assert.Contains(AppState.AppCookie.GetCookies(new Uri(Server)).Cast<Cookie>(), c => c.Name == "HCUSER");
            Assert.True(await SubsiteSupportService.SupportIsLogonAsync());
            // The server time must be within a minute of the local clock either way.
            Assert.InRange(await SubsiteSupportService.GetServerTimeAsync(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Visitor_note_saved_through_consoleajax_loads_again_until_deleted()
        {
            var ajax = new AjaxService(Server + "webconsole/consoleajax.ashx?hccid=100200");
            // The key is new on every run, so a note left behind by an earlier run cannot break
            // Assert.Single.
            string key = "Guest:" + Guid.NewGuid().ToString("N");
            // "Guest:unknown" has no note, so only the note under key comes back.
            List<object> Notes() => (List<object>)((Dictionary<string, object>)ajax.Invoke("LoadVisitorNotes",
                new object[] { new[] { key, "Guest:unknown" } }))["notes"];

            // The text carries <, & and CRLF, so it checks that the note round-trips unchanged
            // through the service's encoding.
            var saved = (Dictionary<string, object>)ajax.Invoke("SaveVisitorNote", new object[] { key, "calls back <Monday>\r\n& prefers mail" });
            Assert.Equal(true, saved["ok"]);
            var note = (Dictionary<string, object>)Assert.Single(Notes());
            Assert.Equal(key, note["VisitorKey"]);
            Assert.Equal("calls back <Monday>\r\n& prefers mail", note["Text"]);

            ajax.Invoke("DeleteVisitorNote", new object[] { key });
            Assert.Empty(Notes());
        }
    }
}
