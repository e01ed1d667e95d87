/*
 * A wait window that centres itself on the mainFrm it is given. Every 500 ms its designer timer
 * checks for the marker file under the current folder's daoglemap, and the window closes once that
 * file is gone. If the file never existed, it closes at the first tick.
 */
namespace CalleRex
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public partial class prBar : Form
    {
        private System.ComponentModel.IContainer components = null;

        public prBar(mainFrm frm)
        {
            this.InitializeComponent();
            // StartPosition is Manual, so the position is set here. With frm at Left 100 and Width
            // 600, and this form 400 wide, X = 100 + (600 − 400) / 2 = 200.
            this.Location = new Point(frm.Left + (frm.Width - this.Width) / 2, frm.Top + (frm.Height - this.Height) / 2);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // TransTif deletes the marker file as its last step: the job is over.
            if (!File.Exists(Environment.CurrentDirectory + @"\daoglemap\iecachedaogle.txt"))
            {
                this.timer1.Stop();
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
