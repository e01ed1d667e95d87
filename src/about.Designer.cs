namespace CalleRex
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class about : Form
    {
        private Label labelTitle;
        private Label labelVersion;
        private Label labelStudio;
        private Label labelWeb;
        private Label labelEmail;
        private Button btnOK;

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelVersion = new Label();
            this.labelStudio = new Label();
            this.labelWeb = new Label();
            this.labelEmail = new Label();
            this.btnOK = new Button();
            base.SuspendLayout();
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("Tahoma", 10.5f, FontStyle.Bold);
            this.labelTitle.Location = new Point(20, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(0xf0, 0x11);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "稻歌Google Map截获器 V1.1 中文版";
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(20, 0x30);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(0xa1, 12);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text = "版本标识：V1.1 2010.08.11";
            this.labelStudio.AutoSize = true;
            this.labelStudio.Location = new Point(20, 0x48);
            this.labelStudio.Name = "labelStudio";
            this.labelStudio.Size = new Size(0x59, 12);
            this.labelStudio.TabIndex = 2;
            this.labelStudio.Text = "稻歌软件工作室";
            this.labelWeb.AutoSize = true;
            this.labelWeb.Location = new Point(20, 0x60);
            this.labelWeb.Name = "labelWeb";
            this.labelWeb.Size = new Size(0xa1, 12);
            this.labelWeb.TabIndex = 3;
            this.labelWeb.Text = "网站：www.mapstudio.example";
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new Point(20, 0x78);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new Size(0xc5, 12);
            this.labelEmail.TabIndex = 4;
            this.labelEmail.Text = "Email：support@mapstudio.example";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(0xb4, 0x98);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(0x4b, 0x17);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "确定";
            base.AcceptButton = this.btnOK;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x118, 0xbc);
            base.Controls.Add(this.labelTitle);
            base.Controls.Add(this.labelVersion);
            base.Controls.Add(this.labelStudio);
            base.Controls.Add(this.labelWeb);
            base.Controls.Add(this.labelEmail);
            base.Controls.Add(this.btnOK);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "about";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "关于稻歌Google Map截获器";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
