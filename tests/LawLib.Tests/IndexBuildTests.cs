using System;
using System.IO;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Xunit;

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
                Func<string, Document> doc = id =>
                {
                    var hits = searcher.Search(new TermQuery(new Term("Msgid", id)), 10);
                    Assert.Equal(1, hits.TotalHits);
                    return searcher.Doc(hits.ScoreDocs[0].Doc);
                };
                foreach (var id in new[] {"101", "102", "103", "104", "105", "106"}) doc(id);

                var first = doc("101");
                Assert.Equal("20110315093000", first.Get("Pubdate"));
                Assert.Equal("1001", first.Get("Msgclass"));
                Assert.Equal("1101", first.Get("Msgtype"));
                Assert.Equal("全国", first.Get("Area"));
                Assert.Equal("财税〔2011〕15号", first.Get("Wenhao"));
                Assert.Equal("财政部 国家税务总局", first.Get("Author"));
                Assert.Equal("关于增值税一般纳税人资格认定有关问题的通知", first.Get("Title"));
                Assert.Contains("href=\"{imgpath}/upload/2011/rending.doc\"", first.Get("Content"));
                Assert.Contains("href=\"{imgpath}/upload/2012/shenbao.pdf\"", doc("102").Get("Content"));
                Assert.Contains("href=\"http://www.example.org/files/kouchu.doc\"", doc("103").Get("Content"));
                Assert.Equal(string.Empty, doc("105").Get("Content"));
            }
            var site = Path.Combine(StandIns.Data, "sites", "www.brivirio.com");
            foreach (var file in new[] {"upload/2011/rending.doc", "upload/2012/shenbao.pdf"})
                Assert.Equal(File.ReadAllText(Path.Combine(site, file)), File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + file));
        }
    }
}
