namespace CalleRex
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class prj : Form
    {
        private Label label1;
        private TextBox txtWKT;
        private Button btnOK;

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtWKT = new TextBox();
            this.btnOK = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x161, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "输出GeoTIFF的投影：EPSG:3785 Popular Visualisation CRS / Mercator";
            this.txtWKT.Location = new Point(12, 0x20);
            this.txtWKT.Multiline = true;
            this.txtWKT.Name = "txtWKT";
            this.txtWKT.ReadOnly = true;
            this.txtWKT.ScrollBars = ScrollBars.Vertical;
            this.txtWKT.Size = new Size(0x1c4, 0xa0);
            this.txtWKT.TabIndex = 1;
            this.txtWKT.Text = "PROJCS[\"Popular Visualisation CRS / Mercator\",GEOGCS[\"Popular Visualisation CRS\",DATUM[\"Popular_Visualisation_Datum\",SPHEROID[\"Popular_Visualisation_Sphere\",6378137.0,0.0]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Mercator_1SP\"],PARAMETER[\"false_easting\",0.0],PARAMETER[\"false_northing\",0.0],PARAMETER[\"central_meridian\",0.0],PARAMETER[\"scale_factor\",1.0],UNIT[\"Meter\",1.0]]";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(0x185, 0xcc);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(0x4b, 0x17);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            base.AcceptButton = this.btnOK;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1dc, 0xf0);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.txtWKT);
            base.Controls.Add(this.btnOK);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "prj";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "投影参数";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
