/*
 * Collects advanced search criteria in a dialog. OK stores a new SearchObject in SearchObj and
 * closes with DialogResult.OK, while Cancel leaves SearchObj as it was, which is null if OK was
 * never pressed.
 */
using System;
using System.Windows.Forms;

namespace LawLib
{
    /// <summary>
    /// 高级搜索
    /// </summary>
    public partial class FormQuery : Form
    {
        public FormQuery()
        {
            InitializeComponent();
            // Starts on the first type, 标题, so cbType.Text is never empty.
            cbType.SelectedIndex = 0;
        }

        public SearchObject SearchObj { get; private set; }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // 发文时间包含起止两天的全天
            SearchObj = new SearchObject
                        {
                            SearchType = cbType.Text,
                            SearchText = txtText.Text.Trim(),
                            Wenhao = txtWenhao.Text.Trim(),
                            Author = txtAuthor.Text.Trim(),
                            IsTime = chkTime.Checked,
                            StartTime = dtStart.Value.Date,
                            EndTime = dtEnd.Value.Date.AddDays(1).AddSeconds(-1),
                            Area = txtArea.Text.Trim()
                        };
            DialogResult = DialogResult.OK;
        }
    }
}
