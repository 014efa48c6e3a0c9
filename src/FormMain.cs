/*
 * Hosts an embedded browser page as the main window and exposes its public methods to the page's
 * script, so the page's links call back into this form. Those calls and the advanced query dialog
 * become a Lucene boolean query, which runs against the shared _searcher opened on Util.IndexDic.
 * The hits are stored in _queryResult together with _currentPage and _totalPage, so the paging
 * calls only re-render HTML and pass it to the page's Showlist function. The searcher is reopened
 * after the update or re-indexing dialogs. A one-shot timer checks for updates and posts a hashed
 * machine identifier, and a shared downloader fetches an attachment zip that is extracted beside
 * the executable.
 */
#region

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Control;
using ICSharpCode.SharpZipLib.Zip;
using Lucene.Net.Analysis.PanGu;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using PanGu;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
#endregion

namespace LawLib
{
    /// <summary>
    /// WebBrowser.ObjectForScripting requires a COM-visible object, which is what lets page script
    /// reach this instance as window.external.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FormMain : Form
    {
        /// <summary>
        /// Rows per results page; ShowList slices ScoreDocs into windows of this size.
        /// </summary>
        private const int Pagesize = 30;
        /// <summary>
        /// Stays null if the index could not be opened; ExecuteSearch then produces a null result
        /// and the page shows its no-result message.
        /// </summary>
        private IndexSearcher _searcher; // 全局查询引擎
        /// <summary>
        /// Hits from the last search, at most 10000, sorted newest first; the paging methods
        /// re-read it without searching again.
        /// </summary>
        private TopDocs _queryResult; // 查询返回结果
        /// <summary>
        /// One-based; ExecuteSearch resets it to 1 and NextPage, PrevPage and ShowPage move it.
        /// </summary>
        private int _currentPage; // 当前页
        /// <summary>
        /// Recomputed by every ShowList call from the number of fetched hits.
        /// </summary>
        private int _totalPage; // 共多少页
        private System.Windows.Forms.Panel pnTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private Control.ImageButton btnClose;
        private Control.ImageButton btnMin;
        private Control.ImageButton btnMax;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.WebBrowser webMain;
        private System.Windows.Forms.Timer timer_update;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// InitDownloader replaces this instance with one whose events are wired, and that one is
        /// the downloader ExecuteDownload starts.
        /// </summary>
        private Downloader _fileDownloader = new Downloader();
        private System.ComponentModel.IContainer components = null;

        public FormMain()
        {
            InitializeComponent();
            // From here on the page can call LoadTree, ShowClass, ShowType, SearchText,
            // AdvanceSearch, the paging methods and ShowItem through window.external.
            webMain.ObjectForScripting = this;
            var dir = FSDirectory.Open(new DirectoryInfo(Util.IndexDic));
            // If the index is missing or unreadable, the exception is only traced and the form
            // still opens, with _searcher left null.
            try
            {
                var reader = IndexReader.Open(dir);
                _searcher = new IndexSearcher(reader);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            InitDownloader();
        }

        private void InitDownloader()
        {
            // Captured by the progress handler as the last reported percentage, so the bar is
            // updated only when the whole-number percent changes.
            var perc = 0;
            _fileDownloader = new Downloader();
            // Each handler routes its UI change through Invoke, which runs the delegate on the
            // form's thread whichever thread raises the event.
            _fileDownloader.DownloadCanceled +=
                () => Invoke((MethodInvoker) delegate { progressBar1.Visible = false; });
            _fileDownloader.DownloadComplate += () =>
            {
                // Extraction runs before the Invoke, on the thread that raised the completion
                // event; its true/false result is not checked.
                DeCompressionZip(AppDomain.CurrentDomain.BaseDirectory + "upload.zip",
                                 AppDomain.CurrentDomain.BaseDirectory + "upload");
                Invoke((MethodInvoker) delegate
                {
                    MessageBox.Show("附件包下载完成");
                    progressBar1.Visible = false;
                    try
                    {
                        // The zip is removed only after the message box closes; a failed delete is
                        // only traced.
                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + "upload.zip");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                });
            };

            _fileDownloader.DownloadError += () => Invoke((MethodInvoker) delegate { progressBar1.Visible = false; });
            _fileDownloader.DownloadPaused += () => Invoke((MethodInvoker) delegate { progressBar1.Visible = false; });
            _fileDownloader.DownloadProcess += (length, offset) =>
            {
                // Multiplying before dividing keeps integer precision: length 2,000,000 and offset
                // 500,000 give 50,000,000 / 2,000,000 = 25.
                var current = (int) (offset*100/length);
                if (current != perc)
                {
                    perc = current;
                    Invoke((MethodInvoker) delegate { progressBar1.Value = perc; });
                }
            };
            _fileDownloader.DownloadStarted += () => Invoke((MethodInvoker) delegate { progressBar1.Visible = true; });
        }


        /// <summary>
        /// Extracts every entry of the zip at depositPath under folderPath and returns false if any
        /// exception stops it; files written before the failure remain.
        /// </summary>
        private bool DeCompressionZip(string depositPath, string folderPath)
        {
            Trace.WriteLine("解压文件");
            var isDecomnpress = true;
            FileStream fs = null;
            try
            {
                using (var s = new ZipInputStream(File.OpenRead(depositPath)))
                {
                    // ZipInputStream is sequential: after GetNextEntry, Read returns the current
                    // entry's bytes until it returns 0.
                    var theEntry = s.GetNextEntry();
                    Directory.CreateDirectory(folderPath);
                    while (theEntry != null)
                    {
                        // Entries whose resolved path would leave folderPath, such as "..\x.txt",
                        // match neither branch and are skipped.
                        if (theEntry.IsFile && IsInsideFolder(folderPath, folderPath + "\\" + theEntry.Name))
                        {
                            // Backslash is tried first and slash is the fallback, so "a/b/c.txt"
                            // gives ["a","b","c.txt"] and the loop creates folder\a and then
                            // folder\a\b before the file is opened.
                            var dirs = theEntry.Name.Split('\\');
                            if (dirs.Length == 1) dirs = theEntry.Name.Split('/');
                            if (dirs.Length > 1)
                            {
                                for (var k = 0; k < dirs.Length - 1; k++)
                                {
                                    var paths = folderPath;
                                    for (var j = 0; j < k; j++)
                                    {
                                        paths = paths + "\\" + dirs[j];
                                    }
                                    paths = paths + "\\" + dirs[k];
                                    Directory.CreateDirectory(paths);
                                }
                            }
                            // fs is kept in the outer variable so the catch block can close a
                            // stream left open by a failed entry.
                            fs = new FileStream(folderPath + "\\" + theEntry.Name, FileMode.Create,
                                                FileAccess.Write);

                            while (true)
                            {
                                // A fresh 1 KB buffer per read; size tells how many of its bytes
                                // are valid.
                                var data = new byte[1024];
                                var size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fs.Write(data, 0, size);
                                }
                                else
                                {
                                    // Reaching 0 means the entry is fully written, so the stream
                                    // is closed before the next entry is read.
                                    fs.Flush();
                                    fs.Close();
                                    break;
                                }
                            }
                        }
                        else if (theEntry.IsDirectory && IsInsideFolder(folderPath, folderPath + "\\" + theEntry.Name))
                        {
                            var foldername = folderPath + "\\" + theEntry.Name;
                            Directory.CreateDirectory(foldername);
                        }
                        theEntry = s.GetNextEntry();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                if (fs != null) fs.Close();
                isDecomnpress = false;
            }
            return isDecomnpress;
        }

        /// <summary>
        /// Resolves both paths and checks that the target starts with the root plus a trailing
        /// separator, ignoring case.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string targetPath)
        {
            var root = Path.GetFullPath(folderPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(targetPath);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hides the base property, so it applies only to calls made through FormMain, as the min
        /// and max buttons do; maximizing first caps MaximumSize at the primary screen's working
        /// area so the window stops short of the taskbar.
        /// </summary>
        public new FormWindowState WindowState
        {
            get { return base.WindowState; }
            set
            {
                if (value == FormWindowState.Maximized)
                {
                    MaximumSize = Screen.PrimaryScreen.WorkingArea.Size;
                }
                base.WindowState = value;
            }
        }

        private void pnTitle_MouseDown(object sender, MouseEventArgs e)
        {
            Util.SetMove(Handle);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnMin_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void btnMax_Click(object sender, EventArgs e)
        {
            // Toggles between maximized and normal through the hiding property above.
            WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // The page is loaded from the web folder beside the executable; its script then calls
            // back through window.external.
            webMain.Navigate(AppDomain.CurrentDomain.BaseDirectory + "web/index.htm");
        }

        /// <summary>
        /// Builds a two-level HTML list from type.xml: each root class becomes a "fir" item whose
        /// sublist starts with an "all" link (class showclass, data-value = root id), followed by
        /// one showtype link per child class.
        /// </summary>
        public string LoadTree()
        {
            var sb = new StringBuilder();
            var xml = new XmlDocument();
            xml.Load(Application.StartupPath + "\\type.xml");
            // Root categories are the class elements whose pid attribute equals 959; children are
            // found the same way using the parent's id as pid.
            var rootnodes = xml.SelectNodes("root/class[@pid='959']");
            Debug.Assert(rootnodes != null, "rootnodes != null");
            sb.AppendLine("<ul>");
            foreach (XmlNode node in rootnodes)
            {
                sb.AppendLine("<li class=\"fir\">");
                Debug.Assert(node.Attributes != null, "node.Attributes != null");
                sb.AppendLine("<a href=\"javascript:;\" class=\"fir\">" + node.Attributes["name"].Value + "</a>");
                sb.AppendLine("<ul>");
                sb.AppendLine("<li><a href=\"#\" class=\"showclass\" data-value=\"" + node.Attributes["id"].Value +
                              "\">所有" + node.Attributes["name"].Value + "</a></li>");
                var chnodes = xml.SelectNodes("root/class[@pid='" + node.Attributes["id"].Value + "']");
                Debug.Assert(chnodes != null, "chnodes != null");
                foreach (XmlNode chn in chnodes)
                {
                    Debug.Assert(chn.Attributes != null, "chn.Attributes != null");
                    sb.AppendLine("<li><a href=\"#\" class=\"showtype\" data-value=\"" + chn.Attributes["id"].Value +
                                  "\">" +
                                  chn.Attributes["name"].Value + "</a></li>");
                }
                sb.AppendLine("</ul>");
                sb.AppendLine("</li>");
            }
            sb.AppendLine("</ul>");
            return sb.ToString();
        }


        /// <summary>
        /// Called by page script with the data-value of a showclass link; filters only on Msgclass.
        /// </summary>
        public void ShowClass(string classid)
        {
            var searchobj = new SearchObject();
            searchobj.Msgclass = classid;
            ExecuteSearch(searchobj);
        }

        /// <summary>
        /// Same as ShowClass but filters on the Msgtype field, using the value from a showtype
        /// link.
        /// </summary>
        public void ShowType(string typeID)
        {
            var searchobj = new SearchObject();
            searchobj.Msgtype = typeID;
            ExecuteSearch(searchobj);
        }

        /// <summary>
        /// Quick search always targets the Title field, because SearchType is set to the title
        /// label that ExecuteSearch checks for.
        /// </summary>
        public void SearchText(string text)
        {
            var searchobj = new SearchObject();
            searchobj.SearchType = "标题";
            searchobj.SearchText = text;
            ExecuteSearch(searchobj);
        }

        /// <summary>
        /// Modal; if the dialog is cancelled, the current results and page stay as they were.
        /// </summary>
        public void AdvanceSearch()
        {
            var frm = new FormQuery();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                ExecuteSearch(frm.SearchObj);
            }
        }

        /// <summary>
        /// Every clause is added as MUST, so a hit has to satisfy all the filters given; fields
        /// left empty or null add nothing, and an all-empty SearchObject builds a query with no
        /// clauses.
        /// </summary>
        private void ExecuteSearch(SearchObject searchobj)
        {
            var booleanQuery = new BooleanQuery();
            var analyzer = new PanGuTokenizer();
            if (!string.IsNullOrEmpty(searchobj.SearchText))
            {
                // Any SearchType other than the title label searches Content.
                var fld = searchobj.SearchType == "标题" ? "Title" : "Content";
                // PanGu segments the text into words, and each word becomes a one-term
                // PhraseQuery; if it returns three words, a hit must contain all three in that
                // field, in any order.
                var words = analyzer.SegmentToWordInfos(searchobj.SearchText);
                foreach (WordInfo wd in words)
                {
                    var pq = new PhraseQuery();
                    pq.Add(new Term(fld, wd.Word));
                    booleanQuery.Add(pq, Occur.MUST);
                }
            }
            if (!string.IsNullOrEmpty(searchobj.Wenhao))
            {
                // Leading and trailing wildcards match the value anywhere inside a single indexed
                // Wenhao term.
                var wq = new WildcardQuery(new Term("Wenhao", "*" + searchobj.Wenhao + "*"));
                booleanQuery.Add(wq, Occur.MUST);
            }
            if (!string.IsNullOrEmpty(searchobj.Author))
            {
                var words = analyzer.SegmentToWordInfos(searchobj.Author);
                foreach (WordInfo wd in words)
                {
                    var pq = new PhraseQuery();
                    pq.Add(new Term("Author", wd.Word));
                    booleanQuery.Add(pq, Occur.MUST);
                }
            }
            if (searchobj.IsTime)
            {
                // Pubdate is compared as yyyyMMddHHmmss strings, whose lexical order equals time
                // order; both ends are inclusive.
                var tq = TermRangeQuery.NewStringRange("Pubdate", searchobj.StartTime.ToString("yyyyMMddHHmmss"),
                                            searchobj.EndTime.ToString("yyyyMMddHHmmss"), true, true);
                booleanQuery.Add(tq, Occur.MUST);
            }
            if (!string.IsNullOrEmpty(searchobj.Area))
            {
                var tq = new TermQuery(new Term("Area", searchobj.Area));
                booleanQuery.Add(tq, Occur.MUST);
            }
            if (!string.IsNullOrEmpty(searchobj.Msgclass))
            {
                var tq = new TermQuery(new Term("Msgclass", searchobj.Msgclass));
                booleanQuery.Add(tq, Occur.MUST);
            }
            if (!string.IsNullOrEmpty(searchobj.Msgtype))
            {
                var tq = new TermQuery(new Term("Msgtype", searchobj.Msgtype));
                booleanQuery.Add(tq, Occur.MUST);
            }


            var sort = new Sort();
            // The third argument reverses the string sort, so the newest Pubdate comes first.
            var sortfld = new SortField("Pubdate", SortFieldType.STRING, true);
            sort.SetSort(sortfld);
            // At most 10000 hits are fetched.
            _queryResult = _searcher == null ? null : _searcher.Search(booleanQuery, null, 10000, sort);
            // Each new search restarts at page 1 before rendering.
            _currentPage = 1;
            ShowList();
        }

        private void ShowList()
        {
            // No searcher or no hits: the message is sent with an empty pager string, and the
            // paging fields keep their old values.
            if (_queryResult == null || _queryResult.TotalHits == 0)
            {
                var res = new StringBuilder();
                res.AppendLine("<div class=\"noresult\">没有找到相关法规</div>");
                var doc = webMain.Document;
                if (doc != null)
                {
                    doc.InvokeScript("Showlist", new object[] {res.ToString(), string.Empty});
                }
                return;
            }
            // Paging uses the fetched ScoreDocs (at most 10000), while the summary below reports
            // TotalHits, which can be larger.
            int totalCount = _queryResult.ScoreDocs.Length;

            // Example: page 2 gives indices 30 to 59; with 45 hits endIndex is cut to 45, and 45 %
            // 30 != 0 gives _totalPage = 1 + 1 = 2.
            var startIndex = (_currentPage - 1)*Pagesize;
            var endIndex = _currentPage*Pagesize;
            if (endIndex > totalCount) endIndex = totalCount;
            _totalPage = totalCount%Pagesize == 0 ? totalCount/Pagesize : totalCount/Pagesize + 1;

            var sb = new StringBuilder();
            sb.AppendLine("<table cellpadding=\"0\" cellspacing=\"0\">");
            sb.AppendLine("<tr><td  style=\"width:120px;overflow:hidden\">发文字号</td><td style=\"width:80px;\">发文时间</td><td>标题</td></tr>");
            for (var i = startIndex; i < endIndex; i++)
            {
                var sd = _queryResult.ScoreDocs[i];
                try
                {
                    var doc = _searcher.Doc(sd.Doc);
                    var msgId = doc.Get("Msgid");
                    var wenhao = doc.Get("Wenhao");
                    var title = doc.Get("Title");
                    var pubDate = doc.Get("Pubdate");
                    // A document number over 15 characters shows its first 12 plus "...", with the
                    // full text kept in a tooltip.
                    if (wenhao.Length > 15) wenhao = "<span title=\"" + wenhao + "\">" + wenhao.Substring(0, 12)+ "...</span>";
                    if (string.IsNullOrEmpty(wenhao))
                    {
                        wenhao = "&nbsp;";
                    }
                    // Only the first 8 characters are used, so "20150301120000" becomes
                    // "2015-03-01".
                    pubDate = pubDate.Substring(0, 4) + "-" + pubDate.Substring(4, 2) + "-" + pubDate.Substring(6, 2);
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td class=\"pdl10\">" + wenhao + "</td>");
                    sb.AppendLine("<td>" + pubDate + "</td>");
                    // The onclick passes msgId to ShowItem through window.external; data-value
                    // carries the same id for the page's own script.
                    sb.AppendLine("<td class=\"pdl10\"><a href=\"#\" class=\"showdetail\" onclick=\"window.external.ShowItem("+ msgId+")\" data-value=\"" +
                                  msgId + "\">" + title +
                                  "</a></td>");
                    sb.AppendLine("</tr>");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            sb.AppendLine("</table>");
            var pagestr = new StringBuilder();
            pagestr.AppendLine("<a href=\"#\" class=\"prev-next\" onclick='window.external.PrevPage();' id=\"prevpage\">上一页</a>");
            // Pager window: page 6 of 20 lists 3 to 10; page 18 of 20 is past 20 - 4, so it lists
            // 15 to 20.
            var startpage = _currentPage < 4 ? 1 : _currentPage - 3;
            var endpage = _currentPage > _totalPage - 4
                              ? _totalPage
                              : _currentPage + 4;
            if (endpage <= startpage + 3) endpage = _totalPage;
            for (var i = startpage; i <= endpage; i++)
            {
                pagestr.AppendLine("<a href=\"#\" class=\"gotopage\" onclick='window.external.ShowPage(" + i + ");' data-value=\"" + i + "\">" + i + "</a>");
            }
            pagestr.AppendLine("<a href=\"#\" class=\"prev-next\" onclick='window.external.NextPage();' id=\"nextpage\">下一页</a>");
            // The summary reads "total N items, page current/total" in the page's language.
            pagestr.AppendLine("&nbsp;&nbsp;共计" + _queryResult.TotalHits + "条，当前第 " + _currentPage + "/" + _totalPage +
                          " 页");
            var doc1 = webMain.Document;
            if (doc1 != null)
            {
                doc1.InvokeScript("Showlist", new object[] {sb.ToString(), pagestr.ToString()});
            }
        }

        public void NextPage()
        {
            // Guards only the upper end; ShowPage is what can set any page number.
            if (_currentPage == _totalPage) return;
            _currentPage++;
            ShowList();
        }

        public void PrevPage()
        {
            if (_currentPage <= 1) return;
            _currentPage--;
            ShowList();
        }

        /// <summary>
        /// Takes the page as given; the pager only emits links for numbers within 1.._totalPage.
        /// </summary>
        public void ShowPage(int page)
        {
            _currentPage = page;
            ShowList();
        }

        /// <summary>
        /// Looks the document up by exact Msgid and opens the first hit in a modal detail dialog;
        /// an unknown id does nothing.
        /// </summary>
        public void ShowItem(string msgID)
        {
            var booleanQuery = new BooleanQuery();
            var tq = new TermQuery(new Term("Msgid", msgID));
            booleanQuery.Add(tq, Occur.MUST);
            var result = _searcher.Search(booleanQuery, null, 10000);
            if (result.TotalHits >= 1)
            {
                var scoreDoc = result.ScoreDocs[0];
                var doc = _searcher.Doc(scoreDoc.Doc);
                var frm = new FormDetail();
                frm.DocAuthor = doc.Get("Author");
                frm.DocContent = doc.Get("Content");
                frm.DocPubdate = doc.Get("Pubdate");
                frm.DocTitle = doc.Get("Title");
                frm.DocWenhao = doc.Get("Wenhao");
                // The detail dialog's download request goes to the shared downloader, whose
                // progress is shown in this form's progress bar.
                frm.ExecuteDownload += ExecuteDownload;
                frm.ShowDialog();
            }
        }

        private void ExecuteDownload(object sender, EventArgs e)
        {
            // Progress, completion, extraction and cleanup are all handled by the handlers wired
            // in InitDownloader.
            _fileDownloader.Start();
        }

        /// <summary>
        /// After a successful update, the new reader is opened before the old one is disposed, so
        /// if opening fails the previous searcher stays in place.
        /// </summary>
        public void ShowUpdate()
        {
            var frm = new FormUpdate();
            frm.ShowDialog();
            if (frm.IsUpdated)
            {
                // 搜索辅助引擎
                var dir = FSDirectory.Open(new DirectoryInfo(Util.IndexDic));
                try
                {
                    var reader = IndexReader.Open(dir);
                    if (_searcher != null) _searcher.IndexReader.Dispose();
                    _searcher = new IndexSearcher(reader);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Handles the hidden button: it releases the current reader, runs the indexing dialog,
        /// then opens a fresh reader on the same index folder.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (_searcher != null) _searcher.IndexReader.Dispose();
            var aidforms = new FormAddToIndex();
            aidforms.ShowDialog();
            aidforms.Dispose();
            // 搜索辅助引擎
            var dir = FSDirectory.Open(new DirectoryInfo(Util.IndexDic));
            try
            {
                var reader = IndexReader.Open(dir);
                _searcher = new IndexSearcher(reader);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        private void timer_update_Tick(object sender, EventArgs e)
        {
            // Disabled first so the check runs once, 3000 ms after the timer starts.
            timer_update.Enabled = false;
            var updt = new Updater();
            // Updater's confirmations become Yes/No message boxes, and its notices become plain
            // message boxes.
            updt.ConfirmFuc =
                msg => MessageBox.Show(msg, "提示", MessageBoxButtons.YesNo) == DialogResult.Yes;
            updt.MessageFun = msg => MessageBox.Show(msg, "提示");
            updt.CheckUpdate();

            try
            {
                var client = new WebClient();
                var sid = GetSid();
                // key is the MD5 of sid plus a fixed suffix, written as uppercase hex with the
                // dashes removed, e.g. "0A-1B" becomes "0A1B".
                var key = sid + "YOUR_KEY_SALT";
                using (var md5 = new MD5CryptoServiceProvider())
                {
                    key = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(key))).Replace("-",
                                                                                                         string.Empty);
                }
                // Form fields posted with the request: machine id, SoftVersion, the OS version
                // string and the derived key.
                var pairs = new NameValueCollection
                            {
                                {"sid", sid},
                                {"ver", Updater.SoftVersion},
                                {"osversion", Environment.OSVersion.ToString()},
                                {"key", key}
                            };
                // Any failure in the post or the trace is swallowed by the empty catch below, so
                // it never interrupts the user.
                client.UploadValues("http://portal.example/video/lawlib", pairs);
                Log.TraceRequest("http://portal.example/video/lawlib", pairs);
            }
            catch { }
        }

        /// <summary>
        /// Appends serials from baseboard, processor, disk drives and BIOS to the fixed prefix,
        /// then hashes the result to 32 uppercase hex characters.
        /// </summary>
        private string GetSid()
        {
            var sb = new StringBuilder();
            sb.Append("LawLib");
            try
            {
                // Each WMI class sits in its own try, so a class that fails is traced and skipped
                // while the others still contribute.
                var wmos = new ManagementClass("Win32_BaseBoard");
                var instances = wmos.GetInstances();
                foreach (ManagementObject searchObject in instances)
                {
                    // The as-cast yields null for missing or non-string values, and appending a
                    // null string adds nothing.
                    var tmpField = searchObject.GetPropertyValue("SerialNumber") as string;
                    sb.Append(tmpField);
                }
            }
            catch
            {
                Trace.WriteLine("Win32_BaseBoard Error");
            }
            try
            {
                var wmos = new ManagementClass("Win32_Processor");
                var instances = wmos.GetInstances();
                foreach (ManagementObject searchObject in instances)
                {
                    var tmpField = searchObject.GetPropertyValue("ProcessorId") as string;
                    sb.Append(tmpField);
                }
            }
            catch
            {
                Trace.WriteLine("Win32_Processor Error");
            }
            try
            {
                var wmos = new ManagementClass("Win32_DiskDrive");
                var instances = wmos.GetInstances();
                foreach (ManagementObject searchObject in instances)
                {
                    var tmpField = searchObject.GetPropertyValue("SerialNumber") as string;
                    sb.Append(tmpField);
                }
            }
            catch
            {
                Trace.WriteLine("Win32_DiskDrive Error");
            }
            try
            {
                var wmos = new ManagementClass("Win32_BIOS");
                var instances = wmos.GetInstances();
                foreach (ManagementObject searchObject in instances)
                {
                    var tmpField = searchObject.GetPropertyValue("SerialNumber") as string;
                    sb.Append(tmpField);
                }
            }
            catch
            {
                Trace.WriteLine("Win32_BIOS Error");
            }
            var keyStr = sb.ToString();
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // Encoding.Default is the system ANSI code page; the same hardware strings hash to
                // the same id as long as that encoding is the same.
                return BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(keyStr))).Replace("-", string.Empty);
            }
        }

        private void label1_Click(object sender, EventArgs e) {}

        /// <summary>
        /// components holds the timer, so disposing the form also stops it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a 41-pixel title panel at the top and a 22-pixel status panel at the
        /// bottom, with the browser filling the space between. The window buttons and button1 start
        /// hidden, browser navigation and shortcuts are disabled, and the update timer starts
        /// enabled with a 3000 ms interval.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.pnTitle = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.btnMin = new Control.ImageButton();
            this.btnMax = new Control.ImageButton();
            this.btnClose = new Control.ImageButton();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label3 = new System.Windows.Forms.Label();
            this.webMain = new System.Windows.Forms.WebBrowser();
            this.timer_update = new System.Windows.Forms.Timer(this.components);
            this.pnTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTitle
            // 
            this.pnTitle.BackgroundImage = global::LawLib.Properties.Resources.con_top_tit_bg;
            this.pnTitle.Controls.Add(this.button1);
            this.pnTitle.Controls.Add(this.btnMin);
            this.pnTitle.Controls.Add(this.btnMax);
            this.pnTitle.Controls.Add(this.btnClose);
            this.pnTitle.Controls.Add(this.label2);
            this.pnTitle.Controls.Add(this.label1);
            this.pnTitle.Controls.Add(this.pictureBox1);
            this.pnTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnTitle.Location = new System.Drawing.Point(0, 0);
            this.pnTitle.Name = "pnTitle";
            this.pnTitle.Size = new System.Drawing.Size(884, 41);
            this.pnTitle.TabIndex = 0;
            this.pnTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnTitle_MouseDown);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(274, 9);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnMin
            // 
            this.btnMin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnMin.BackColor = System.Drawing.Color.Transparent;
            this.btnMin.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnMin.DownImage = global::LawLib.Properties.Resources.btn_min_press;
            this.btnMin.HoverImage = global::LawLib.Properties.Resources.btn_min_hover;
            this.btnMin.Location = new System.Drawing.Point(786, 2);
            this.btnMin.Name = "btnMin";
            this.btnMin.NormalImage = global::LawLib.Properties.Resources.btn_min_normal;
            this.btnMin.Size = new System.Drawing.Size(31, 25);
            this.btnMin.TabIndex = 5;
            this.btnMin.TabStop = false;
            this.btnMin.Visible = false;
            this.btnMin.Click += new System.EventHandler(this.btnMin_Click);
            // 
            // btnMax
            // 
            this.btnMax.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnMax.BackColor = System.Drawing.Color.Transparent;
            this.btnMax.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnMax.DownImage = global::LawLib.Properties.Resources.btn_normal_press;
            this.btnMax.HoverImage = global::LawLib.Properties.Resources.btn_normal_hover;
            this.btnMax.Location = new System.Drawing.Point(818, 2);
            this.btnMax.Name = "btnMax";
            this.btnMax.NormalImage = global::LawLib.Properties.Resources.btn_normal_normal;
            this.btnMax.Size = new System.Drawing.Size(31, 25);
            this.btnMax.TabIndex = 4;
            this.btnMax.TabStop = false;
            this.btnMax.Visible = false;
            this.btnMax.Click += new System.EventHandler(this.btnMax_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnClose.DownImage = global::LawLib.Properties.Resources.btn_close_press;
            this.btnClose.HoverImage = global::LawLib.Properties.Resources.btn_close_hover;
            this.btnClose.Location = new System.Drawing.Point(850, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.NormalImage = global::LawLib.Properties.Resources.btn_close_normal;
            this.btnClose.Size = new System.Drawing.Size(31, 25);
            this.btnClose.TabIndex = 3;
            this.btnClose.TabStop = false;
            this.btnClose.Visible = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(157, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(101, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "财税法规库下载版";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(54, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 14);
            this.label1.TabIndex = 1;
            this.label1.Text = "示例教育";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::LawLib.Properties.Resources.wx_logo;
            this.pictureBox1.Location = new System.Drawing.Point(12, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(29, 29);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 560);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(884, 22);
            this.panel1.TabIndex = 1;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(731, 6);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(150, 11);
            this.progressBar1.TabIndex = 1;
            this.progressBar1.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(11, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(179, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "示例教育 www.vendor.example";
            // 
            // webMain
            // 
            this.webMain.AllowNavigation = false;
            this.webMain.AllowWebBrowserDrop = false;
            this.webMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webMain.Location = new System.Drawing.Point(0, 41);
            this.webMain.MinimumSize = new System.Drawing.Size(20, 20);
            this.webMain.Name = "webMain";
            this.webMain.ScriptErrorsSuppressed = true;
            this.webMain.ScrollBarsEnabled = false;
            this.webMain.Size = new System.Drawing.Size(884, 519);
            this.webMain.TabIndex = 4;
            this.webMain.WebBrowserShortcutsEnabled = false;
            // 
            // timer_update
            // 
            this.timer_update.Enabled = true;
            this.timer_update.Interval = 3000;
            this.timer_update.Tick += new System.EventHandler(this.timer_update_Tick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(40, 122, 223);
            this.ClientSize = new System.Drawing.Size(884, 582);
            this.Controls.Add(this.webMain);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnTitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "财税法规库下载版 -- 示例教育 出品";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.pnTitle.ResumeLayout(false);
            this.pnTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
