// Stand-in for the SQL Server that holds news_content (database news_content_0106). It speaks
// the part of TDS that SqlDataAdapter.Fill needs: PRELOGIN, LOGIN7 (any login) and one SQL batch,
// and answers only the paging statement of FormAddToIndex from the rows of an XML file
// (news_content/row, one element per column; a missing element is NULL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Stubs
{
    public class TdsServer : LoopbackServer
    {
        private static readonly Regex Paging = new Regex(
            @"^select \* from \(select row_number\(\) over\(order by id asc\) as rw,\* from news_content\) as aa where rw between (\d+) and (\d+)$",
            RegexOptions.IgnoreCase);

        private static readonly string[] TextColumns = {"c2", "c3", "area", "wenhao", "piwen", "title"};
        private static readonly byte[] Collation = {0x04, 0x08, 0xD0, 0x00, 0x00};

        private readonly string _dataFile;

        public TdsServer(string dataFile, int port) : base(port)
        {
            _dataFile = dataFile;
        }

        protected override void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] payload;
                    while (ReadMessage(stream, out type, out payload))
                    {
                        // Only prelogin, login and SQL batch messages get a reply; any other
                        // message, such as an RPC call or an attention, is read and left
                        // unanswered, whereas SQL Server answers each of them.
                        if (type == 0x12) Send(stream, new byte[] {0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02});
                        else if (type == 0x10) Send(stream, LoginAck().Concat(Done(0, 0, 0)).ToArray());
                        else if (type == 0x01) Send(stream, Batch(Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload, 0), payload.Length - BitConverter.ToInt32(payload, 0))));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        private byte[] Batch(string sql)
        {
            Console.WriteLine("SQL: " + sql);
            var match = Paging.Match(sql.Trim());
            if (!match.Success) return Error("Only the news_content paging statement is served here.").Concat(Done(0x0002, 0xC1, 0)).ToArray();

            long first = long.Parse(match.Groups[1].Value), last = long.Parse(match.Groups[2].Value);
            // The XML file is read again for every batch, so a change to it shows on the next
            // query. If it cannot be loaded, the exception goes out to the catch in Serve and the
            // connection closes with no reply at all. SQL Server would instead send an error token
            // and keep the session.
            var rows = XDocument.Load(_dataFile).Root.Elements("row").OrderBy(r => (int) r.Element("id")).ToList();
            var msg = new List<byte> {0x81};
            msg.AddRange(BitConverter.GetBytes((ushort) (3 + TextColumns.Length + 1)));
            Column(msg, "rw", 0x26, 0x08);
            Column(msg, "id", 0x26, 0x04);
            Column(msg, "bbdate", 0x6F, 0x08);
            foreach (var name in TextColumns) Column(msg, name, 0xE7, 0xFE, 0x01);
            Column(msg, "content", 0xE7, 0xFF, 0xFF);

            long count = 0;
            for (var rw = Math.Max(first, 1); rw <= Math.Min(last, rows.Count); rw++, count++)
            {
                var row = rows[(int) rw - 1];
                msg.Add(0xD1);
                msg.Add(8);
                msg.AddRange(BitConverter.GetBytes(rw));
                msg.Add(4);
                msg.AddRange(BitConverter.GetBytes((int) row.Element("id")));
                var date = row.Element("bbdate");
                if (date == null) msg.Add(0);
                else
                {
                    var value = (DateTime) date;
                    msg.Add(8);
                    msg.AddRange(BitConverter.GetBytes((value.Date - new DateTime(1900, 1, 1)).Days));
                    msg.AddRange(BitConverter.GetBytes((int) Math.Round(value.TimeOfDay.TotalMilliseconds * 300 / 1000)));
                }
                foreach (var name in TextColumns)
                {
                    var text = row.Element(name);
                    if (text == null) msg.AddRange(new byte[] {0xFF, 0xFF});
                    else
                    {
                        var bytes = Encoding.Unicode.GetBytes(text.Value);
                        msg.AddRange(BitConverter.GetBytes((ushort) bytes.Length));
                        msg.AddRange(bytes);
                    }
                }
                var content = row.Element("content");
                if (content == null) msg.AddRange(BitConverter.GetBytes(-1L));
                else
                {
                    var bytes = Encoding.Unicode.GetBytes(content.Value);
                    msg.AddRange(BitConverter.GetBytes((long) bytes.Length));
                    if (bytes.Length > 0)
                    {
                        msg.AddRange(BitConverter.GetBytes(bytes.Length));
                        msg.AddRange(bytes);
                    }
                    msg.AddRange(BitConverter.GetBytes(0));
                }
            }
            msg.AddRange(Done(0x0010, 0xC1, count));
            return msg.ToArray();
        }

        private static void Column(List<byte> msg, string name, params byte[] typeInfo)
        {
            msg.AddRange(new byte[] {0, 0, 0, 0, 0x01, 0x00});
            msg.AddRange(typeInfo);
            if (typeInfo[0] == 0xE7) msg.AddRange(Collation);
            msg.Add((byte) name.Length);
            msg.AddRange(Encoding.Unicode.GetBytes(name));
        }

        private static byte[] LoginAck()
        {
            var name = Encoding.Unicode.GetBytes("stand-in");
            var body = new List<byte> {0x01, 0x74, 0x00, 0x00, 0x04, (byte) (name.Length / 2)};
            body.AddRange(name);
            body.AddRange(new byte[] {0x0F, 0x00, 0x07, 0xD0});
            return new byte[] {0xAD}.Concat(BitConverter.GetBytes((ushort) body.Count)).Concat(body).ToArray();
        }

        private static byte[] Done(ushort status, ushort command, long rows)
        {
            return new byte[] {0xFD}.Concat(BitConverter.GetBytes(status)).Concat(BitConverter.GetBytes(command))
                                    .Concat(BitConverter.GetBytes(rows)).ToArray();
        }

        private static byte[] Error(string message)
        {
            var body = new List<byte>();
            body.AddRange(BitConverter.GetBytes(50000));
            body.Add(1);
            body.Add(16);
            body.AddRange(BitConverter.GetBytes((ushort) message.Length));
            body.AddRange(Encoding.Unicode.GetBytes(message));
            body.AddRange(new byte[] {0, 0, 0, 0, 0, 0});
            return new byte[] {0xAA}.Concat(BitConverter.GetBytes((ushort) body.Count)).Concat(body).ToArray();
        }

        private static bool ReadMessage(Stream stream, out byte type, out byte[] payload)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            type = 0;
            payload = null;
            do
            {
                if (!ReadAll(stream, header, 8)) return false;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadAll(stream, body, body.Length)) return false;
                data.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            payload = data.ToArray();
            return true;
        }

        private static bool ReadAll(Stream stream, byte[] buffer, int count)
        {
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        /// <summary>Sends one reply message in packets of at most 4096 bytes.</summary>
        private static void Send(Stream stream, byte[] message)
        {
            for (var offset = 0; offset < message.Length || offset == 0; offset += 4088)
            {
                var size = Math.Min(4088, message.Length - offset);
                var last = offset + size >= message.Length;
                stream.Write(new byte[] {0x04, (byte) (last ? 0x01 : 0x00), (byte) ((size + 8) >> 8), (byte) (size + 8), 0, 0, 1, 0}, 0, 8);
                stream.Write(message, offset, size);
                if (last) break;
            }
        }
    }
}
