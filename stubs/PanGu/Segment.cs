// Stand-in for PanGu.Segment: the real PanGu loads its dictionaries from the configuration
// file. Here the words come from Lucene.Net's SmartCn, whose dictionary ships in its package.
namespace PanGu
{
    public static class Segment
    {
        public static void Init(string fileName)
        {
            new Lucene.Net.Analysis.PanGu.PanGuTokenizer().SegmentToWordInfos(string.Empty);
        }
    }
}
