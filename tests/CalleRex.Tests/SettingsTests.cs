/*
 * Checks how mainFrm takes its settings from syscontrol.xml. With no file it writes the defaults
 * and reads them back. An ieCache value of initlocal is replaced in the file by a real folder.
 * Values saved through the settings dialog apply after the init button. The expected cache is
 * ~/.cache because on Mono on Linux the internet cache folder comes back empty.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CalleRex.Tests
{
    public class SettingsTests : Harness
    {
        private static readonly string LinuxCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache");

        [Fact]
        public void FirstStartWritesDefaultSettingsAndReadsThemBack()
        {
            // Deleting the file beside the assembly forces the first-start path. That file is
            // shared by every test, which is why Harness turns off parallel runs.
            File.Delete(SettingsPath);

            mainFrm frm = this.StartProgram();

            Assert.True(File.Exists(SettingsPath));
            Assert.Equal(this.Work + @"\daoglemap", Get(frm, "strPicTempDir"));
            Assert.True(Directory.Exists(Path.Combine(this.Work, "daoglemap")));
            Assert.Equal(false, Get(frm, "saveYorN"));
            Assert.Equal(2, Get(frm, "intMapSpeed"));
            Assert.Equal(10000, Get(frm, "PinXwidthTif"));
            Assert.Equal(10000, Get(frm, "PinYwidthTif"));
            // The folder held in the form carries a trailing backslash that the file does not.
            Assert.Equal(LinuxCache + @"\", Get(frm, "ieCacheDir"));
        }

        [Fact]
        public void InitlocalCacheIsRewrittenWithARealFolder()
        {
            WriteSettings("yes", this.Work, 5, 800, 900, "initlocal");

            mainFrm frm = this.StartProgram();

            XmlDocument doc = new XmlDocument();
            doc.Load(SettingsPath);
            Assert.Equal(LinuxCache, doc.DocumentElement["ieCache"].InnerText);
            Assert.Equal(LinuxCache + @"\", Get(frm, "ieCacheDir"));
        }

        [Fact]
        public void SettingSavedInTheDialogIsUsedAfterInit()
        {
            WriteSettings("no", this.Work, 2, 10000, 10000, this.Work);
            mainFrm frm = this.StartProgram();
            // With boxX 10000 PinXwidth is 4000, while after the box drops to 3000 both values
            // below become 3000.
            Assert.Equal(4000, Get(frm, "PinXwidth"));

            using (setFrm dialog = new setFrm())
            {
                dialog.Show();
                Assert.Equal(10000m, ((NumericUpDown)Get(dialog, "numBoxX")).Value);
                ((NumericUpDown)Get(dialog, "numBoxX")).Value = 3000;
                ((CheckBox)Get(dialog, "chkKeep")).Checked = true;
                ((Button)Get(dialog, "btnOK")).PerformClick();
            }
            // The handler is called directly, with frm as sender. The dialog's values are already
            // on disk because PerformClick ran btnOK_Click.
            Call(frm, "toolStripBtnInit_Click", frm, EventArgs.Empty);

            Assert.Equal(3000, Get(frm, "PinXwidthTif"));
            Assert.Equal(3000, Get(frm, "PinXwidth"));
            Assert.Equal(true, Get(frm, "saveYorN"));
        }
    }
}
