/*
 * Static helpers for text encoding and trimming, form and control activation, timers, a serial
 * background queue, image and thumbnail loading, sound playback through the Windows multimedia
 * API, JSON-to-HTML row conversion and saving downloads. SafeQueueThread runs queued callbacks one
 * at a time, in order, on one pool thread; LoadImage downloads through it, and
 * LoadImageForMenuItem sends results back to the caller's synchronization context. Sounds named in
 * settings are downloaded once into a local folder, with bundled files as fallback, and all
 * playback passes through AsyncManager to MCI.Play.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net;
using System.Drawing.Imaging;

namespace RalmeMex
{
    public class MyUtility
    {
        [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();

        /// <summary>
        /// A protected constructor blocks direct instantiation but still allows derived classes.
        /// </summary>
        protected MyUtility()
        {
        }

        /// <summary>
        /// Escape输出字符串
        /// </summary>
        /// <param name="str">输入字符串</param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            // A null string throws ArgumentNullException from Uri.EscapeDataString.
            return Uri.EscapeDataString(str);
        }

        /// <summary>
        /// Escape输出字符串
        /// </summary>
        /// <param name="str">输入字符串</param>
        /// <returns></returns>
        public static string UrlDecode(string str)
        {

            return Uri.UnescapeDataString(str);
        }

        /// <summary>
        /// HTML转换
        /// </summary>
        /// <param name="text">输入字符串</param>
        /// <returns></returns>
        public static string HtmlEncode(string text)
        {
            return HtmlEncode(text, false);
        }

        public static string HtmlEncode(string text, bool br)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            // "&" is replaced first so the ampersands of entities added afterwards are not encoded
            // again; null or empty input gives "".
            text = text.Replace("&", "&amp;");
            text = text.Replace("<", "&lt;");
            text = text.Replace(">", "&gt;");
            text = text.Replace("\"", "&quot;");
            text = text.Replace("'", "&apos;");

            if (br)
            {
                // Carriage returns are dropped before newlines become <br/>, so a CRLF pair yields
                // a single break.
                text = text.Replace("\r", "");
                text = text.Replace("\n", "<br/>");
            }

            return text;
        }

        public static string LimitString(string str, int maxlen)
        {
            if (str == null)
                return null;

            // Strings shorter than maxlen come back unchanged; others, even one exactly maxlen
            // long, become maxlen characters ending in "..": "abcdefg" with maxlen 6 gives
            // "abcd..". A maxlen below 2 then makes Substring throw.
            if (str.Length < maxlen)
                return str;

            return str.Substring(0, maxlen - 2) + "..";
        }

        /// <summary>
        /// 将字符串转换为bool型。
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <returns>转换值</returns>
        public static bool ToBoolean(string str, bool defval)
        {
            if (str == null || str == "")
                return defval;

            // Convert.ToBoolean accepts "true" or "false" in any case, with surrounding spaces;
            // any other text throws FormatException.
            return Convert.ToBoolean(str);
        }

        public static bool IsActiveForm(Form form)
        {
            // Reading Handle creates the window handle if it does not exist yet before comparing
            // it with the foreground window.
            return form.Handle.ToInt32() == GetForegroundWindow();
        }

        public static bool IsDesignMode(Control ctrl)
        {
            // Climbs the parent chain and returns true if the control or any ancestor is sited in
            // a designer.
            if (ctrl.Site != null && ctrl.Site.DesignMode)
                return true;
            if (ctrl.Parent != null)
                return IsDesignMode(ctrl.Parent);
            return false;
        }

        public static void MakeVisible(Control ctrl)
        {
            if (ctrl == null)
                throw new ArgumentNullException("ctrl");

            Form frmCtrl = ctrl as Form;
            if (frmCtrl == null)
                frmCtrl = ctrl.FindForm();
            if (frmCtrl == null)
                return;

            // An MDI child shows only when its parent form does, so the parent is made visible
            // first, recursively.
            if (frmCtrl.IsMdiChild)
            {
                MyUtility.MakeVisible(frmCtrl.MdiParent);
                frmCtrl.BringToFront();
            }

            // show the container form
            frmCtrl.Show();
            frmCtrl.Activate();
            // A minimized form is maximized rather than restored to its previous size.
            if (frmCtrl.WindowState == FormWindowState.Minimized)
                frmCtrl.WindowState = FormWindowState.Maximized;

            // Walks up to the top-level form, selecting each enclosing tab page and activating
            // each control in its container; the loop stops at the parentless control, so the form
            // itself is not passed to ActivateControl.
            while (ctrl != null)
            {
                if (ctrl.Parent == null)
                    return;

                TabPage tp = ctrl as TabPage;
                if (tp != null)
                {
                    // A tab page's parent must be a DragDropTabControl; the cast throws for any
                    // other tab control.
                    DragDropTabControl parenttp = (DragDropTabControl)tp.Parent;
                    parenttp.SelectedIndex = parenttp.TabPages.IndexOf(tp);
                }

                ctrl.GetContainerControl().ActivateControl(ctrl);
                ctrl = ctrl.Parent;
            }
        }
       
        public static void SetTimeout(int ms, EventHandler handler)
        {
            SetTimeout(ms, handler, null, null);
        }

        public static void SetTimeout(int ms, EventHandler handler, object source, EventArgs args)
        {
            // Source and args reach the handler as given, both null in the short overload; a null
            // handler only fails when the timeout fires.
            AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(ms),
                new Callback(
                    delegate()
                    {
                        handler(source, args);
                    }));
        }

        public static string GetCustomerStatusText(string status)
        {
            switch (status)
            {
                case "WAIT":
                    return "Waiting";

                case "VISIT":
                    return "Browsing";

                case "INVITE":
                    return "Inviting";

                case "SERVICE":
                    return "Chatting";

                case "NOASK":
                    return "Busy..";
            }
            // Unknown codes, and null, are returned unchanged.
            return status;
        }

        class ThreadItem
        {
            public WaitCallback Callback;
            public Object State;
        }

        /// <summary>
        /// _threadrun is true while a worker runs or is scheduled; it and the queue are read and
        /// changed only under the queue's lock.
        /// </summary>
        private static Queue<ThreadItem> _threaditems = new Queue<ThreadItem>();
        private static bool _threadrun = false;

        public static void SafeQueueThread(WaitCallback callback)
        {
            SafeQueueThread(callback, null);
        }

        public static void SafeQueueThread(WaitCallback callback, object state)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            lock (_threaditems)
            {
                // At most one worker exists, so callbacks run one after another in queue order.
                // Starting it before enqueueing is harmless, as it cannot dequeue until this lock
                // is released.
                if (!_threadrun)
                {
                    _threadrun = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadFunc));
                }

                ThreadItem item = new ThreadItem();
                item.Callback = callback;
                item.State = state;

                _threaditems.Enqueue(item);
            }
        }

        /// <summary>
        /// Each item is taken under the lock but run outside it, so new items can be queued
        /// meanwhile. A callback that throws ends the loop, and the finally block schedules a new
        /// worker for what remains.
        /// </summary>
        static void ThreadFunc(Object state)
        {
            try
            {
                while (true)
                {
                    ThreadItem item;
                    lock (_threaditems)
                    {
                        if (_threaditems.Count == 0)
                            return;
                        item = _threaditems.Dequeue();
                    }
                    item.Callback(item.State);
                }
            }
            finally
            {
                // Checked under the lock however the loop ends: the flag is cleared when nothing
                // waits, otherwise a new worker takes the remaining items.
                lock (_threaditems)
                {
                    if (_threaditems.Count > 0)
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadFunc));
                    else
                        _threadrun = false;
                }
            }
        }

        /// <summary>
        /// Downloads kept by LoadImage when cacheIt is true; entries are never removed.
        /// </summary>
        static Dictionary<string, Image> images = new Dictionary<string, Image>();

        static object loadimagelock = new object();

        /// <summary>
        /// A hit calls back at once on the caller's thread; a miss queues the download on the
        /// serial worker and calls back there with the image, or with null on failure.
        /// </summary>
        public static void LoadImage(string url, bool cacheIt, Action<System.Drawing.Image> callback)
        {
            Image img;
            bool cached;
            lock (images)
                cached = images.TryGetValue(url, out img);
            if (cached)
            {
                callback(img);
                return;
            }

            SafeQueueThread(
                delegate(Object state)
                {
                    try
                    {
                        try
                        {
                            lock (loadimagelock)
                            {
                                // Checked again because an earlier queued request for the same URL
                                // may have stored the image meanwhile.
                                if (!images.TryGetValue(url, out img))
                                {
                                    using (WebResponse response = WebRequest.Create(url).GetResponse())
                                    {
                                        // The image keeps reading its stream, so the data is held
                                        // in a memory stream that stays open with the image.
                                        MemoryStream ms = new MemoryStream();
                                        using (Stream rs = response.GetResponseStream())
                                            rs.CopyTo(ms);
                                        ms.Position = 0;
                                        img = Image.FromStream(ms);
                                    }
                                    // With cacheIt false nothing is stored, so each such call
                                    // downloads again.
                                    if (cacheIt)
                                        lock (images)
                                            images.Add(url, img);
                                }
                            }
                        }
                        catch
                        {
                            callback(null);
                            return;
                        }

                        // Exceptions thrown by the callback itself reach the outer handler and are
                        // dropped.
                        callback(img);
                    }
                    catch (Exception)
                    {
                    }
                });
        }
        static Dictionary<string, Image> menuThumbnails = new Dictionary<string, Image>();
 
        /// <summary>
        /// A cached thumbnail is applied at once. Otherwise the caller's synchronization context is
        /// captured so the 16 by 16 thumbnail built on the worker is stored and applied through it;
        /// without a context both happen on the worker. A failed download leaves the item unchanged
        /// and caches nothing.
        /// </summary>
        public static void LoadImageForMenuItem(ToolStripMenuItem item, string url)
        {
            Image thb;
            if (menuThumbnails.TryGetValue(url, out thb))
            {
                item.Image = thb;
                return;
            }

            SynchronizationContext uiContext = SynchronizationContext.Current;
            LoadImage(url, false,
                delegate(System.Drawing.Image img)
                {
                    if (img == null)
                        return;
                    thb = img.GetThumbnailImage(16, 16, GetThumbnailImageAbort, System.IntPtr.Zero);
                    SendOrPostCallback apply = delegate(object s)
                    {
                        menuThumbnails[url] = thb;
                        item.Image = thb;
                    };
                    if (uiContext != null)
                        uiContext.Post(apply, null);
                    else
                        apply(null);
                });
        }

        /// <summary>
        /// The thumbnail call requires this callback; returning false never cancels it.
        /// </summary>
        private static bool GetThumbnailImageAbort()
        {
            return false;
        }

        public class MCI
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            static extern int GetShortPathName(string lpszLongPath,
                StringBuilder shortFile, int cchBuffer);

            [DllImport("winmm.dll", CharSet = CharSet.Auto)]
            private static extern Int32 mciSendString(string lpstrCommand,
                     StringBuilder lpstrReturnString,
                     Int32 uReturnLength,
                     Int32 hwndCallback);

            /// <summary>
            /// Asks for the short form of the path in a 256-character buffer; the return code is
            /// ignored.
            /// </summary>
            private static string GetShortPathName(string filename)
            {
                StringBuilder sb = new StringBuilder();
                sb.EnsureCapacity(256);
                GetShortPathName(filename, sb, sb.Capacity);
                return sb.ToString();
            }

            /// <summary>
            /// Sends one MCI command and returns whatever reply fits in a 1000-character buffer.
            /// </summary>
            private static string mciSendString(string command)
            {
                StringBuilder sb = new StringBuilder();
                sb.EnsureCapacity(1000);
                mciSendString(command, sb, sb.Capacity, 0);
                return sb.ToString();
            }

            /// <summary>
            /// Set when the type initializes, so a Play within 100 ms of that is skipped too.
            /// </summary>
            static DateTime _lastplaytime = DateTime.Now;

            public static void Play(string filename)
            {
                // Calls under 100 ms after the last accepted one are dropped. Closing every MCI
                // device first cuts off any sound still playing; the quotes let the path contain
                // spaces.
                if ((DateTime.Now - _lastplaytime).TotalMilliseconds < 100)
                    return;
                _lastplaytime = DateTime.Now;

                mciSendString("close all");
                mciSendString("open \"" + filename + "\" alias media");
                mciSendString("play media");
            }
        }

        public static void PlaySound(string soundName)
        {
            string soundkey = null;
            // Only type, ring and visitor, in any case, map to a settings key, and visitor also
            // switches the bundled file name to online. Other names go straight to the bundled
            // file. A custom sound is used only when a client exists, PriPropEquals("False",
            // "UseOnlineSound") is false and the setting is not empty.
            switch (soundName.ToLower())
            {
                case "type": soundkey = "SoundMessage"; break;
                case "ring": soundkey = "SoundRequest"; break;
                case "visitor": soundName = "online"; soundkey = "SoundVisitor"; break;
                case "newemail": break;
            }
            if (soundkey != null && MyApp.AppClient != null && !MyApp.AppClient.PriPropEquals("False", "UseOnlineSound"))
            {
                string custsound = MyApp.Settings[soundkey];
                if (!string.IsNullOrEmpty(custsound))
                {
                    DownloadAndPlay(custsound, soundName);
                    return;
                }
            }
            PlaySoundFile("Sound\\" + soundName + ".mp3");
        }

        public static void DownloadAndPlay(string sound, string soundName)
        {
            // A name with any character invalid in file names, path separators included, is
            // ignored, which keeps the file inside the sound folder.
            if (sound.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                return;

            // Builds three nested folders under local application data, creating each one that is
            // missing.
            string iopath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            iopath = Path.Combine(iopath, "LorriVex");
            if (!Directory.Exists(iopath))
                Directory.CreateDirectory(iopath);
            iopath = Path.Combine(iopath, "RalmeMex");
            if (!Directory.Exists(iopath))
                Directory.CreateDirectory(iopath);
            
            iopath = Path.Combine(iopath, "sound");
            if (!Directory.Exists(iopath))
                Directory.CreateDirectory(iopath);

            string filepath = Path.Combine(iopath, sound + ".mp3");
            // A sound already downloaded plays without contacting the server.
            if (File.Exists(filepath))
            {
                PlaySoundFile(filepath);
                return;
            }

            string url = MyApp.SiteUrl + "webconsole/Sound/" + sound + ".mp3";

            ThreadPool.QueueUserWorkItem(
                delegate(object state)
                {
                    // The lock keeps downloads to one at a time; the existence check ran outside
                    // it, so two calls for one sound may both download, and the later one
                    // overwrites the file.
                    lock (downsoundlock)
                    {
                        try
                        {
                            using (HttpWebResponse rsp = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse())
                            {
                                Byte[] buffer = new Byte[1024 * 64];
                                using (Stream responseStream = rsp.GetResponseStream())
                                {
                                    using (FileStream newstream = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        while (true)
                                        {
                                            int read = responseStream.Read(buffer, 0, buffer.Length);
                                            if (read == 0)
                                                break;
                                            newstream.Write(buffer, 0, read);
                                        }
                                    }
                                }
                            }
                            PlaySoundFile(filepath);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // On any failure the bundled sound plays instead and a partly
                                // written file is deleted, so the next call retries the download.
                                PlaySoundFile("Sound\\" + soundName + ".mp3");
                                if (File.Exists(filepath))
                                    File.Delete(filepath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                });
        }       

        static object downsoundlock = new object();

        public static void PlaySoundFile(string soundFilePath)
        {
            AsyncManager.AddCallback(new Callback(
                delegate()
                {
                    // Path.Combine returns its second argument when that is rooted, so downloaded
                    // files keep their absolute path while bundled relative paths resolve against
                    // the current directory when the callback runs.
                    soundFilePath = Path.Combine(Directory.GetCurrentDirectory(), soundFilePath);
                    MyUtility.MCI.Play(soundFilePath);
                }));
        }

        /// <summary>
        /// Expects a JSON array of objects with text, value and an optional enable flag; each
        /// object without enable, or with it true, becomes a row of text, a colon and the value,
        /// with line breaks kept as &lt;br/&gt;. Null, empty or "[]" gives "".
        /// </summary>
        public static string JsonToTableRow(string msg)
        {
            if (string.IsNullOrEmpty(msg) || msg == "[]")
                return "";
            try
            {
                string emsg = msg;
                Regex re = new Regex(@"\\x[0-9A-Fa-f]{2}");
                emsg = re.Replace(emsg,
                    delegate(Match m)
                    {
                        return @"\u00" + m.Value.Substring(2, 2);
                    });
                StringBuilder strResult = new StringBuilder();
                foreach (JObject jdata in (JArray)JsonConvert.DeserializeObject(emsg))
                {
                    JValue jvenable = jdata["enable"] as JValue;
                    if (jvenable == null || Convert.ToBoolean(jvenable.ToObject(typeof(bool))))
                    {
                        // A missing key gives null, which Convert.ToString turns into "".
                        string text = Convert.ToString(jdata["text"]);
                        string value = Convert.ToString(jdata["value"]);
                        strResult.Append("<tr><td>")
                            .Append(HtmlEncode(text))
                            .Append("</td><td>:</td><td>")
                            .Append(HtmlEncode(value, true))
                            .Append("</td></tr>");
                    }
                }
                return strResult.ToString();
            }
            catch
            {
                // Any parse or cast failure drops rows already built and returns one row labelled
                // Custom holding the whole message, HTML-encoded.
                return "<tr><td>Custom</td><td>" + HtmlEncode(msg, false) + "</td></tr>";
            }
        }

        /// <summary>
        /// Sends the app's cookies, follows redirects, then asks where to save in a modal dialog;
        /// filename is only the suggested name. Errors go to a message box, and the response is
        /// closed in every case, cancel included.
        /// </summary>
        public static void DownloadFile(string url, string filename)
        {
            HttpWebResponse src = null;
            try
            {
                HttpWebRequest reqserver = (HttpWebRequest)WebRequest.Create(url);
                reqserver.CookieContainer = MyApp.AppCookie;
                reqserver.AllowAutoRedirect = true;
                src = (HttpWebResponse)reqserver.GetResponse();
                string contentDispo = src.GetResponseHeader("Content-Disposition");
                if (contentDispo != null)
                {
                    int idx;
                    // Everything after "filename=" is taken with quotes stripped and used only
                    // when longer than five characters: filename="report.pdf" gives report.pdf.
                    if ((idx = contentDispo.IndexOf("filename=")) != -1)
                    {
                        contentDispo = contentDispo.Substring(idx + 9);
                        contentDispo = contentDispo.Replace("\"", "").Replace("'", "");
                        if (contentDispo.Length > 5)
                            filename = contentDispo;
                    }
                }
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = filename;
                if (DialogResult.OK != dlg.ShowDialog())
                    return;

                using (Stream responseStream = src.GetResponseStream())
                {
                    // Copies in 64 KB chunks until Read returns 0.
                    Byte[] buffer = new Byte[1024 * 64];
                    using (Stream newStream = dlg.OpenFile())
                    {
                        while (true)
                        {
                            int read = responseStream.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                                break;
                            newStream.Write(buffer, 0, read);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (src != null)
                    src.Close();
            }
        }
    }
}
