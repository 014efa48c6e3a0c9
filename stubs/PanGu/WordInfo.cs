// Stand-in for PanGu.WordInfo: one word found by the segmenter.
namespace PanGu
{
    public class WordInfo
    {
        public string Word;
    }
}
