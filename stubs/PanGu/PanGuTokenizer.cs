// Stand-in for PanGu's tokenizer: segments a text into the same words that PanGuAnalyzer indexes.
using System.Collections.Generic;
using global::PanGu;
using Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis.PanGu
{
    public class PanGuTokenizer
    {
        private static readonly PanGuAnalyzer Analyzer = new PanGuAnalyzer();

        public List<WordInfo> SegmentToWordInfos(string text)
        {
            var words = new List<WordInfo>();
            using (var stream = Analyzer.GetTokenStream(string.Empty, text))
            {
                var term = stream.AddAttribute<ICharTermAttribute>();
                stream.Reset();
                while (stream.IncrementToken())
                {
                    words.Add(new WordInfo { Word = term.ToString() });
                }
                stream.End();
            }
            return words;
        }
    }
}
