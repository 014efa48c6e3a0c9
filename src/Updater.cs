/*
 * Compares the file list in the local update.xml with the one downloaded from the update address,
 * downloads the files whose NeedUpdate is true, and then saves the site list as the new local
 * list. ConfirmFuc and MessageFun must be assigned before CheckUpdate: the first asks whether to
 * update and the second reports success or failure. If either list cannot be read, the check ends
 * silently and the error goes only to Trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace LawLib
{
    /// <summary>
    /// 软件更新：比较本地 update.xml 与网站上的文件列表，下载版本不同的文件
    /// </summary>
    public class Updater
    {
        private const string UpdateUrl = "http://www.brivirio.com/lawlib/update.xml";
        private static readonly string LocalList = AppDomain.CurrentDomain.BaseDirectory + "update.xml";

        public Func<string, bool> ConfirmFuc;
        public Action<string> MessageFun;

        public static string SoftVersion
        {
            get
            {
                var doc = new XmlDocument();
                // Throws if update.xml is missing or has no root/ver node, because the property
                // catches nothing.
                doc.Load(LocalList);
                return doc.SelectSingleNode("root/ver").InnerText;
            }
        }

        public void CheckUpdate()
        {
            var local = new XmlDocument();
            var site = new XmlDocument();
            try
            {
                local.Load(LocalList);
                using (var client = new WebClient())
                {
                    site.LoadXml(client.DownloadString(UpdateUrl));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return;
            }

            var files = new List<UpdateFile>();
            foreach (XmlElement node in site.SelectNodes("root/file"))
            {
                // A file is matched on both name and path; a file that is new on the site gets a
                // null LocalVersion.
                var old = local.SelectNodes("root/file").Cast<XmlElement>().FirstOrDefault(
                    f => f.GetAttribute("name") == node.GetAttribute("name") && f.GetAttribute("path") == node.GetAttribute("path"));
                files.Add(new UpdateFile
                          {
                              FileName = node.GetAttribute("name"),
                              FilePath = node.GetAttribute("path"),
                              FileUrl = node.GetAttribute("url"),
                              UpdateCmd = node.GetAttribute("cmd"),
                              LocalVersion = old == null ? null : old.GetAttribute("ver"),
                              NewVersion = node.GetAttribute("ver")
                          });
            }
            var newVersion = site.SelectSingleNode("root/ver").InnerText;
            // The user is asked only when some file needs updating; declining downloads nothing
            // and keeps the local list as it is.
            if (!files.Any(f => f.NeedUpdate) || !ConfirmFuc("发现新版本 " + newVersion + "，是否现在更新？")) return;

            try
            {
                using (var client = new WebClient())
                {
                    foreach (var file in files.Where(f => f.NeedUpdate))
                    {
                        var data = client.DownloadData(file.FileUrl);
                        var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.FilePath);
                        Directory.CreateDirectory(dir);
                        var localFile = Path.Combine(dir, file.FileName);
                        // 运行中的程序文件不能覆盖，先改名
                        if (File.Exists(localFile))
                        {
                            // Any earlier .old copy is removed first, because File.Move fails when
                            // the target already exists.
                            File.Delete(localFile + ".old");
                            File.Move(localFile, localFile + ".old");
                        }
                        File.WriteAllBytes(localFile, data);
                    }
                }
                // The site list is saved only after every file has been written, so a failure
                // part-way through leaves the old local list in place.
                site.Save(LocalList);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                MessageFun("更新失败：" + ex.Message);
                return;
            }
            MessageFun("已更新到版本 " + newVersion + "，请重新启动程序。");
        }
    }
}
