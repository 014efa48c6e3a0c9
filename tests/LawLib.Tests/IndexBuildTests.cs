/*
 * Checks the index that FormAddToIndex builds from the TdsServer data: each news row becomes one
 * document with its fields and attachment links, a failing database leaves the earlier index
 * usable and unlocked, and attachments are fetched even when the site gives no length. Each test
 * first calls StandIns.Start, which builds the index once and points the default web proxy back at
 * the SiteServer. Tests that move the data file or the proxy put them back in finally blocks, so
 * later tests see the same index and upload folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Stubs;
using Xunit;
using Directory = System.IO.Directory;

namespace LawLib.Tests
{
    public class IndexBuildTests
    {
        [Fact]
        public void AddIndexesEachNewsRowWithItsFieldsLinksAndAttachments()
        {
            StandIns.Start();
            using (var reader = DirectoryReader.Open(FSDirectory.Open(new DirectoryInfo(Util.IndexDic))))
            {
                var searcher = new IndexSearcher(reader);
                // Looks a row up by its Msgid term and insists on exactly one document, so a row
                // that was skipped or indexed twice fails here.
                Func<string, Document> doc = id =>
                {
                    var hits = searcher.Search(new TermQuery(new Term("Msgid", id)), 10);
                    Assert.Equal(1, hits.TotalHits);
                    return searcher.Doc(hits.ScoreDocs[0].Doc);
                };
                // Rows 101 to 106 must each be present once before any field is checked.
                foreach (var id in new[] {"101", "102", "103", "104", "105", "106"}) doc(id);

                var first = doc("101");
                Assert.Equal("20110315093000", first.Get("Pubdate"));
                Assert.Equal("1001", first.Get("Msgclass"));
                Assert.Equal("1101", first.Get("Msgtype"));
                Assert.Equal("全国", first.Get("Area"));
                Assert.Equal("财税〔2011〕15号", first.Get("Wenhao"));
                Assert.Equal("财政部 国家税务总局", first.Get("Author"));
                Assert.Equal("关于增值税一般纳税人资格认定有关问题的通知", first.Get("Title"));
                // Links into the upload folder are stored with the {imgpath} placeholder in front,
                // while row 103's link to another host keeps its full URL.
                Assert.Contains("href=\"{imgpath}/upload/2011/rending.doc\"", first.Get("Content"));
                Assert.Contains("href=\"{imgpath}/upload/2012/shenbao.pdf\"", doc("102").Get("Content"));
                Assert.Contains("href=\"http://www.example.org/files/kouchu.doc\"", doc("103").Get("Content"));
                // Row 105 must come back with an empty Content string; a missing field would give
                // null and fail.
                Assert.Equal(string.Empty, doc("105").Get("Content"));
            }
            // Each downloaded attachment under the program folder must have the same text as its
            // file in the site folder.
            var site = Path.Combine(StandIns.Data, "sites", "www.brivirio.com");
            foreach (var file in new[] {"upload/2011/rending.doc", "upload/2012/shenbao.pdf"})
                Assert.Equal(File.ReadAllText(Path.Combine(site, file)), File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + file));
        }

        [Fact]
        public void AddKeepsTheIndexAndFreesItsLockWhenTheDatabaseFails()
        {
            StandIns.Start();
            var data = Path.Combine(StandIns.Data, "news_content.xml");
            // With the data file moved away, TdsServer fails to load it and drops the connection,
            // so the build's query ends in a SqlException.
            File.Move(data, data + ".away");
            try
            {
                Assert.ThrowsAny<SqlException>(() => StandIns.Build());
            }
            finally
            {
                // Put back in finally, so later builds still find the rows even when the assertion
                // fails.
                File.Move(data + ".away", data);
            }
            var dir = FSDirectory.Open(new DirectoryInfo(Util.IndexDic));
            // The failed build must release the write lock and leave the six documents of the
            // earlier build readable.
            Assert.False(IndexWriter.IsLocked(dir));
            using (var reader = DirectoryReader.Open(dir)) Assert.Equal(6, reader.NumDocs);
        }

        [Fact]
        public void AddFetchesEveryAttachmentWhenTheSiteSendsNoLength()
        {
            StandIns.Start();
            var site = new NoLengthSite();
            site.Start();
            // With the upload folder gone, the assertion below expects every attachment to be
            // asked for again.
            Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "upload", true);
            // Every web request of this build goes to NoLengthSite instead of the SiteServer.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", site.Port);
            try
            {
                StandIns.Build();
            }
            finally
            {
                // Start puts back the SiteServer proxy, and the second build fetches the
                // attachments from it again, so later tests find the upload folder as before.
                StandIns.Start();
                StandIns.Build();
            }
            // All three attachments must have been requested, in this order.
            Assert.Equal(new[] {"upload/2011/rending.doc", "upload/2012/shenbao.pdf", "upload/2016/jieshi.xls"}, site.Asked);
        }

        /// <summary>Answers each request on a connection with a chunked body, so that its length is unknown.</summary>
        private class NoLengthSite : LoopbackServer
        {
            /// <summary>
            /// Request paths in arrival order, without the leading slash; each is added under a
            /// lock on the list.
            /// </summary>
            public readonly List<string> Asked = new List<string>();

            public NoLengthSite() : base(0)
            {
            }

            protected override void Serve(TcpClient client)
            {
                var stream = client.GetStream();
                var request = new byte[4096];
                int n;
                while ((n = stream.Read(request, 0, request.Length)) > 0)
                {
                    // Behind a proxy the request line carries the absolute URL, so its second
                    // space-separated word parses as a Uri; each read is taken as one whole
                    // request.
                    lock (Asked) Asked.Add(new Uri(Encoding.ASCII.GetString(request, 0, n).Split(' ')[1]).AbsolutePath.TrimStart('/'));
                    // One two-byte chunk and then the zero-length last chunk, with no
                    // Content-Length header, so the client learns where the body ends only from
                    // the chunk framing.
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n2\r\nok\r\n0\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }
    }
}
