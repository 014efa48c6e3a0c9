// Stand-in for the vendor's sites (member.brivirio.com, www.brivirio.com, portal.example).
// The program reaches it as its HTTP proxy (http_proxy), so requests arrive as
// "GET http://host/path HTTP/1.1". Files are served from ROOT/host/path.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;

namespace Stubs
{
    public class SiteServer : LoopbackServer
    {
        private readonly string _root;

        public SiteServer(string root, int port) : base(port)
        {
            _root = root;
        }

        protected override void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    // Headers are split at the first colon, and the body is read only by
                    // Content-Length, so a chunked body, which HTTP/1.1 allows, is left unread in
                    // this stub.
                    while ((line = ReadLine(stream)) != string.Empty)
                    {
                        var colon = line.IndexOf(':');
                        headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                    }
                    // Any Expect header gets 100 Continue whatever its value, whereas HTTP lets a
                    // server refuse an unknown expectation with 417.
                    if (headers.ContainsKey("Expect")) stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                    var body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
                    for (var read = 0; read < body.Length;) read += stream.Read(body, read, body.Length - read);

                    var uri = request[1].StartsWith("/") ? new Uri("http://" + headers["Host"] + request[1]) : new Uri(request[1]);
                    var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                    Console.WriteLine(request[0] + " " + uri + (body.Length > 0 ? " " + form : string.Empty));
                    Reply(stream, Handle(request[0], uri.Host + uri.AbsolutePath, form));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        private byte[] Handle(string method, string path, NameValueCollection form)
        {
            if (method == "POST" && path == "member.brivirio.com/mobile/other/getLawLibraryPackDetail.shtm")
                return Encoding.UTF8.GetBytes(PackList(decimal.Parse(form["version"])));
            if (method == "POST")
                return new byte[0];
            if (path == "www.brivirio.com/upload.zip")
            {
                var zip = new MemoryStream();
                new FastZip().CreateZip(zip, Path.Combine(_root, "www.brivirio.com", "upload"), true, null, null);
                return zip.ToArray();
            }
            var file = Path.Combine(_root, Uri.UnescapeDataString(path));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>The update packages (packs/VERSION.xml) newer than the client's version, oldest first.</summary>
        private string PackList(decimal version)
        {
            var items = Directory.GetFiles(Path.Combine(_root, "member.brivirio.com", "packs"), "*.xml")
                                 .Select(f => decimal.Parse(Path.GetFileNameWithoutExtension(f)))
                                 .Where(v => v > version)
                                 .OrderBy(v => v)
                                 .Select(v => "<item><Version>" + v + "</Version><UpdatePath>http://member.brivirio.com/packs/" + v + ".xml</UpdatePath></item>");
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><UpdateList><List>" + string.Concat(items) + "</List></UpdateList>";
        }

        private static void Reply(Stream stream, byte[] body)
        {
            // Each reply closes the connection, so only one request is served per connection
            // instead of the HTTP/1.1 keep-alive default.
            var head = body == null
                           ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                           : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            var bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            if (body != null) stream.Write(body, 0, body.Length);
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char) b);
            }
            return sb.ToString();
        }
    }
}
