// Stand-in for PanGu's Lucene.Net analyzer: hands every field on to SmartCn's analyzer.
using Lucene.Net.Analysis.Cn.Smart;
using Lucene.Net.Util;

namespace Lucene.Net.Analysis.PanGu
{
    public class PanGuAnalyzer : AnalyzerWrapper
    {
        private readonly Analyzer _analyzer = new SmartChineseAnalyzer(LuceneVersion.LUCENE_48);

        public PanGuAnalyzer() : base(PER_FIELD_REUSE_STRATEGY)
        {
        }

        protected override Analyzer GetWrappedAnalyzer(string fieldName)
        {
            return _analyzer;
        }
    }
}
