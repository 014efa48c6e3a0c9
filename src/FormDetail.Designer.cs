namespace LawLib
{
    partial class FormDetail
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblWenhao = new System.Windows.Forms.Label();
            this.lblAuthor = new System.Windows.Forms.Label();
            this.lblPubdate = new System.Windows.Forms.Label();
            this.btnDownload = new System.Windows.Forms.Button();
            this.webContent = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblTitle.Location = new System.Drawing.Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(760, 24);
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblWenhao
            // 
            this.lblWenhao.AutoSize = true;
            this.lblWenhao.Location = new System.Drawing.Point(12, 42);
            this.lblWenhao.Name = "lblWenhao";
            // 
            // lblAuthor
            // 
            this.lblAuthor.AutoSize = true;
            this.lblAuthor.Location = new System.Drawing.Point(240, 42);
            this.lblAuthor.Name = "lblAuthor";
            // 
            // lblPubdate
            // 
            this.lblPubdate.AutoSize = true;
            this.lblPubdate.Location = new System.Drawing.Point(500, 42);
            this.lblPubdate.Name = "lblPubdate";
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new System.Drawing.Point(697, 37);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(75, 23);
            this.btnDownload.TabIndex = 0;
            this.btnDownload.Text = "下载附件";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // webContent
            // 
            this.webContent.AllowWebBrowserDrop = false;
            this.webContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webContent.Location = new System.Drawing.Point(12, 66);
            this.webContent.MinimumSize = new System.Drawing.Size(20, 20);
            this.webContent.Name = "webContent";
            this.webContent.Size = new System.Drawing.Size(760, 483);
            this.webContent.TabIndex = 1;
            // 
            // FormDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblWenhao);
            this.Controls.Add(this.lblAuthor);
            this.Controls.Add(this.lblPubdate);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.webContent);
            this.Name = "FormDetail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormDetail";
            this.Load += new System.EventHandler(this.FormDetail_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblWenhao;
        private System.Windows.Forms.Label lblAuthor;
        private System.Windows.Forms.Label lblPubdate;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.WebBrowser webContent;
    }
}
