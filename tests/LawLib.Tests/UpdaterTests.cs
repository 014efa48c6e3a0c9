/*
 * Runs Updater.CheckUpdate against a site folder of its own, served by a separate SiteServer with
 * the default web proxy pointed at it, so each test can set the published update.xml and file. The
 * constructor saves the program's update.xml and web/update.htm. Dispose writes them back and
 * removes the .old copy and the site folder, so a replaced file does not carry over into other
 * tests. Check answers the confirmation through ConfirmFuc and collects messages through
 * MessageFun, so no dialog appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Stubs;
using Xunit;

namespace LawLib.Tests
{
    /// <summary>The software update against a site folder of the test's own.</summary>
    public class UpdaterTests : IDisposable
    {
        private readonly string _base = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _site = Path.Combine(Path.GetTempPath(), "lawlib-site-" + Guid.NewGuid());
        private readonly string _list;
        private readonly string _page;
        /// <summary>
        /// Each confirmation text goes into _asked, each message into _told.
        /// </summary>
        private readonly List<string> _asked = new List<string>();
        private readonly List<string> _told = new List<string>();

        public UpdaterTests()
        {
            StandIns.Start();
            _list = File.ReadAllText(_base + "update.xml");
            _page = File.ReadAllText(_base + "web/update.htm");
            Directory.CreateDirectory(Path.Combine(_site, "www.brivirio.com/lawlib/web"));
            // The newer file the site serves; a yes must write exactly this text over
            // web/update.htm.
            File.WriteAllText(Path.Combine(_site, "www.brivirio.com/lawlib/web/update.htm"), "<html>1.0.1</html>");
            var site = new SiteServer(_site, 0);
            site.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", site.Port);
        }

        public void Dispose()
        {
            File.WriteAllText(_base + "update.xml", _list);
            File.WriteAllText(_base + "web/update.htm", _page);
            File.Delete(_base + "web/update.htm.old");
            Directory.Delete(_site, true);
        }

        [Fact]
        public void CheckUpdateReplacesTheNewerFileOnYesOnly()
        {
            Publish("1.0.1", "http://www.brivirio.com/lawlib/web/update.htm");
            Check(false);
            // Saying no after being asked about 1.0.1 leaves both the file and SoftVersion as they
            // were.
            Assert.Contains("1.0.1", _asked[0]);
            Assert.Equal(_page, File.ReadAllText(_base + "web/update.htm"));
            Assert.Equal("1.0.0", Updater.SoftVersion);

            Check(true);
            Assert.Equal("<html>1.0.1</html>", File.ReadAllText(_base + "web/update.htm"));
            // On yes the previous file is kept as update.htm.old beside the new one, and
            // SoftVersion takes the published version.
            Assert.Equal(_page, File.ReadAllText(_base + "web/update.htm.old"));
            Assert.Equal("1.0.1", Updater.SoftVersion);
            Assert.Contains("重新启动", _told[0]);
        }

        [Fact]
        public void CheckUpdateAsksNothingForSameVersionsAndKeepsTheListWhenADownloadFails()
        {
            Publish("1.0.0", "http://www.brivirio.com/lawlib/web/update.htm");
            // With the same version on the site as installed, no question is asked.
            Check(true);
            Assert.Empty(_asked);

            // The file's URL names a path that the site folder lacks, so the download fails and
            // the local update.xml must stay unchanged.
            Publish("1.0.1", "http://www.brivirio.com/lawlib/missing.htm");
            Check(true);
            Assert.Contains("更新失败", _told[0]);
            Assert.Equal(_list, File.ReadAllText(_base + "update.xml"));
        }

        [Fact]
        public void StartChecksForUpdatesThenReportsUsageToThePortal()
        {
            // Start again puts the shared SiteServer proxy back in place of this test's own site.
            StandIns.Start();
            var trace = new Recorder();
            Trace.Listeners.Add(trace);
            var main = new FormMain();
            main.Show();
            var confirmed = false;
            // Any dialog titled 提示 counts as the confirmation; waiting ends once the trace shows a
            // request to portal.example, or after 15 seconds.
            StandIns.Answering(form =>
            {
                confirmed |= form.Text == "提示";
                form.Close();
            }, () => StandIns.PumpUntil(() => trace.Text.ToString().Contains("portal.example")));
            main.Close();
            Trace.Listeners.Remove(trace);
            Assert.True(confirmed);
            // The usage report must be traced as a POST carrying two 32-digit hexadecimal values
            // and the version 1.0.0.
            Assert.Matches("POST http://portal.example/video/lawlib sid=[0-9A-F]{32}&ver=1.0.0&osversion=.+&key=[0-9A-F]{32}", trace.Text.ToString());
            // The start-up check must leave update.htm as it was.
            Assert.Equal(_page, File.ReadAllText(_base + "web/update.htm"));
        }

        private void Publish(string version, string url)
        {
            // Writes the site's update list: one version and one entry for web/update.htm with
            // that version and URL.
            File.WriteAllText(Path.Combine(_site, "www.brivirio.com/lawlib/update.xml"),
                              "<root><ver>" + version + "</ver><file name=\"update.htm\" path=\"web\" ver=\"" + version + "\" url=\"" + url + "\" /></root>");
        }

        private void Check(bool yes)
        {
            new Updater {ConfirmFuc = msg => { _asked.Add(msg); return yes; }, MessageFun = _told.Add}.CheckUpdate();
        }

        /// <summary>
        /// Collects everything written to Trace, so the test can search it for the portal request.
        /// </summary>
        private class Recorder : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();

            public override void Write(string message)
            {
                Text.Append(message);
            }

            public override void WriteLine(string message)
            {
                Text.AppendLine(message);
            }
        }
    }
}
