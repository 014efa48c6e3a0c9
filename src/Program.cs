/*
 * Starts FormAddToIndex only when the first argument is exactly /index, compared case-sensitively,
 * and FormMain otherwise; visual styles are set before either form is created.
 */
using System;
using System.Windows.Forms;

namespace LawLib
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。/index 打开索引生成工具。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0 && args[0] == "/index")
                Application.Run(new FormAddToIndex());
            else
                Application.Run(new FormMain());
        }
    }
}
