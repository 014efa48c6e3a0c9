/*
 * A plain holder for search criteria. FormQuery fills every property except Msgclass and Msgtype,
 * which it leaves null.
 */
using System;

namespace LawLib
{
    /// <summary>
    /// 查询条件
    /// </summary>
    public class SearchObject
    {
        /// <summary>
        /// "标题"查标题，"全文"查内容
        /// </summary>
        public string SearchType { get; set; }
        public string SearchText { get; set; }
        public string Wenhao { get; set; }
        public string Author { get; set; }
        public bool IsTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Area { get; set; }
        public string Msgclass { get; set; }
        public string Msgtype { get; set; }
    }
}
