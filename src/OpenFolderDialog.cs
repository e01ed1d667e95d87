/*
 * Wraps one FolderBrowserDialog: ShowDialog sets its prompt and shows it, Path then reads the
 * chosen folder, which means something only after OK, and Dispose frees the dialog.
 */
namespace CalleRex
{
    using System;
    using System.Windows.Forms;

    // Asks where the GeoTIFFs go: a thin wrapper of FolderBrowserDialog.
    public class OpenFolderDialog : IDisposable
    {
        private FolderBrowserDialog dialog = new FolderBrowserDialog();

        public string Path
        {
            get { return this.dialog.SelectedPath; }
        }

        public DialogResult ShowDialog()
        {
            this.dialog.Description = "请选择图片保存目录";
            return this.dialog.ShowDialog();
        }

        public void Dispose()
        {
            this.dialog.Dispose();
        }
    }
}
