/*
 * Shows one regulation whose fields the caller sets through the Doc properties before the form is
 * shown, and Load copies them into the labels and the browser. The download button only raises
 * ExecuteDownload and leaves the download itself to the subscriber.
 */
using System;
using System.Windows.Forms;

namespace LawLib
{
    /// <summary>
    /// 法规详细内容
    /// </summary>
    public partial class FormDetail : Form
    {
        public FormDetail()
        {
            InitializeComponent();
        }

        public string DocTitle { get; set; }
        public string DocWenhao { get; set; }
        public string DocAuthor { get; set; }
        public string DocPubdate { get; set; }
        public string DocContent { get; set; }

        /// <summary>
        /// 点击“下载附件”时触发
        /// </summary>
        public event EventHandler ExecuteDownload;

        private void FormDetail_Load(object sender, EventArgs e)
        {
            Text = DocTitle;
            lblTitle.Text = DocTitle;
            lblWenhao.Text = "文号：" + DocWenhao;
            lblAuthor.Text = "发文机关：" + DocAuthor;
            // 索引中的时间为 yyyyMMddHHmmss
            lblPubdate.Text = "发文时间：" + (DocPubdate.Length >= 8
                                                 ? DocPubdate.Substring(0, 4) + "-" + DocPubdate.Substring(4, 2) + "-" + DocPubdate.Substring(6, 2)
                                                 : DocPubdate);
            // 附件保存在程序目录下（upload/…）
            webContent.DocumentText = DocContent.Replace("{imgpath}", new Uri(AppDomain.CurrentDomain.BaseDirectory).AbsoluteUri.TrimEnd('/'));
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            if (ExecuteDownload != null) ExecuteDownload(this, EventArgs.Empty);
        }
    }
}
