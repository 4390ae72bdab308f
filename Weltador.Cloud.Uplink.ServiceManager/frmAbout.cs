using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Weltador.Cloud.Uplink.ServiceManager
{
    /// <summary>
    /// Built in code with no designer file.
    /// </summary>
    internal class frmAbout : Form
    {
        public frmAbout()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Null when the assembly has no AssemblyDescription attribute, and the label text
            // below would then throw; AssemblyInfo has to keep it.
            var description = (AssemblyDescriptionAttribute) Attribute.GetCustomAttribute( assembly, typeof ( AssemblyDescriptionAttribute ) );

            Label labelAbout = new Label();
            labelAbout.Location = new Point( 12, 12 );
            labelAbout.Size = new Size( 320, 80 );
            labelAbout.Text = string.Format( "{0}{1}Version {2}{1}{1}{3}", Properties.Resources.Title, Environment.NewLine,
                                             assembly.GetName().Version, description.Description );

            Button buttonOK = new Button();
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point( 257, 98 );
            buttonOK.Size = new Size( 75, 23 );
            buttonOK.Text = "OK";

            // OK is both accept and cancel button, so Enter and Esc close with DialogResult.OK.
            AcceptButton = buttonOK;
            CancelButton = buttonOK;
            ClientSize = new Size( 344, 133 );
            Controls.Add( labelAbout );
            Controls.Add( buttonOK );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + Properties.Resources.Title;
        }
    }
}
