/*
 * Writes a posted request to Trace as one line, e.g. POST url a=1&b=2, with the values not
 * URL-encoded.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace LawLib
{
    public static class Log
    {
        /// <summary>
        /// 记录提交的请求：地址和表单字段
        /// </summary>
        public static void TraceRequest(string url, NameValueCollection pairs)
        {
            Trace.WriteLine("POST " + url + " " + string.Join("&", pairs.AllKeys.Select(k => k + "=" + pairs[k])));
        }
    }
}
