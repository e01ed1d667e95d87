/*
 * Drives mainFrm through the browser reaching step2.html with a selection at zoom 3. It does this
 * once with the folder dialog answered and once with it cancelled. It then checks the private
 * state the form keeps, read through Harness's reflection helpers, and the page text the form
 * writes into the recorded document.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalleRex.Tests
{
    public class MapPageTests : Harness
    {
        // The browser reaches step2.html and the folder dialog is answered with folder, or
        // cancelled when it is null.
        private PageRecorder ReachStep2(string folder, out mainFrm frm)
        {
            // Speed 3 is written so that the page text can be checked for 3000. The temp folder
            // and the cache both point at the per-test folder.
            WriteSettings("no", this.Work, 3, 10000, 10000, this.Work);
            frm = this.StartProgram();
            // The recorder and the timed dialog answer must both be in place before Navigate,
            // because the folder dialog is modal and the page is written within that single call.
            PageRecorder page = RecordPages(frm);
            AnswerFolderDialog(folder);
            Navigate(frm, Step2);
            return page;
        }

        [Fact]
        public void Step2WithAFolderParsesTheAddressAndDrivesTheMap()
        {
            string output = Directory.CreateDirectory(Path.Combine(this.Work, "out")).FullName;
            mainFrm frm;

            PageRecorder page = this.ReachStep2(output, out frm);

            Assert.Equal("step2", Get(frm, "status"));
            Assert.Equal(output, Get(frm, "strSaveDir"));
            Assert.Equal(new object[] { 300, 200, 1000, 700, 3, "卫星" }, new[] { "xleft", "yleft", "xright", "yright", "zoom", "maptype" }.Select(f => Get(frm, f)));
            Assert.Equal(new object[] { -127.265625, 80.872827, -4.21875, 49.382372 }, new[] { "lngMin", "latMax", "lngMax", "latMin" }.Select(f => Get(frm, f)));
            Assert.Contains("var speed = 3000;", page.Page);
            // The page must hold the whole step2 address, lowercased, inside double quotes, and no
            // doubled item name.
            Assert.Contains("\"" + Step2.ToLower() + "\"", page.Page);
            Assert.DoesNotContain("inputItemsinputItems", page.Page);
            Assert.True(((Timer)Get(frm, "timer1")).Enabled);
        }

        [Fact]
        public void Step2CancelledReturnsToTheStartPage()
        {
            mainFrm frm;

            PageRecorder page = this.ReachStep2(null, out frm);

            Assert.Equal("init", Get(frm, "status"));
            // On cancel the page text is set back to what richTextBox1 holds.
            Assert.Equal(((RichTextBox)Get(frm, "richTextBox1")).Text, page.Page);
            Assert.False(((Timer)Get(frm, "timer1")).Enabled);
        }
    }
}
