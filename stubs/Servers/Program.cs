// Starts the stand-ins: Servers.exe DATA_FOLDER [HTTP_PORT]
// The site stand-in serves DATA_FOLDER/sites on 127.0.0.1:HTTP_PORT (8888) as an HTTP proxy;
// the SQL Server stand-in answers on 127.0.0.1:1433 from DATA_FOLDER/news_content.xml.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    static class Program
    {
        static void Main(string[] args)
        {
            var data = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            var port = args.Length > 1 ? int.Parse(args[1]) : 8888;
            new SiteServer(Path.Combine(data, "sites"), port).Start();
            new TdsServer(Path.Combine(data, "news_content.xml"), 1433).Start();
            Console.WriteLine("sites on 127.0.0.1:" + port + ", SQL Server on 127.0.0.1:1433");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
