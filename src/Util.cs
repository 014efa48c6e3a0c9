/*
 * Holds paths under the program directory and lets a borderless form be dragged by the mouse.
 */
using System;
using System.Runtime.InteropServices;

namespace LawLib
{
    public static class Util
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;
        private const int HTCAPTION = 0x0002;

        /// <summary>
        /// 索引目录
        /// </summary>
        public static readonly string IndexDic = AppDomain.CurrentDomain.BaseDirectory + "Index";

        /// <summary>
        /// 盘古分词配置文件
        /// </summary>
        public static readonly string PanGuXmlPath = AppDomain.CurrentDomain.BaseDirectory + "PanGu.xml";

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// 拖动无边框窗体
        /// </summary>
        public static void SetMove(IntPtr handle)
        {
            ReleaseCapture();
            // Releasing the mouse capture and sending SC_MOVE plus HTCAPTION makes Windows start
            // its own window move, as if the title bar were being dragged; it is meant to be
            // called from a MouseDown handler.
            SendMessage(handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }
    }
}
