/*
 * Dialog showing the fixed projection WKT read-only, with an OK button.
 */
namespace CalleRex
{
    using System;
    using System.Windows.Forms;

    public partial class prj : Form
    {
        public prj()
        {
            this.InitializeComponent();
        }
    }
}
