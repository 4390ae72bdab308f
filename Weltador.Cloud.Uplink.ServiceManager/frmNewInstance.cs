using System;
using System.Windows.Forms;

namespace Weltador.Cloud.Uplink.ServiceManager
{
    internal partial class frmNewInstance : Form
    {
        public frmNewInstance()
        {
            InitializeComponent();
        }

        public string SystemID
        {
            get
            {
                return textBoxSystemID.Text.Trim();
            }
        }

        private void textBoxSystemID_TextChanged( object sender, EventArgs e )
        {
            // Whitespace-only input keeps OK disabled, because SystemID trims the text before the
            // length is checked.
            buttonOK.Enabled = SystemID.Length > 0;
        }
    }
}
