using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LawLib;
using Lucene.Net.Search;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LawLib.Tests
{
    /// <summary>
    /// The stand-ins of stubs/ on this machine, serving the data of stubs/data, and the index that
    /// FormAddToIndex's 添加 builds from it once.
    /// </summary>
    public static class StandIns
    {
        public static readonly string Data = AppDomain.CurrentDomain.BaseDirectory + "data";
        private static readonly object Lock = new object();
        private static WebProxy _proxy;

        public static void Start()
        {
            lock (Lock)
            {
                if (_proxy == null)
                {
                    var site = new SiteServer(Path.Combine(Data, "sites"), 0);
                    site.Start();
                    new TdsServer(Path.Combine(Data, "news_content.xml"), 1433).Start();
                    WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", site.Port);
                    if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "upload")) Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "upload", true);
                    Build();
                    _proxy = (WebProxy) WebRequest.DefaultWebProxy;
                }
                WebRequest.DefaultWebProxy = _proxy;
            }
        }

        /// <summary>Clicks 添加 of a new FormAddToIndex and closes the dialogs that it opens.</summary>
        public static void Build()
        {
            var builder = new FormAddToIndex();
            builder.Show();
            Answering(form => form.Close(), () => ((Button) builder.Controls["btnAdd"]).PerformClick());
            builder.Close();
        }

        /// <summary>Runs action while each dialog that it opens is handed once to answer, which closes it.</summary>
        public static void Answering(Action<Form> answer, Action action)
        {
            var answered = new HashSet<Form>();
            using (var timer = new Timer {Interval = 50})
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList()) answer(form);
                };
                timer.Start();
                action();
            }
        }

        public static void PumpUntil(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(15);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T) owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The Msgid of each document that FormMain's last search found, in its order.</summary>
        public static string[] Hits(FormMain main)
        {
            var searcher = Field<IndexSearcher>(main, "_searcher");
            return Field<TopDocs>(main, "_queryResult").ScoreDocs.Select(d => searcher.Doc(d.Doc).Get("Msgid")).ToArray();
        }
    }
}
