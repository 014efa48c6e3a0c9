/*
 * Fetches a fixed zip address into upload.zip in the program directory on a background thread.
 * Start returns at once. The worker raises DownloadStarted once the file is open, then
 * DownloadProcess for each chunk, then either DownloadComplate or DownloadError, all on the worker
 * thread, so UI handlers must marshal back to their own thread themselves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace LawLib
{
    /// <summary>
    /// 后台下载附件包 upload.zip 到程序目录
    /// </summary>
    public class Downloader
    {
        private const string Url = "http://www.brivirio.com/upload.zip";

        public event Action DownloadStarted;
        public event Action<long, long> DownloadProcess;
        public event Action DownloadComplate;
        public event Action DownloadError;
        public event Action DownloadPaused;
        public event Action DownloadCanceled;

        public void Start()
        {
            // The thread is a background thread, so an unfinished download does not keep the
            // process alive.
            new Thread(Download) {IsBackground = true}.Start();
        }

        private void Download()
        {
            try
            {
                var httpReq = (HttpWebRequest) WebRequest.Create(Url);
                using (var httpResp = (HttpWebResponse) httpReq.GetResponse())
                using (var ns = httpResp.GetResponseStream())
                using (var fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "upload.zip", FileMode.Create, FileAccess.Write))
                {
                    var length = httpResp.ContentLength;
                    if (DownloadStarted != null) DownloadStarted();
                    long offset = 0;
                    var b = new byte[4096];
                    int nRead;
                    while ((nRead = ns.Read(b, 0, b.Length)) > 0)
                    {
                        fs.Write(b, 0, nRead);
                        offset += nRead;
                        // Arguments are (total, received so far), e.g. 4096, 8192, 10000 for a
                        // 10000-byte file; an unknown length of -1 raises no progress at all.
                        if (length > 0 && DownloadProcess != null) DownloadProcess(length, offset);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                if (DownloadError != null) DownloadError();
                return;
            }
            // Raised only after the using blocks have closed the file.
            if (DownloadComplate != null) DownloadComplate();
        }
    }
}
