/*
 * An editing dialog for one uplink instance's settings that also serves as the
 * IUplinkConfiguration result, so callers read the edited values straight from its properties
 * after it closes. The constructor copies an existing configuration into the controls, and each
 * property getter converts the current control state back on every read: a timeout in seconds
 * becomes milliseconds, checkboxes become an option bit mask, and credentials become Base64 text.
 * The ping button runs the reachability check on a background delegate call. While that check
 * runs, the form is locked, and the completion callback marshals its message box and the unlock
 * back to the UI thread.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Uplink.ServiceManager
{
    internal partial class frmInstanceConfiguration : Form, IUplinkConfiguration
    {
        /// <summary>
        /// A null config leaves the designer defaults in place and keeps the FTS tab visible. A
        /// non-null config fills every field and then removes that tab.
        /// </summary>
        public frmInstanceConfiguration( IUplinkConfiguration config )
        {
            InitializeComponent();
            comboBoxApplicationVersion.DataSource = Enum.GetValues( typeof ( ApplicationVersion ) );
            // Narrows the timeout range to 15 to 6000 seconds, which replaces the designer maximum
            // of 10000.
            numFtsTimeout.Minimum = 15;
            numFtsTimeout.Maximum = 6000;
            if (config != null)
            {
                textBoxSystemID.Text = config.SystemID;
                textBoxSystemName.Text = config.SystemName;
                textBoxAppServerURL.Text = config.AppServerURL;
                textBoxUplinkURL.Text = config.UplinkURL;
                textBoxExternalUplinkURL.Text = config.ExternalUplinkURL;
                textBoxKeyContainerName.Text = config.KeyContainerName;
                textBoxWELTADORCloudDownlinkURL.Text = config.WELTADORCloudDownlinkURL;
                txtUser.Text = config.WeltadorUser( );
                txtPassword.Text = config.WeltadorPassword( );

                comboBoxApplicationVersion.SelectedItem = config.ApplicationVersion;
                chkDefaultConcurrentCalls.Checked = config.MaxConcurrentCalls <= 0;
                // Called directly because setting Checked raises CheckedChanged only when the
                // value actually changes. This call syncs the spin box's Enabled state either way.
                chkDefaultConcurrentCalls_CheckedChanged( null, null );
                // Only positive counts reach the spin box, since its Minimum is 1. Zero or
                // negative values are represented by the default checkbox instead.
                if (numMaxConcurrentCalls.Enabled)
                    numMaxConcurrentCalls.Value = config.MaxConcurrentCalls;

                var ftsOptions = (FtsOption) config.FtsOptions;
                chkFtsSendChunked.Checked = ftsOptions.IsSet(FtsOption.SendChunked);
                chkFtsUseDefaultCredentials.Checked = ftsOptions.IsSet(FtsOption.UseDefaultCredentials);
                chkFtsKeepAlive.Checked = ftsOptions.IsSet(FtsOption.KeepAlive);
                chkFtsExpect100Continue.Checked = ftsOptions.IsSet(FtsOption.Expect100Continue);
                chkFtsPreAuthenticate.Checked = ftsOptions.IsSet(FtsOption.PreAuthenticate);
                chkFtsUnsafeAuthenticatedConnectionSharing.Checked = ftsOptions.IsSet(FtsOption.UnsafeAuthenticatedConnectionSharing);
                chkFtsSendHead.Checked = ftsOptions.IsSet(FtsOption.SendHead);
                // Converts stored milliseconds to seconds. For example, 45000 becomes 45.0,
                // anything above 6000000 clamps to 6000, and 15000 or less (including 0) shows as
                // 3000.
                numFtsTimeout.Value = config.FtsTimeout > 6000000 ? numFtsTimeout.Maximum :
                                        config.FtsTimeout > 15000 ? (decimal) (config.FtsTimeout * 0.001) : 3000;
                // Only the tab page is removed. Its checkboxes and timeout keep the values loaded
                // above and still feed FtsOptions and FtsTimeout.
                tabs.TabPages.RemoveByKey(tabFts.Name);
            }
        }

        public string SystemID
        {
            get
            {
                return textBoxSystemID.Text;
            }
        }

        public string SystemName
        {
            get
            {
                return textBoxSystemName.Text;
            }
        }

        public string AppServerURL
        {
            get
            {
                return textBoxAppServerURL.Text;
            }
        }

        public string UplinkURL
        {
            get
            {
                return textBoxUplinkURL.Text;
            }
        }

        public string ExternalUplinkURL
        {
            get
            {
                return textBoxExternalUplinkURL.Text;
            }
        }

        public string KeyContainerName
        {
            get
            {
                return textBoxKeyContainerName.Text;
            }
        }

        public string WELTADORCloudDownlinkURL
        {
            get
            {
                return textBoxWELTADORCloudDownlinkURL.Text;
            }
        }

        public ApplicationVersion ApplicationVersion
        {
            get
            {
                return (ApplicationVersion) comboBoxApplicationVersion.SelectedItem;
            }
        }

        public int MaxConcurrentCalls
        {
            get
            {
                // Returns -1 when the default checkbox is ticked, which the constructor reads back
                // as checked because it is at most 0.
                return chkDefaultConcurrentCalls.Checked ? -1 : (int) numMaxConcurrentCalls.Value;
            }
        }

        public Uri FtsServerURL
        {
            // Parsed anew on each read from the app server text box. An empty or relative address
            // makes the Uri constructor throw.
            get { return FtsClient.FtsFromAppServerUri(new Uri(textBoxAppServerURL.Text)); }
        }

        public int FtsOptions
        {
            get
            {
                // Each ticked checkbox ORs in its flag, so the result is the inverse of the IsSet
                // calls in the constructor.
                FtsOption options = FtsOption.None;
                if (chkFtsSendChunked.Checked)
                    options |= FtsOption.SendChunked;
                if (chkFtsUseDefaultCredentials.Checked)
                    options |= FtsOption.UseDefaultCredentials;
                if (chkFtsKeepAlive.Checked)
                    options |= FtsOption.KeepAlive;
                if (chkFtsExpect100Continue.Checked)
                    options |= FtsOption.Expect100Continue;
                if (chkFtsPreAuthenticate.Checked)
                    options |= FtsOption.PreAuthenticate;
                if (chkFtsUnsafeAuthenticatedConnectionSharing.Checked)
                    options |= FtsOption.UnsafeAuthenticatedConnectionSharing;
                if (chkFtsSendHead.Checked)
                    options |= FtsOption.SendHead;
                return (int)options;
            }
        }

        public int FtsTimeout
        {
            get
            {
                int timeout = (int) (numFtsTimeout.Value * 1000);
                // Undoes the constructor's mapping: a displayed 3000 seconds (3000000 ms) reads
                // back as 0. So a stored timeout of 15000 or less loads as 3000 and is saved as 0,
                // while 45.0 seconds saves as 45000.
                return timeout == 3000000 ? 0 : timeout;
            }
        }

        public string EncodedWeltadorUserForPushRegister
        {
            get
            {
                // Relies on the enum's numeric order. Versions before Foundation1_5_x always yield
                // null, whatever was typed.
                string user = ApplicationVersion >= ApplicationVersion.Foundation1_5_x ? txtUser.Text : null;
                // Empty text gives null rather than an empty encoding; otherwise the UTF-8 bytes
                // are Base64 encoded, for example "ab" becomes "YWI=".
                return string.IsNullOrEmpty(user)
                   ? null
                   : Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
            }
        }

        public string EncodedWeltadorPasswordForPushRegister
        {
            get
            {
                // Same version gate and encoding as the user name above.
                string password = ApplicationVersion >= ApplicationVersion.Foundation1_5_x ? txtPassword.Text : null;
                return string.IsNullOrEmpty(password)
                   ? null
                   : Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
            }
        }

        private delegate void EnabledCB( bool enabled );
        private void SetEnabled( bool enabled )
        {
            // PingAppServerComplete runs on a worker thread, so this re-enters itself on the UI
            // thread through Invoke before touching any control.
            if ( this.InvokeRequired )
            {
                this.Invoke( new EnabledCB(SetEnabled), enabled );
            }
            else
            {
                // Also disables OK and Cancel, so the dialog cannot close while a ping is still
                // pending.
                this.Cursor = enabled ? Cursors.Default : Cursors.WaitCursor;
                buttonApplicationserverPing.Enabled = enabled;
                buttonOK.Enabled = enabled;
                buttonCancel.Enabled = enabled;
                textBoxAppServerURL.Enabled = enabled;
                numFtsTimeout.Enabled = enabled;
                chkFtsExpect100Continue.Enabled = enabled;
                chkFtsKeepAlive.Enabled = enabled;
                chkFtsPreAuthenticate.Enabled = enabled;
                chkFtsSendChunked.Enabled = enabled;
                chkFtsSendHead.Enabled = enabled;
                chkFtsUnsafeAuthenticatedConnectionSharing.Enabled = enabled;
                chkFtsUseDefaultCredentials.Enabled = enabled;
            }
        }

        private delegate void MessageCB( string message, MessageBoxIcon icon );
        private void ShowMessage( string message, MessageBoxIcon icon )
        {
            // Marshals to the UI thread like SetEnabled, so the message box is owned by this form.
            if ( this.InvokeRequired )
            {
                this.Invoke( new MessageCB(ShowMessage), message, icon );
            }
            else
            {
                MessageBox.Show( this, message, Properties.Resources.Title, MessageBoxButtons.OK, icon );
            }
        }

        private delegate bool PingAppServerCB( string address, out string error );
        private void PingAppServerComplete( IAsyncResult result )
        {
            // The delegate travels as AsyncState so the callback can call EndInvoke on the same
            // instance that started the call.
            var caller = (PingAppServerCB) result.AsyncState;
            string error;
            // The reachability result and error text are only available here. The out variable
            // passed to BeginInvoke is never filled.
            bool reachable = caller.EndInvoke(out error, result);
            string message = reachable ? Properties.Resources.AppServerOk : error;
            MessageBoxIcon icon = reachable ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
            ShowMessage( message, icon );
            // Unlocks the form only after the message box has been dismissed, because ShowMessage
            // blocks until then.
            SetEnabled(true);
        }

        private void buttonApplicationserverPing_Click(object sender, EventArgs e)
        {
            // An empty address is rejected on the UI thread without starting a background call.
            if ( string.IsNullOrEmpty( textBoxAppServerURL.Text ) )
                ShowMessage( Properties.Resources.NoAppServer, MessageBoxIcon.Stop );
            else
            {
                SetEnabled(false);
                PingAppServerCB caller = UplinkConfigurationExtensions.PingApplicationServer;
                string error;
                // Returns at once and runs the ping on a thread-pool thread. PingAppServerComplete
                // then handles the result and re-enables the form.
                caller.BeginInvoke( textBoxAppServerURL.Text, out error, PingAppServerComplete, caller );
            }
        }

        private void chkDefaultConcurrentCalls_CheckedChanged(object sender, EventArgs e)
        {
            // Also called by the constructor with null arguments, which the handler ignores.
            numMaxConcurrentCalls.Enabled = !chkDefaultConcurrentCalls.Checked;
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
    }
}
