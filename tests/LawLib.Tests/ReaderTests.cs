/*
 * Drives FormMain's public methods over the index that StandIns builds: the class tree, the lists
 * for a class, type or search text, the advanced-search dialog, paging, the detail form, and
 * attachment download and unzip. The constructor starts the servers and makes a fresh FormMain
 * before each test. Results are read from FormMain's private fields through StandIns.Hits and
 * StandIns.Field, so the tests depend on those field names. Modal dialogs are filled in and closed
 * by StandIns.Answering while the call that opened them is still running.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Xunit;
using Directory = System.IO.Directory;

namespace LawLib.Tests
{
    /// <summary>FormMain's public methods, called as web/index.htm calls them.</summary>
    public class ReaderTests
    {
        private readonly FormMain _main;

        public ReaderTests()
        {
            StandIns.Start();
            _main = new FormMain();
        }

        [Fact]
        public void LoadTreeListsEachTopClassWithItsChildren()
        {
            // LoadTree's markup is parsed as XML, so it must be well-formed; its top li elements
            // are the classes, each with a ul of links below.
            var tops = XElement.Parse(_main.LoadTree()).Elements("li").ToList();
            Assert.Equal(new[] {"增值税", "企业所得税", "个人所得税", "会计制度", "税收征管"}, tops.Select(li => li.Element("a").Value));
            var links = tops[0].Element("ul").Descendants("a").ToList();
            // The first link under a class points back at the class itself with the showclass
            // class; the links after it carry the type codes.
            Assert.Equal("showclass", (string) links[0].Attribute("class"));
            Assert.Equal("1001", (string) links[0].Attribute("data-value"));
            Assert.Equal(new[] {"1101", "1102", "1103"}, links.Skip(1).Select(a => (string) a.Attribute("data-value")));
        }

        [Fact]
        public void ShowClassAndShowTypeListTheirDocumentsNewestFirst()
        {
            _main.ShowClass("1001");
            // Hits keeps the order of the last result, so this also checks that 102 is sorted
            // ahead of 101.
            Assert.Equal(new[] {"102", "101"}, StandIns.Hits(_main));
            _main.ShowType("1202");
            Assert.Equal(new[] {"104"}, StandIns.Hits(_main));
        }

        [Fact]
        public void SearchTextFindsTitlesWithEveryWord()
        {
            _main.SearchText("增值税");
            Assert.Equal(new[] {"102", "101"}, StandIns.Hits(_main));
            // Adding 公告 to 增值税 drops 101, whose title holds only the first word.
            _main.SearchText("增值税公告");
            Assert.Equal(new[] {"102"}, StandIns.Hits(_main));
        }

        [Fact]
        public void AdvanceSearchWithTitleWordAndDateRangeIncludesTheWholeEndDay()
        {
            // The end date is 2011-03-15, and row 101 was published at 09:30:00 that day; it must
            // still be found, so the range has to cover the whole end day.
            Query(form =>
            {
                form.Controls["txtText"].Text = "增值税";
                ((CheckBox) form.Controls["chkTime"]).Checked = true;
                ((DateTimePicker) form.Controls["dtStart"]).Value = new DateTime(2011, 1, 1);
                ((DateTimePicker) form.Controls["dtEnd"]).Value = new DateTime(2011, 3, 15);
            });
            Assert.Equal(new[] {"101"}, StandIns.Hits(_main));
        }

        [Fact]
        public void AdvanceSearchCriteriaEachNarrowTheSearch()
        {
            // A dialog with nothing filled in must find nothing rather than every document.
            Query(form => { });
            Assert.Empty(StandIns.Hits(_main));
            Query(form => form.Controls["txtWenhao"].Text = "2014");
            Assert.Equal(new[] {"104"}, StandIns.Hits(_main));
            Query(form =>
            {
                // With 全文 chosen in cbType, the words are looked up in the full text; only 103
                // holds them.
                form.Controls["txtText"].Text = "工资薪金";
                ((ComboBox) form.Controls["cbType"]).SelectedItem = "全文";
            });
            Assert.Equal(new[] {"103"}, StandIns.Hits(_main));
            Query(form => form.Controls["txtAuthor"].Text = "国家税务总局");
            Assert.Equal(new[] {"104", "102", "101"}, StandIns.Hits(_main));
            Query(form => form.Controls["txtArea"].Text = "北京");
            Assert.Equal(new[] {"103"}, StandIns.Hits(_main));
            // Cancel must leave the last result, the 北京 search, in place.
            StandIns.Answering(form => ((Button) form.Controls["btnCancel"]).PerformClick(), _main.AdvanceSearch);
            Assert.Equal(new[] {"103"}, StandIns.Hits(_main));
        }

        [Fact]
        public void PagingStaysWithinTheFirstAndLastPage()
        {
            // Adds 65 documents of their own class, for which the test expects three pages. p65
            // has the largest Pubdate, 20000000000065, so it must come first.
            using (var writer = new IndexWriter(FSDirectory.Open(new DirectoryInfo(Util.IndexDic)),
                                                new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.PanGu.PanGuAnalyzer())))
            {
                for (var i = 1; i <= 65; i++)
                {
                    var doc = new Document();
                    doc.Add(new StringField("Msgid", "p" + i, Field.Store.YES));
                    doc.Add(new StringField("Pubdate", (20000000000000 + i).ToString(), Field.Store.YES));
                    doc.Add(new StringField("Msgclass", "paging", Field.Store.YES));
                    doc.Add(new StringField("Wenhao", string.Empty, Field.Store.YES));
                    doc.Add(new StringField("Title", "p" + i, Field.Store.YES));
                    writer.AddDocument(doc);
                }
            }
            try
            {
                var main = new FormMain();
                // Reads the current page from the private field after each move.
                Func<int> page = () => StandIns.Field<int>(main, "_currentPage");
                main.ShowClass("paging");
                Assert.Equal(3, StandIns.Field<int>(main, "_totalPage"));
                Assert.Equal("p65", StandIns.Hits(main)[0]);
                // On page 1, PrevPage stays on 1; NextPage then goes to 2. After ShowPage(3),
                // NextPage stays on 3, and PrevPage goes back to 2.
                main.PrevPage();
                Assert.Equal(1, page());
                main.NextPage();
                Assert.Equal(2, page());
                main.ShowPage(3);
                main.NextPage();
                Assert.Equal(3, page());
                main.PrevPage();
                Assert.Equal(2, page());
            }
            finally
            {
                // Removed in finally by their own Msgclass, so other tests see only the rows of
                // the data file.
                using (var writer = new IndexWriter(FSDirectory.Open(new DirectoryInfo(Util.IndexDic)),
                                                    new IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.PanGu.PanGuAnalyzer())))
                {
                    writer.DeleteDocuments(new Term("Msgclass", "paging"));
                }
            }
        }

        [Fact]
        public void ShowItemOpensTheDocument()
        {
            FormDetail shown = null;
            // The detail form opens as a modal dialog; the answer keeps a reference to it before
            // closing it, so its properties can be read afterwards.
            StandIns.Answering(form =>
            {
                shown = (FormDetail) form;
                form.Close();
            }, () => _main.ShowItem("101"));
            Assert.Equal("关于增值税一般纳税人资格认定有关问题的通知", shown.DocTitle);
            Assert.Equal("财税〔2011〕15号", shown.DocWenhao);
            Assert.Equal("财政部 国家税务总局", shown.DocAuthor);
            // The label shows only the date part of Pubdate 20110315093000.
            Assert.Equal("发文时间：2011-03-15", shown.Controls["lblPubdate"].Text);
        }

        [Fact]
        public void DownloadAttachmentsUnpacksThePackageIntoUpload()
        {
            var file = AppDomain.CurrentDomain.BaseDirectory + "upload/2017/fapiao.doc";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A 1000-character placeholder at the attachment's path lets the test tell that the
            // download replaced it.
            File.WriteAllText(file, new string('x', 1000));
            var progress = StandIns.Field<ProgressBar>(_main, "progressBar1");
            var shown = false;
            // Records whether the bar was ever shown, since by the end it must be hidden again.
            progress.VisibleChanged += (s, e) => shown |= progress.Visible;
            var done = false;
            // The flag set by DownloadComplate lets PumpUntil stop waiting.
            StandIns.Field<Downloader>(_main, "_fileDownloader").DownloadComplate += () => done = true;
            // The form is shown because a child control's Visible reads false while its parent is
            // hidden.
            _main.Show();
            StandIns.Answering(form =>
            {
                // Only the detail form has its download button clicked; any other dialog is just
                // closed.
                if (form is FormDetail) ((Button) form.Controls["btnDownload"]).PerformClick();
                form.Close();
            }, () =>
            {
                _main.ShowItem("101");
                // The download finishes after the click returns, so messages are pumped until the
                // complete event fires or 15 seconds pass.
                StandIns.PumpUntil(() => done);
            });
            Assert.True(shown);
            Assert.False(progress.Visible);
            Assert.Equal(File.ReadAllText(Path.Combine(StandIns.Data, "sites/www.brivirio.com/upload/2017/fapiao.doc")), File.ReadAllText(file));
            // After unpacking, the file must match the site copy and the package zip must be gone.
            Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "upload.zip"));
            _main.Close();
        }

        [Fact]
        public void DownloadErrorHidesTheProgressAndUnpacksNothing()
        {
            var file = AppDomain.CurrentDomain.BaseDirectory + "upload/2017/fapiao.doc";
            // Deleted first, so its absence at the end shows that nothing was unpacked.
            if (File.Exists(file)) File.Delete(file);
            var failed = false;
            StandIns.Field<Downloader>(_main, "_fileDownloader").DownloadError += () => failed = true;
            _main.Show();
            // Made visible first, so the assertion below proves that the error path hides it.
            StandIns.Field<ProgressBar>(_main, "progressBar1").Visible = true;
            // A proxy on port 1 of the loopback address, where the test expects no listener, makes
            // the download fail.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
            StandIns.Answering(form => form.Close(), () =>
            {
                StandIns.Field<Downloader>(_main, "_fileDownloader").Start();
                StandIns.PumpUntil(() => failed);
            });
            Assert.True(failed);
            Assert.False(StandIns.Field<ProgressBar>(_main, "progressBar1").Visible);
            Assert.False(File.Exists(file));
            _main.Close();
        }

        [Fact]
        public void UnzipKeepsEveryEntryInsideTheTargetFolder()
        {
            // A unique temporary folder, so the zip and its target never clash with the program's
            // own upload folder.
            var dir = Path.Combine(Path.GetTempPath(), "lawlib-zip-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(dir, "p.zip"))))
            {
                // One entry stays in a subfolder; the other names a path one level above the
                // target folder.
                foreach (var name in new[] {"2011/ok.doc", "../evil.doc"})
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] {1}, 0, 1);
                }
            }
            // DeCompressionZip is private, so it is called through reflection with the zip path
            // and the target folder.
            typeof(FormMain).GetMethod("DeCompressionZip", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(_main, new object[] {Path.Combine(dir, "p.zip"), Path.Combine(dir, "upload")});
            Assert.True(File.Exists(Path.Combine(dir, "upload/2011/ok.doc")));
            // If the entry's ../ were followed, evil.doc would land in dir, beside upload.
            Assert.False(File.Exists(Path.Combine(dir, "evil.doc")));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Opens the advanced-search dialog, lets fill set its controls and then clicks OK, all
        /// while AdvanceSearch waits on the dialog.
        /// </summary>
        private void Query(Action<Form> fill)
        {
            StandIns.Answering(form =>
            {
                fill(form);
                ((Button) form.Controls["btnOK"]).PerformClick();
            }, _main.AdvanceSearch);
        }
    }
}
