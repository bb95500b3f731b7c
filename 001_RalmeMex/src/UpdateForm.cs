using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net;

using System.Globalization;
using System.Xml;
using System.Diagnostics;
using System.IO;

namespace RalmeMex
{
    /// <summary>
    /// Summary description for UpdateForm.
    /// </summary>
    public class UpdateForm : Form
    {
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        XmlDocument doc2;
     
        Thread t;
        Exception lasterr;
        private Label labelmsg;
        private bool _cancelled;

        /// <summary>
        /// The service URL is also the base address that DownloadFile resolves its download path
        /// against.
        /// </summary>
        private mainsitesetup.mlcsetupsvc us = AutoUpdateUtility.CreateUpdateService();

        public UpdateForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            MyApp.Init(this);

            //CheckForIllegalCrossThreadCalls should be false.
            CheckForIllegalCrossThreadCalls = false;
        }

        /// <summary>
        /// Set exactly once, when Download finishes, whether it succeeded or failed.
        /// </summary>
        private ManualResetEvent mre = new ManualResetEvent(false);

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.labelmsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 40);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(408, 26);
            this.progressBar1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.Location = new System.Drawing.Point(177, 82);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 26);
            this.button1.TabIndex = 3;
            this.button1.Text = "Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // labelmsg
            // 
            this.labelmsg.Location = new System.Drawing.Point(12, 10);
            this.labelmsg.Name = "labelmsg";
            this.labelmsg.Size = new System.Drawing.Size(392, 27);
            this.labelmsg.TabIndex = 4;
            this.labelmsg.Text = "Progress...";
            this.labelmsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UpdateForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(440, 120);
            this.Controls.Add(this.labelmsg);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.progressBar1);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.MaximizeBox = false;
            this.Name = "UpdateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalmeMex";
            this.Closed += new System.EventHandler(this.UpdateForm_Closed);
            this.Load += new System.EventHandler(this.UpdateForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The update work runs on its own thread. Cancel and Close reach it only through
        /// _cancelled.
        /// </summary>
        private void UpdateForm_Load(object sender, EventArgs e)
        {
            t = new Thread(new ThreadStart(Download));
            t.Start();
        }

        /// <summary>
        /// Marshals onto the UI thread. p is a percentage mapped onto the bar's range, so p = 55 on
        /// a 0..100 bar gives 55. A p outside 0..100 makes ProgressBar.Value throw.
        /// </summary>
        private void SetPecent(double p,string msg)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate { SetPecent(p, msg); }));
                return;
            }
            progressBar1.Value =Convert.ToInt32(progressBar1.Minimum +p*(progressBar1.Maximum-progressBar1.Minimum)/100);
            labelmsg.Text = msg;
        }

        /// <summary>
        /// Blocks the worker thread, polling every 10 ms until the completion handler fills res. A
        /// cancel aborts the request and throws, and Download's catch stores that as lasterr.
        /// </summary>
        private byte[] DownloadFile(string filename)
        {
            WebClient wc = new WebClient();
            DownloadDataCompletedEventArgs res = null;
            wc.DownloadDataCompleted += delegate(object sender, DownloadDataCompletedEventArgs e)
            {
                res = e;
            };
            wc.DownloadDataAsync(new Uri(new Uri(us.Url), "/download/DownloadFile.ashx?filename=" + filename));
            while (res == null)
            {
                if (_cancelled)
                {
                    wc.CancelAsync();
                    throw new Exception("_cancelled");
                }
                Thread.Sleep(10);
            }
            if (res.Error != null)
            {
                throw new Exception(res.Error.Message, res.Error);
            }
            return res.Result;
        }

        /// <summary>
        /// Fetches the version XML and builds a folder named after the version. Files the local
        /// copy already has newer are copied in and the rest are downloaded. It then saves
        /// version.xml and starts the copied exe. Any failure lands in lasterr, and the finally
        /// block always signals mre and reports back.
        /// </summary>
        void Download()
        {
            SetPecent(1d, "Read file versions");
            try
            {
                doc2 = new XmlDocument();
                
                doc2.LoadXml(us.GetVersionXml());
				
				
                // Parsed with the invariant culture, so the server's version text reads the same
                // on every locale.
                decimal v2 = decimal.Parse(doc2.DocumentElement.GetAttribute("version"), CultureInfo.InvariantCulture);


                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                root = Path.Combine(root, "LorriVex");
                if (!Directory.Exists(root)) Directory.CreateDirectory(root);
                string currentDir = Path.Combine(root, "RalmeMex");
                if (!Directory.Exists(currentDir)) Directory.CreateDirectory(currentDir);
                currentDir = Path.Combine(currentDir, "Winforms");                
                string parent = Path.Combine(root, "RalmeMexSetup");
                if (!Directory.Exists(parent)) Directory.CreateDirectory(parent);

                // CheckInstallState recognises this folder by its "v" prefix followed by a
                // decimal, so both places must keep the same naming.
                string updateDir = Path.Combine(parent, "v" + v2.ToString());
                if (!Directory.Exists(updateDir)) Directory.CreateDirectory(updateDir);

                ArrayList dfiles = new ArrayList();

                SetPecent(5d, "Check file versions");

                //check files
                foreach (XmlElement el in doc2.DocumentElement.SelectNodes("files/file"))
                {
                    string name = el.GetAttribute("filename");
                    string modify = el.GetAttribute("modify");

                    //copy files
                    string s2 = ResolveInside(updateDir, name);

                    // Needed for names containing subfolders, which would otherwise fail to write.
                    Directory.CreateDirectory(Path.GetDirectoryName(s2));

                    // The local file is looked up relative to the current working directory, not
                    // the assembly's folder.
                    string cfile = ResolveInside(Directory.GetCurrentDirectory(), name);
                    bool needdownload = true;
                    // Any failure reading the modify date or the file time leaves needdownload
                    // true, so the file is fetched. A local file is kept only if strictly newer;
                    // equal times still download.
                    try
                    {

                        if (File.Exists(cfile))
                        {
                            DateTime mdate = DateTime.ParseExact(modify, "yyyy-MM-dd HH:mm:ss", null);
                            DateTime cdate = File.GetLastWriteTime(cfile);
                            if (cdate > mdate)
                            {
                                needdownload = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    if (needdownload) //if version higher need to download
                    {
                        dfiles.Add(name);
                        continue;
                    }

                    // Kept files are copied over so the update folder ends up holding the complete
                    // file set.
                    File.Copy(cfile, s2, true);
                }

                int i = 0;
                foreach (string name in dfiles)
                {
                    // Downloads fill 10..100%. With 4 files this reports 10, 32.5, 55 and 77.5
                    // before each one. An empty list skips the loop, so there is no division by
                    // zero.
                    SetPecent(10d + 90d * i / dfiles.Count, "Downloading files:" + name);
                    //copy files
                    string s2 = ResolveInside(updateDir, name);
                    byte[] ms = DownloadFile(name);
                    // FileMode.Create truncates any earlier partial file of the same name.
                    using (FileStream fs = new FileStream(s2, FileMode.Create,
                        FileAccess.Write, FileShare.ReadWrite))
                    {
                        fs.Write(ms, 0, ms.Length);
                    }
                    i++;
                }
                    
                // Reached only if every copy and download succeeded, since any throw skips
                // straight to the catch.
                doc2.Save(Path.Combine(updateDir, version_filename));
                Process.Start(Path.Combine(updateDir, "RalmeMex.exe"),"-install-move");
            }
            catch (Exception ex)
            {
                this.lasterr = ex;
            }
            finally 
            {
                mre.Set();
                CallOnEnd();
            }
        }

        /// <summary>
        /// Returns true only when running from a "v&lt;number&gt;" folder after copying itself into
        /// the Winforms folder and launching that copy with -install-clean. It returns false for
        /// -install-clean runs (cleanup is queued in the background), for any other folder, and
        /// whenever a step throws, since the outer catch swallows everything.
        /// </summary>
        public static bool CheckInstallState()
        {
            // Matched against the end of the whole command line, so the switch must be the last
            // argument.
            if (Environment.CommandLine.EndsWith("-install-clean"))
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(CleanSetupFiles));
                return false;
            }
            try
            {
                string parent;
                string CurrentDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                string CurrentDirName = Path.GetFileName(CurrentDir);
	            decimal v2;
                if (CurrentDirName.StartsWith("v") && decimal.TryParse(CurrentDirName.Remove(0, 1), out v2))
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    root = Path.Combine(root, "LorriVex");
                    if (!Directory.Exists(root)) Directory.CreateDirectory(root);
                    string currentDir = Path.Combine(root, "RalmeMex");
                    if (!Directory.Exists(currentDir)) Directory.CreateDirectory(currentDir);
                    currentDir = Path.Combine(currentDir, "Winforms");
                    parent = Path.Combine(root, "RalmeMexSetup");
                    if (!Directory.Exists(parent)) Directory.CreateDirectory(parent);

                    //backup
                    if (Directory.Exists(currentDir))
                    {
                        string backupDir=null;
                        // Moves the existing install to a tick-stamped backup, retrying up to 100
                        // times 100 ms apart (about 10 s) while the move fails, e.g. while files
                        // are in use.
                        for (int i = 0; i < 100; i++)
                        {
                            try
                            {
                                backupDir = Path.Combine(parent, "d" + DateTime.Now.Ticks.ToString());
                                Directory.Move(currentDir, backupDir);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Thread.Sleep(100);
                            }
                        }
                        // On a failed copy the partial folder is removed and the backup restored
                        // before rethrowing.
                        try
                        {
                            Directory_Copy(CurrentDir, currentDir);
                        }
                        catch (Exception ex)
                        {
                            if(Directory.Exists(currentDir))
                            {
                                Directory.Delete(currentDir, true);
                            }
                            Directory.Move(backupDir, currentDir);
                            throw;
                        }
                    }
                    else
                    {
                        Directory_Copy(CurrentDir, currentDir);
                    }

                    //start copies               
                    Process.Start(Path.Combine(currentDir, "RalmeMex.exe"),"-install-clean");
                    return true;
                }

            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Deletes the whole setup folder, including version folders and backups. It retries up to
        /// 100 times 100 ms apart and then gives up silently.
        /// </summary>
        private static void CleanSetupFiles(object state)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            root = Path.Combine(root, "LorriVex");
            string parent = Path.Combine(root, "RalmeMexSetup");
            if (!Directory.Exists(parent)) return;

            for (int i = 0; i < 100; i++)
            {
                try
                {
                    Directory.Delete(parent, true);
                }
                catch (Exception ex)
                {
                    Thread.Sleep(100);
                    continue;
                }
                break;
            }
        }

        const string version_filename = "version.xml";

        /// <summary>
        /// Rejects any name that resolves outside baseDir, such as "..\x.dll" or a rooted path. The
        /// trailing separator stops a sibling like "v1.5x" from matching base "v1.5". The
        /// comparison ignores case.
        /// </summary>
        private static string ResolveInside(string baseDir, string name)
        {
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!full.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Invalid file name: " + name);
            }
            return full;
        }

        /// <summary>
        /// Recursive copy that overwrites existing files. Files already in dst but absent from src
        /// are left in place.
        /// </summary>
        private static void Directory_Copy(string src, string dst)
        {
            if (!Directory.Exists(dst)) Directory.CreateDirectory(dst);

            foreach (string path in Directory.GetDirectories(src))
            {
                Directory_Copy(path, Path.Combine(dst, Path.GetFileName(path)));
            }

            foreach (string path in Directory.GetFiles(src))
            {
                File.Copy(path, Path.Combine(dst, Path.GetFileName(path)), true);
            }
        }

        /// <summary>
        /// Skipped after a cancel, because the form is already closing. Invoke failures, e.g. once
        /// the handle is gone, are ignored.
        /// </summary>
        private void CallOnEnd()
        {
            if (_cancelled) return;
            try
            {
                Invoke(new EventHandler(OnEnd));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread. It shows the stored error, and the dialog result tells the caller
        /// whether the update started.
        /// </summary>
        private void OnEnd(object sender, EventArgs e)
        {
            if (lasterr != null)
            {
                MessageBox.Show(lasterr.ToString());
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            _cancelled = true;

            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Any close sets _cancelled, so the download loop stops and CallOnEnd leaves the closed
        /// form alone.
        /// </summary>
        private void UpdateForm_Closed(object sender, EventArgs e)
        {
            _cancelled = true;
            try
            {
                t.Abort();
            }
            catch
            {
            }
        }


    }

    /// <summary>
    /// Lets a property grid browse an arbitrary object's public properties and fields. Only
    /// non-System, non-enum, non-primitive values get wrapped; the rest pass through as-is.
    /// </summary>
    [TypeConverter(typeof(WrappedObjectWithFieldsConverter))]
    class WrappedObject
    {
        object _target;

        public WrappedObject(object target)
        {
            _target = target;
        }

        public object Target
        {
            get { return _target; }
        }

        string _tostr;
        /// <summary>
        /// Computed once and cached, so later changes to the target are not reflected. Default
        /// type-name text becomes empty, or "(n)" with the element count for an array.
        /// </summary>
        public override string ToString()
        {
            if (_tostr == null)
            {
                string txt = _target.ToString();
                if (txt.StartsWith(_target.GetType().FullName))
                {
                    txt = "";
                    Array arr = _target as Array;
                    if (arr != null)
                    {
                        txt = "(" + arr.Length.ToString() + ")";
                    }
                }
                _tostr = txt;
            }
            return _tostr;
        }


        public static Type WrapType(Type type)
        {
            if (type.IsEnum)
            {
                return type;
            }
            if (type.FullName.StartsWith("System.") )
            {
                return type;
            }
            return typeof(WrappedObject);
        }

        public static object Wrap(object obj)
        {
            if (obj == null) return null;
            if (obj is Enum) return obj;
            if (obj.GetType().IsPrimitive)
            {
                return obj;
            }
            if (obj.GetType().FullName.StartsWith("System."))
            {
                return obj;
            }
            return new WrappedObject(obj);
        }
    }

    class WrappedObjectWithFieldsConverter : TypeConverter
    {
        /// <summary>
        /// One descriptor array per type, built on first use and reused for every instance of that
        /// type.
        /// </summary>
        static Dictionary<Type, PropertyDescriptor[]> _cache = new Dictionary<Type, PropertyDescriptor[]>();

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            object obj = ((WrappedObject)value).Target;
            Type type = obj.GetType();

            // Each element of an array gets a read-only entry named "[0]", "[1]" and so on. These
            // are rebuilt per call because lengths differ between instances.
            if (obj is Array)
            {
                Array arr = (Array)obj;
                PropertyDescriptor[] result = new PropertyDescriptor[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    result[i] = new WrappedObjectArrayItemDesc(type, i);
                }
                return new PropertyDescriptorCollection(result);
            }          
            else
            {
                return new PropertyDescriptorCollection(GetDescriptors(type));
            }
        }

        static PropertyDescriptor[] GetDescriptors(Type type)
        {
            PropertyDescriptor[] ret;
            if (_cache.TryGetValue(type, out ret)) return ret;
            List<PropertyDescriptor> pdlist = new List<PropertyDescriptor>();
            foreach (System.Reflection.PropertyInfo pinfo in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                // Indexed properties need arguments and cannot be shown as a single value.
                if (pinfo.GetIndexParameters().Length > 0) //dont support this property type
                    continue;
                pdlist.Add(new WrappedObjectPropertyDesc(pinfo));
            }
            foreach (System.Reflection.FieldInfo pinfo in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                pdlist.Add(new WrappedObjectFieldDesc(pinfo));
            }
            ret=pdlist.ToArray();
            _cache.Add(type,ret);
            return ret;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

    }

    /// <summary>
    /// Shared base for the wrapped descriptors: values can never be reset or serialized.
    /// </summary>
    abstract class WrappedObjectDescBase:PropertyDescriptor
    {
        public WrappedObjectDescBase(string name)
            : base(name,null)
        {
        }

        public override Type ComponentType
        {
            get { return typeof(WrappedObject); }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    class WrappedObjectArrayItemDesc : WrappedObjectDescBase
    {
        Type _arrtype;
        int _index;

        public WrappedObjectArrayItemDesc(Type arrtype, int index):base("["+index.ToString()+"]")
        {
            _arrtype = arrtype;
            _index = index;
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return WrappedObject.WrapType(_arrtype); }
        }

        public override object GetValue(object component)
        {
            return WrappedObject.Wrap(((Array)((WrappedObject)component).Target).GetValue(_index));
        }

        public override void SetValue(object component, object value)  //not supported
        {
        }
    }

    class WrappedObjectPropertyDesc:WrappedObjectDescBase
    {      
        System.Reflection.PropertyInfo _info;
        public WrappedObjectPropertyDesc(System.Reflection.PropertyInfo info)
            : base(info.Name)
        {
            _info = info;
        }

        public override bool IsReadOnly
        {
            get { return !_info.CanWrite; }
        }

        public override Type PropertyType
        {
            get { return WrappedObject.WrapType(_info.PropertyType); }
        }

        public override object GetValue(object component)
        {
            WrappedObject obj = (WrappedObject)component;
            return WrappedObject.Wrap(_info.GetValue(obj.Target, null));
        }

        public override void SetValue(object component, object value)
        {
            WrappedObject obj = (WrappedObject)component;
            // Writes straight to the target through reflection, so value must already match the
            // property's type.
            _info.SetValue(obj.Target, value, null);
        }
    }

    class WrappedObjectFieldDesc : WrappedObjectDescBase
    {
        System.Reflection.FieldInfo _info;
        public WrappedObjectFieldDesc(System.Reflection.FieldInfo info)
            : base(info.Name)
        {
            _info = info;
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return WrappedObject.WrapType(_info.FieldType); }
        }

        public override object GetValue(object component)
        {
            WrappedObject obj = (WrappedObject)component;
            return WrappedObject.Wrap(_info.GetValue(obj.Target));
        }

        public override void SetValue(object component, object value)
        {
            WrappedObject obj = (WrappedObject)component;
            // Public fields are always editable here, and value must match the field's type.
            _info.SetValue(obj.Target, value);
        }
    }

}
