namespace CalleRex
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class prBar : Form
    {
        private ProgressBar progressBar1;
        private Label label1;
        private Timer timer1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.progressBar1 = new ProgressBar();
            this.label1 = new Label();
            this.timer1 = new Timer(this.components);
            base.SuspendLayout();
            this.progressBar1.Location = new Point(20, 0x2c);
            this.progressBar1.MarqueeAnimationSpeed = 50;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(0x160, 0x17);
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(20, 0x12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0xd1, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "正在拼接图片并生成GeoTIFF，请稍候……";
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x188, 0x5a);
            base.ControlBox = false;
            base.Controls.Add(this.label1);
            base.Controls.Add(this.progressBar1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "prBar";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "拼图进度";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
