/*
 * Downloads legal-text update packages from a remote service and merges their messages into the
 * local Lucene.Net search index, showing progress in an embedded web page. StartUpdate signs the
 * current data version and posts it to the service. From the reply it reads a list of package
 * URLs. Each package's messages are turned into index documents, and files linked in their content
 * are downloaded beside the program. After each package, the package's version is persisted
 * through SoftVersion so the next request starts from it. UpdateFile is a separate holder that
 * compares a local and a new version string.
 */
#region Using Directives

using System;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Net;
using LawLib.Properties;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using System.Xml;
using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.PanGu;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;

#endregion

namespace LawLib
{
    /// <summary>
    /// ComVisible together with ObjectForScripting lets script in the hosted page reach this form's
    /// public members, such as StartUpdate and IsUpdated, through window.external.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FormUpdate : Form
    {
       
        private bool _isUpdated;
        /// <summary>
        /// Matches href attributes that point at the fixed site or at a root-relative path and end
        /// in a document or archive extension. Group 1 is the prefix ("/" or the absolute site
        /// root), group 2 is the directory part (no dots), and group 3 is the file name. For
        /// href="/a/b/f.pdf", group 1 is "/", group 2 is "a/b/" and group 3 is "f.pdf".
        /// </summary>
        Regex re = new Regex("href=\"((?:http://[^\\.]*?\\.brivirio\\.com/)|(?:/))([^\\.]*?)([^/\"]*?(?:\\.doc|\\.xls|\\.rar|\\.zip|\\.pdf|\\.docx|\\.xlsx|\\.pptx))\"", RegexOptions.Singleline|RegexOptions.IgnoreCase);

        public FormUpdate()
        {
            InitializeComponent();
            // The script bridge must be assigned before the page loads so the page can call back
            // into the form.
            webBrowser1.ObjectForScripting = this;
          
        }

        

        public bool IsUpdated
        {
            get { return _isUpdated; }
            set { _isUpdated = value; }
        }

        /// <summary>
        /// Streams url into localFile in 1 KB chunks, driving prog if one is given. Returns false
        /// when the server sends no Content-Length (-1) or when any step throws. A partly written
        /// file is left in place on failure.
        /// </summary>
        private bool DownLoadFile(string url, string localFile,ProgressBar prog)
        {
            HttpWebResponse httpResp = null;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
                httpResp = (HttpWebResponse)httpReq.GetResponse();
                long length = httpResp.ContentLength;
                if (length < 0)
                    return false;
                if (prog != null)
                {
                    // The progress maximum is the byte count cast to int, so a response above
                    // int.MaxValue bytes would not fit.
                    prog.Maximum = (int)length;
                }

                using (FileStream fs = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                {
                    Stream ns = httpResp.GetResponseStream();
                    long nReaded = 0;
                    Byte[] b = new Byte[1024];
                    int nRead = ns.Read(b, 0, b.Length);
                    while (nRead > 0)
                    {
                        nReaded += nRead;
                        // DoEvents keeps the window responsive because the download runs
                        // synchronously on the UI thread.
                        Application.DoEvents();
                        fs.Write(b, 0, nRead);
                        if (prog != null)
                        {
                            prog.Value = (int)nReaded;
                            Application.DoEvents();
                        }
                        nRead = ns.Read(b, 0, b.Length);
                    }
                    ns.Close();
                }

                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                if (httpResp != null) httpResp.Close();
            }
        }

        private void FormUpdate_Load(object sender, EventArgs e)
        {
            // Loads the local progress page from the program folder. The page exposes the showTips
            // and setpercent functions that StartUpdate invokes.
            webBrowser1.Navigate(AppDomain.CurrentDomain.BaseDirectory + "web/update.htm");
        }

        /// <summary>
        /// Runs the whole update synchronously on the UI thread and closes the form when done. A
        /// failure inside one message or one package is swallowed and skipped, so the remaining
        /// packages still run.
        /// </summary>
        public void StartUpdate()
        {
            string url = "http://member.brivirio.com/mobile/other/getLawLibraryPackDetail.shtm";
            string currtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The request key is a lowercase hex MD5 of version + timestamp + a fixed suffix. It
            // lets the service check that version and time came from this client. For example,
            // hash bytes AB 01 become "AB-01" and then "ab01".
            string pass = SoftVersion + currtime+"YOUR_SIGNING_SALT";
            Byte[] buffer = System.Text.Encoding.Default.GetBytes(pass);
            using (MD5 m = new MD5CryptoServiceProvider())
            {
                buffer = m.ComputeHash(buffer);
            }
            pass = BitConverter.ToString(buffer).Replace("-", string.Empty).ToLower();
            NameValueCollection nv = new NameValueCollection();
            nv.Add("version", SoftVersion);
            nv.Add("time", currtime);
            nv.Add("pkey", pass);

            WebClient wc = new WebClient();
            byte[] buff = wc.UploadValues(url, nv);

            var msg = Encoding.UTF8.GetString(buff);
            XmlDocument doc = new XmlDocument();
            // With no resolver, the reply cannot load external DTDs or entities while it is
            // parsed.
            doc.XmlResolver = null;
            doc.LoadXml(msg);
            var list = doc.SelectNodes("UpdateList/List/item");
            Debug.Assert(list != null, "nodelist != null");
            // An empty item list ends the run before the index is opened, so nothing is written.
            if(list.Count==0)
            {
                Debug.Assert(webBrowser1.Document != null, "webBrowser1.Document != null");
                webBrowser1.Document.InvokeScript("showTips", new object[] {"没有找到更新"});
                return;
            }
            // APPEND opens the existing index at Util.IndexDic rather than creating a new one.
            // PanGuAnalyzer tokenizes the analyzed Title and Content fields.
            IndexWriter writer = new Lucene.Net.Index.IndexWriter(FSDirectory.Open(new DirectoryInfo(Util.IndexDic)), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new PanGuAnalyzer()) { OpenMode = OpenMode.APPEND });

            int i = 0;
            int allcount = list.Count;
           
            webBrowser1.Document.InvokeScript("showTips", new object[] { "找到了更新，正在进行更新" });
            Application.DoEvents();
            foreach (XmlNode item in list)
            {
                try
                {
                    var ver=item.SelectSingleNode("Version").InnerText;
                    webBrowser1.Document.InvokeScript("showTips", new object[] { "正在更新版本：" + ver });
                    Application.DoEvents();

                    var path = item.SelectSingleNode("UpdatePath").InnerText;

                    XmlDocument doc2 = new XmlDocument();
                    Trace.WriteLine(path);
                    // UpdatePath may be a URL or a file path, because XmlReader.Create accepts
                    // either. DTDs in the package are skipped.
                    using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        doc2.Load(reader);
                    }
                    var docNodeList = doc2.SelectNodes("Update/MsgList/Msg");
                    Debug.Assert(docNodeList != null, "docNodeList != null");
                    foreach (XmlNode node in docNodeList)
                    {
                        try
                        {

                            Document doc3 = new Document();
                            string action = node.SelectSingleNode("Action").InnerText;
                            string msgid = node.SelectSingleNode("Msgid").InnerText;
                            string pubdate = node.SelectSingleNode("Pubdate").InnerText;
                            string msgclass = node.SelectSingleNode("Msgclass").InnerText;
                            string msgtype = node.SelectSingleNode("Msgtype").InnerText;
                            string area = node.SelectSingleNode("Area").InnerText;
                            string wenhao = node.SelectSingleNode("Wenhao").InnerText;
                            string author = node.SelectSingleNode("Author").InnerText;
                            string title = node.SelectSingleNode("Title").InnerText;
                            string content = node.SelectSingleNode("Content").InnerText;


                            // Each linked file is fetched before its link is rewritten. Links
                            // become href="{imgpath}/dir/file", so the reader can substitute the
                            // local folder later. For the example match, this is
                            // href="{imgpath}/a/b/f.pdf".
                            var ms = re.Matches(content);
                            foreach (Match m in ms)
                            {
                                DownloadFile(m.Groups[2].Value, m.Groups[3].Value, m.Groups[1].Value);
                            }
                            content = re.Replace(content, "href=\"{imgpath}/$2$3\"");
                            // The date is normalized to a 14-digit yyyyMMddHHmmss string. Plain
                            // string ordering of the untokenized field then follows time order. A
                            // date that fails to parse throws and skips this message.
                            pubdate = DateTime.Parse(pubdate).ToString("yyyyMMddHHmmss");

                            // Untokenized fields are stored as exact terms, which lets Msgid serve
                            // as the update key below.
                            doc3.Add(new Field("Msgid", msgid.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Pubdate", pubdate.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Msgclass", msgclass.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Msgtype", msgtype.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Area", area.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Wenhao", wenhao.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Author", author.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NOT_ANALYZED));
                            doc3.Add(new Field("Title", title.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED));
                            doc3.Add(new Field("Content", content.ToString(), Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.ANALYZED));

                            Term term = new Term("Msgid", msgid);
                            // UpdateDocument deletes any document whose Msgid term equals msgid
                            // and then adds the new one. Re-running a package replaces its
                            // messages instead of duplicating them.
                            writer.UpdateDocument(term, doc3);
                        }
                        catch
                        {

                        }
                    }
                    Trace.WriteLine("OK");
                    // The version is written to DataVersion.xml as soon as its package finishes.
                    // If a later package fails or the program stops, the next run starts after
                    // this package.
                    SoftVersion = ver;
                }
                catch
                {
                }

                i++;
                // Integer percentage of packages processed. For example, with 3 packages the steps
                // are 33, 66 and 100.
                webBrowser1.Document.InvokeScript("setpercent", new object[] { i*100/allcount });
                Application.DoEvents();
                // The flag is set after every package, whether or not that package succeeded.
                IsUpdated = true;
            }

            // Index changes become visible to readers only after Commit. Dispose then releases the
            // index write lock.
            writer.Commit();
            writer.Dispose();

            webBrowser1.Document.InvokeScript("showTips", new object[] { "更新完成" });
            MessageBox.Show("更新完成!");
            Close();
        }


        /// <summary>
        /// Builds the download URL from the regex groups. A "/" prefix is joined to the fixed site
        /// root; an absolute prefix is used as is. The file is then saved under the program folder
        /// at the same relative path. If the resolved directory or file falls outside that folder,
        /// for instance a path containing "..", the file is silently skipped.
        /// </summary>
        private void DownloadFile(string path,string fileName,string startWith)
        {
            string url;
            if(startWith=="/")
                url = "http://www.brivirio.com/" + path + fileName;
            else
                url=startWith + path + fileName;
            string root = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            // The trailing separator stops a sibling folder such as "...\app2" from passing a
            // StartsWith check against "...\app".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            path = AppDomain.CurrentDomain.BaseDirectory + path.Replace("/","\\");
            string localFile = Path.GetFullPath(path + fileName);
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase) ||
                !localFile.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return;
                if(!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            DownLoadFile(url, localFile);
        }

        /// <summary>
        /// Same streaming download as the progress overload, without UI updates. It returns
        /// nothing, and unknown length or any error just leaves the file absent or partial.
        /// </summary>
        private void DownLoadFile(string url, string localFile)
        {

            Trace.WriteLine("Download:" + url);
            HttpWebResponse httpResp = null;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
                httpResp = (HttpWebResponse)httpReq.GetResponse();
                long length = httpResp.ContentLength;
                if (length < 0)
                    return;

                using (FileStream fs = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                {
                    Stream ns = httpResp.GetResponseStream();
                    long nReaded = 0;
                    Byte[] b = new Byte[1024];
                    if (ns != null)
                    {
                        int nRead = ns.Read(b, 0, b.Length);
                        while (nRead > 0)
                        {
                            nReaded += nRead;
                            fs.Write(b, 0, nRead);
                            nRead = ns.Read(b, 0, b.Length);
                        }
                        ns.Close();
                    }
                }

            }
            catch
            {}
            finally
            {
                if (httpResp != null) httpResp.Close();
            }
            

           
        }

        /// <summary>
        /// The stored data version is loaded lazily from DataVersion.xml and cached in
        /// _softVersion. A missing or unreadable file, or a missing root/ver node, yields "0". An
        /// empty cached value causes the file to be read again on the next access.
        /// </summary>
        public static string SoftVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_softVersion))
                {
                    XmlDocument doc = new XmlDocument();
                    string t;
                    try
                    {
                       
                        t = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "DataVersion.xml");
                 
                        doc.LoadXml(t);
                    }
                    catch
                    {
                        doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root><ver>0</ver></root>");
                    }
                    var ver = doc.SelectSingleNode("root/ver");
                    _softVersion = ver != null ? ver.InnerText : "0";
                    
                }
                return _softVersion;
            }
            // Setting the version also overwrites DataVersion.xml, so the cache and the file stay
            // equal.
            private set
            {
                _softVersion = value;
                string t;
                t = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><root><ver>" + value + "</ver></root>";
           
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "DataVersion.xml", t);
            }
        }
        /// <summary>
        /// Backing cache for SoftVersion. It is static, so every FormUpdate instance shares one
        /// version.
        /// </summary>
        private static string _softVersion;

        private void btnStart_Click(object sender, EventArgs e)
        {
          
        }

        private void AddXmlToIndex(string xmlPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            var list=doc.SelectNodes("Update/MsgList/Msg");
            foreach (XmlNode node in list)
            {
                string msgid = node.SelectSingleNode("Msgid").InnerText;
                string action = node.SelectSingleNode("Action").InnerText;
                string pubdate = node.SelectSingleNode("Pubdate").InnerText;
                string msgclass = node.SelectSingleNode("Msgclass").InnerText;
                string msgtype = node.SelectSingleNode("Msgtype").InnerText;
                string area = node.SelectSingleNode("Area").InnerText;
                string wenhao = node.SelectSingleNode("Wenhao").InnerText;
                string author = node.SelectSingleNode("Author").InnerText;
                string title = node.SelectSingleNode("Title").InnerText;
                string content = node.SelectSingleNode("Content").InnerText;

               
            }
            
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void pnTitle_MouseDown(object sender, MouseEventArgs e)
        {
            // Util.SetMove is given the form handle on a title-bar press, since the borderless
            // form has no system caption.
            Util.SetMove(this.Handle);
        }

        private System.ComponentModel.IContainer components = null;
        private Panel pnTitle;
        private Control.ImageButton btnClose;
        private Label label2;
        private Label label1;
        private PictureBox pictureBox1;
        private WebBrowser webBrowser1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the borderless 528×422 window: a docked title panel with logo, labels and close
        /// button, and a web browser filling the rest. Navigation, drop, context menu and shortcuts
        /// are disabled, so the user cannot leave the progress page.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnTitle = new Panel();
            this.btnClose = new Control.ImageButton();
            this.label2 = new Label();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.webBrowser1 = new WebBrowser();
            this.pnTitle.SuspendLayout();
            ((ISupportInitialize)(this.btnClose)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnTitle
            // 
            this.pnTitle.BackgroundImage = Resources.con_top_tit_bg;
            this.pnTitle.Controls.Add(this.btnClose);
            this.pnTitle.Controls.Add(this.label2);
            this.pnTitle.Controls.Add(this.label1);
            this.pnTitle.Controls.Add(this.pictureBox1);
            this.pnTitle.Dock = DockStyle.Top;
            this.pnTitle.Location = new Point(0, 0);
            this.pnTitle.Name = "pnTitle";
            this.pnTitle.Size = new Size(528, 41);
            this.pnTitle.TabIndex = 2;
            this.pnTitle.MouseDown += new MouseEventHandler(this.pnTitle_MouseDown);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnClose.BackColor = Color.Transparent;
            this.btnClose.DialogResult = DialogResult.None;
            this.btnClose.DownImage = Resources.btn_close_press;
            this.btnClose.HoverImage = Resources.btn_close_hover;
            this.btnClose.Location = new Point(494, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.NormalImage = Resources.btn_close_normal;
            this.btnClose.Size = new Size(31, 25);
            this.btnClose.TabIndex = 3;
            this.btnClose.TabStop = false;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(157, 14);
            this.label2.Name = "label2";
            this.label2.Size = new Size(101, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "财税法规库下载版";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("宋体", 10.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(54, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(97, 14);
            this.label1.TabIndex = 1;
            this.label1.Text = "synetec";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.wx_logo;
            this.pictureBox1.Location = new Point(12, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(29, 29);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // webBrowser1
            // 
            this.webBrowser1.AllowNavigation = false;
            this.webBrowser1.AllowWebBrowserDrop = false;
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new Point(0, 41);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(528, 381);
            this.webBrowser1.TabIndex = 3;
            this.webBrowser1.WebBrowserShortcutsEnabled = false;
            // 
            // FormUpdate
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(528, 422);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.pnTitle);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormUpdate";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "“synetec”财税法规库升级工具";
            this.Load += new EventHandler(this.FormUpdate_Load);
            this.pnTitle.ResumeLayout(false);
            this.pnTitle.PerformLayout();
            ((ISupportInitialize)(this.btnClose)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }


    /// <summary>
    /// Plain record of one updatable file. Its version and command getters are private, so outside
    /// code can only set them and read NeedUpdate.
    /// </summary>
    public class UpdateFile
    {
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileUrl
        {
            get { return _FileUrl; }
            set { _FileUrl = value; }
        }

        public string LocalVersion
        {
            private get { return _LocalVersion; }
            set { _LocalVersion = value; }
        }

        public string NewVersion
        {
            private get { return _NewVersion; }
            set { _NewVersion = value; }
        }

        public string UpdateCmd
        {
            private get { return _UpdateCmd; }
            set { _UpdateCmd = value; }
        }

        private string _fileName;
        private string _filePath;
        private string _FileUrl;
        private string _LocalVersion;
        private string _NewVersion;
        private string _UpdateCmd;

        /// <summary>
        /// Ordinal string inequality, not a numeric comparison. "2" versus "10" reports true, any
        /// difference counts even if NewVersion is older, and two nulls report false.
        /// </summary>
        public bool NeedUpdate
        {
            get
            {
                return NewVersion != LocalVersion;
            }
        }
    }
    
}
