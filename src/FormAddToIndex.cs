/*
 * Builds a Lucene full-text index from the news_content table, reading it in pages of 1000 rows
 * ordered by id and turning each row into one document of stored fields. The button calls
 * CreateIndex(true), which commits after every page and merges to one segment at the end. While a
 * row's content is processed, each matched file link is downloaded under the application base
 * directory through DownloadFile and DownLoadFile, and the link is rewritten to a {imgpath}
 * placeholder.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis.PanGu;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using PanGu;
using System.Diagnostics;

namespace LawLib
{
    /// <summary>
    /// 添加到索引库
    /// </summary>
    public partial class FormAddToIndex : Form
    {
        public FormAddToIndex()
        {
            InitializeComponent();
            // Loads the PanGu segmenter settings before CreateIndex builds the PanGuAnalyzer that
            // relies on them.
            PanGu.Segment.Init(Util.PanGuXmlPath);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            CreateIndex(true);
        }

        /// <summary>
        /// Group 1 is either an absolute http prefix for a subdomain of the site or a bare leading
        /// slash; group 2 is the dot-free directory part; group 3 is the file name, which must end
        /// in one of the listed extensions, matched ignoring case.
        /// </summary>
        private Regex re = new Regex("href=\"((?:http://[^\\.]*?\\.brivirio\\.com/)|(?:/))([^\\.]*?)([^/\"]*?(?:\\.doc|\\.xls|\\.rar|\\.zip|\\.pdf|\\.docx|\\.xlsx|\\.pptx))\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        private void CreateIndex(bool isCreate)
        {
            
            if (!Directory.Exists(Util.IndexDic))
                Directory.CreateDirectory(Util.IndexDic);

            // CREATE discards any existing index in the folder, while APPEND adds to it.
            IndexWriter writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(new DirectoryInfo(Util.IndexDic)), new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new PanGuAnalyzer()) { OpenMode = isCreate ? OpenMode.CREATE : OpenMode.APPEND });
            string constr = System.Configuration.ConfigurationManager.ConnectionStrings["news"].ConnectionString;
            try
            {
                for (int i = 0; ; i++)
                {
                    // Page i covers row numbers i*1000+1 to (i+1)*1000, so i=0 reads rows 1 to
                    // 1000 and i=1 reads rows 1001 to 2000; the first empty page ends the loop.
                    string sql = "select * from (select row_number() over(order by id asc) as rw,* from news_content) as aa where rw between " + (i * 1000 + 1) + " and " + ((i + 1) * 1000);
                    SqlDataAdapter da = new SqlDataAdapter(sql, constr);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    int count = dt.Rows.Count;
                    if (count == 0)
                        break;
                    for (int j = 0; j < count; j++)
                    {
                        DataRow dr = dt.Rows[j];
                        try
                        {
                            Lucene.Net.Documents.Document document = new Lucene.Net.Documents.Document();
                            foreach (DataColumn dc in dt.Columns)
                            {
                                string name = dc.ColumnName;
                                object value = dr[name];
                                if (name == "bbdate" && value != null && value != DBNull.Value)
                                {
                                    // The 14-digit yyyyMMddHHmmss string makes string order on
                                    // Pubdate match time order.
                                    DateTime dtime = (DateTime)value;
                                    value = dtime.ToString("yyyyMMddHHmmss");
                                }

                                if (name == "content")
                                {
                                    // Files are fetched before the rewrite because the rewrite
                                    // drops group 1, which is needed to build each URL.
                                    MatchCollection mc = re.Matches(value.ToString());
                                    foreach (Match match in mc)
                                    {
                                        DownloadFile(match.Groups[2].Value, match.Groups[3].Value, match.Groups[1].Value);
                                    }
                                    // The host or leading slash is swapped for the placeholder and
                                    // the path is kept, e.g. href="/up/a.pdf" becomes
                                    // href="{imgpath}/up/a.pdf".
                                    value = re.Replace(value.ToString(), "href=\"{imgpath}/$2$3\"");
                                }

                                // Only these nine columns are indexed, under new field names;
                                // every other column, including the rw row number, is skipped by
                                // continue.
                                switch (name)
                                {
                                    case "id": name = "Msgid"; break;
                                    case "bbdate": name = "Pubdate"; break;
                                    case "c2": name = "Msgclass"; break;
                                    case "c3": name = "Msgtype"; break;
                                    case "area": name = "Area"; break;
                                    case "wenhao": name = "Wenhao"; break;
                                    case "piwen": name = "Author"; break;
                                    case "title": name = "Title"; break;
                                    case "content": name = "Content"; break;
                                    default: continue;
                                }
                                // Title, Content and Author are tokenised by the PanGu analyzer
                                // for full-text search, while the other fields stay single exact
                                // terms; a database null becomes an empty string either way.
                                if (name.ToLower() != "title"
                                    && name.ToLower() != "content"
                                    && name.ToLower() != "author")
                                    document.Add(value == DBNull.Value ? new Field(name, string.Empty, Field.Store.YES, Field.Index.NOT_ANALYZED) : new Field(name, value.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                else
                                    document.Add(value == DBNull.Value ? new Field(name, string.Empty, Field.Store.YES, Field.Index.ANALYZED) : new Field(name, value.ToString(), Field.Store.YES, Field.Index.ANALYZED));
                            }

                            writer.AddDocument(document);
                        }
                        catch (Exception ex)
                        {
                            string logFile = System.Windows.Forms.Application.StartupPath + "\\err.log";
                            // A failing row is logged with its exception and id and then skipped,
                            // so the run goes on.
                            File.AppendAllText(logFile, ex + "\r\n\r\n" + dr["id"] + "\r\n===============================================\r\n");
                        }

                        // Shows a zero-based count, e.g. page 2, row 5 shows 2005; DoEvents lets
                        // the window repaint during the long loop.
                        this.Text = "处理：" + (i * 1000 + j);
                        Application.DoEvents();
                    }

                    // Committing each page means a later failure rolls back only to the last
                    // completed page.
                    writer.Commit();
                }

                writer.ForceMerge(1);
                writer.Commit();
            }
            catch
            {
                // Rows not yet committed are dropped and the write lock is released, so the index
                // stays as it was last committed and a later run can open it.
                writer.Rollback();
                // Rollback has already closed the writer, so Dispose and the OK message run only
                // on success.
                throw;
            }
            writer.Dispose();
            MessageBox.Show("OK");
        }

        void AddIndex(IndexWriter writer, DataRow dr)
        {
            try
            {
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        void DownloadFile(string path, string fileName, string startWith)
        {
            string url;
            // A leading slash marks a site-relative link, so the site root is prepended; otherwise
            // the captured absolute prefix is used.
            if (startWith == "/") url = "http://www.brivirio.com/" + path + fileName;
            else url = startWith + path + fileName;

            // Mirrors the URL directory under the base directory, e.g. up/files/ becomes
            // BaseDirectory + up\files\.
            path = AppDomain.CurrentDomain.BaseDirectory + path.Replace("/", "\\");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            DownLoadFile(url, path + fileName);
        }
        private void DownLoadFile(string url, string localFile)
        {

            // Files already on disk are not fetched again, so reruns skip earlier downloads.
            if (File.Exists(localFile))
            {
                return;
            }

            Trace.WriteLine("Download:" + url);
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest httpNet = (HttpWebRequest)WebRequest.Create(url);
                response = (HttpWebResponse)httpNet.GetResponse();
                long ContentLength = response.ContentLength;//长度
                // A negative length means the server sent none; such files are skipped and no
                // local file is created.
                if (ContentLength < 0)
                {
                    return;
                }
                else
                {
                    using (FileStream fs = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                    {
                        Stream ns = response.GetResponseStream();
                        #region 开始下载文件
                        if (ns != null)
                        {
                            long downloadLength = 0;
                            byte[] buffer = new byte[1024];
                            // Copies the body in 1024-byte chunks until Read returns 0.
                            int n = ns.Read(buffer, 0, buffer.Length);

                            while (n > 0)
                            {
                                downloadLength = n + downloadLength;
                                fs.Write(buffer, 0, n);
                                n = ns.Read(buffer, 0, buffer.Length);
                            }
                            ns.Close();
                        }
                        #endregion

                    }
                }
            }
            catch
            {
                // The file did not exist before this call, so a part left by a failed download is
                // removed and a later run fetches it again.
                File.Delete(localFile);
            }
            finally
            {
                // Closes the response on every path, including the early return.
                if (response != null) response.Close();
            }
        }
    }
}
