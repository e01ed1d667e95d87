/*
 * Keeps the program's settings in syscontrol.xml beside the assembly. initwriteXML creates the
 * daoglemap folder under the current folder and writes the defaults: flag no, that folder, speed
 * 2, box 10000 by 10000, and the cache folder. setFrm_Load fills the dialog from the file, and
 * btnOK_Click writes the controls back through the same writeXML. Loading looks up all six
 * elements by name, so the file must exist with all of them before the dialog opens, or the lookup
 * yields null and the load throws.
 */
namespace CalleRex
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    public partial class setFrm : Form
    {
        private static readonly string xmlPath = AppDomain.CurrentDomain.BaseDirectory + "syscontrol.xml";

        public setFrm()
        {
            this.InitializeComponent();
        }

        public static void initwriteXML()
        {
            string tempDir = Environment.CurrentDirectory + @"\daoglemap";
            Directory.CreateDirectory(tempDir);
            string ieCache = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            if (ieCache == "")
            {
                // Mono on Linux knows no such folder; browsers there keep their caches in ~/.cache.
                ieCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache");
            }
            writeXML("no", tempDir, 2, 10000, 10000, ieCache);
        }

        private static void writeXML(string yesOrNo, string tempSaveDir, int speed, int boxX, int boxY, string ieCache)
        {
            // Creating the writer truncates any existing file, so every call replaces all six
            // values at once.
            XmlTextWriter xw = new XmlTextWriter(xmlPath, Encoding.UTF8);
            xw.Formatting = Formatting.Indented;
            xw.WriteStartDocument();
            xw.WriteStartElement("syscontrol");
            xw.WriteElementString("YesorNo", yesOrNo);
            xw.WriteElementString("TempSaveDir", tempSaveDir);
            xw.WriteElementString("Speed", speed.ToString());
            xw.WriteElementString("boxX", boxX.ToString());
            xw.WriteElementString("boxY", boxY.ToString());
            xw.WriteElementString("ieCache", ieCache);
            xw.WriteEndElement();
            xw.Close();
        }

        private void setFrm_Load(object sender, EventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            XmlElement root = doc.DocumentElement;
            // Any text other than exactly "no" checks the box, while btnOK_Click only ever writes
            // "yes" or "no".
            this.chkKeep.Checked = root["YesorNo"].InnerText != "no";
            this.txtTempSaveDir.Text = root["TempSaveDir"].InnerText;
            // Convert.ToDecimal parses with the current culture. Setting Value outside the
            // control's Minimum..Maximum throws ArgumentOutOfRangeException.
            this.numSpeed.Value = Convert.ToDecimal(root["Speed"].InnerText);
            this.numBoxX.Value = Convert.ToDecimal(root["boxX"].InnerText);
            this.numBoxY.Value = Convert.ToDecimal(root["boxY"].InnerText);
            this.txtIeCache.Text = root["ieCache"].InnerText;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The (int) casts truncate any fractional Value toward zero.
            writeXML(this.chkKeep.Checked ? "yes" : "no", this.txtTempSaveDir.Text, (int)this.numSpeed.Value, (int)this.numBoxX.Value, (int)this.numBoxY.Value, this.txtIeCache.Text);
        }
    }
}
