/*
 * A fixed dialog of labels and one OK button, built by InitializeComponent.
 */
namespace CalleRex
{
    using System;
    using System.Windows.Forms;

    public partial class about : Form
    {
        public about()
        {
            this.InitializeComponent();
        }
    }
}
