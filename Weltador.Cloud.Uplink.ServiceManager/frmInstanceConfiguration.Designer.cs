namespace Weltador.Cloud.Uplink.ServiceManager
{
    partial class frmInstanceConfiguration
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInstanceConfiguration));
            this.labelSystemId = new System.Windows.Forms.Label();
            this.labelSystemName = new System.Windows.Forms.Label();
            this.labelAppServerURL = new System.Windows.Forms.Label();
            this.labelUplinkURL = new System.Windows.Forms.Label();
            this.textBoxSystemID = new System.Windows.Forms.TextBox();
            this.textBoxSystemName = new System.Windows.Forms.TextBox();
            this.textBoxUplinkURL = new System.Windows.Forms.TextBox();
            this.textBoxAppServerURL = new System.Windows.Forms.TextBox();
            this.labelKeyContainerName = new System.Windows.Forms.Label();
            this.textBoxKeyContainerName = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.comboBoxApplicationVersion = new System.Windows.Forms.ComboBox();
            this.labelApplicationVersion = new System.Windows.Forms.Label();
            this.labelWELTADORCloudDownlinkURL = new System.Windows.Forms.Label();
            this.textBoxWELTADORCloudDownlinkURL = new System.Windows.Forms.TextBox();
            this.textBoxExternalUplinkURL = new System.Windows.Forms.TextBox();
            this.labelExternalUplinkURL = new System.Windows.Forms.Label();
            this.buttonApplicationserverPing = new System.Windows.Forms.Button();
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabBasic = new System.Windows.Forms.TabPage();
            this.tabFts = new System.Windows.Forms.TabPage();
            this.grpFtsAdvanced = new System.Windows.Forms.GroupBox();
            this.chkFtsSendHead = new System.Windows.Forms.CheckBox();
            this.chkFtsUnsafeAuthenticatedConnectionSharing = new System.Windows.Forms.CheckBox();
            this.chkFtsPreAuthenticate = new System.Windows.Forms.CheckBox();
            this.chkFtsExpect100Continue = new System.Windows.Forms.CheckBox();
            this.chkFtsKeepAlive = new System.Windows.Forms.CheckBox();
            this.chkFtsUseDefaultCredentials = new System.Windows.Forms.CheckBox();
            this.chkFtsSendChunked = new System.Windows.Forms.CheckBox();
            this.labelFtsTimeout = new System.Windows.Forms.Label();
            this.numFtsTimeout = new System.Windows.Forms.NumericUpDown();
            this.tabAdvanced = new System.Windows.Forms.TabPage();
            this.chkDefaultConcurrentCalls = new System.Windows.Forms.CheckBox();
            this.numMaxConcurrentCalls = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPush = new System.Windows.Forms.TabPage();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tabs.SuspendLayout();
            this.tabBasic.SuspendLayout();
            this.tabFts.SuspendLayout();
            this.grpFtsAdvanced.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFtsTimeout)).BeginInit();
            this.tabAdvanced.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxConcurrentCalls)).BeginInit();
            this.tabPush.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSystemId
            // 
            resources.ApplyResources(this.labelSystemId, "labelSystemId");
            this.labelSystemId.Name = "labelSystemId";
            // 
            // labelSystemName
            // 
            resources.ApplyResources(this.labelSystemName, "labelSystemName");
            this.labelSystemName.Name = "labelSystemName";
            // 
            // labelAppServerURL
            // 
            resources.ApplyResources(this.labelAppServerURL, "labelAppServerURL");
            this.labelAppServerURL.Name = "labelAppServerURL";
            // 
            // labelUplinkURL
            // 
            resources.ApplyResources(this.labelUplinkURL, "labelUplinkURL");
            this.labelUplinkURL.Name = "labelUplinkURL";
            // 
            // textBoxSystemID
            // 
            resources.ApplyResources(this.textBoxSystemID, "textBoxSystemID");
            this.textBoxSystemID.Name = "textBoxSystemID";
            this.textBoxSystemID.ReadOnly = true;
            // 
            // textBoxSystemName
            // 
            resources.ApplyResources(this.textBoxSystemName, "textBoxSystemName");
            this.textBoxSystemName.Name = "textBoxSystemName";
            // 
            // textBoxUplinkURL
            // 
            resources.ApplyResources(this.textBoxUplinkURL, "textBoxUplinkURL");
            this.textBoxUplinkURL.Name = "textBoxUplinkURL";
            // 
            // textBoxAppServerURL
            // 
            resources.ApplyResources(this.textBoxAppServerURL, "textBoxAppServerURL");
            this.textBoxAppServerURL.Name = "textBoxAppServerURL";
            // 
            // labelKeyContainerName
            // 
            resources.ApplyResources(this.labelKeyContainerName, "labelKeyContainerName");
            this.labelKeyContainerName.Name = "labelKeyContainerName";
            // 
            // textBoxKeyContainerName
            // 
            resources.ApplyResources(this.textBoxKeyContainerName, "textBoxKeyContainerName");
            this.textBoxKeyContainerName.Name = "textBoxKeyContainerName";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // comboBoxApplicationVersion
            // 
            resources.ApplyResources(this.comboBoxApplicationVersion, "comboBoxApplicationVersion");
            this.comboBoxApplicationVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxApplicationVersion.FormattingEnabled = true;
            this.comboBoxApplicationVersion.Name = "comboBoxApplicationVersion";
            // 
            // labelApplicationVersion
            // 
            resources.ApplyResources(this.labelApplicationVersion, "labelApplicationVersion");
            this.labelApplicationVersion.Name = "labelApplicationVersion";
            // 
            // labelWELTADORCloudDownlinkURL
            // 
            resources.ApplyResources(this.labelWELTADORCloudDownlinkURL, "labelWELTADORCloudDownlinkURL");
            this.labelWELTADORCloudDownlinkURL.Name = "labelWELTADORCloudDownlinkURL";
            // 
            // textBoxWELTADORCloudDownlinkURL
            // 
            resources.ApplyResources(this.textBoxWELTADORCloudDownlinkURL, "textBoxWELTADORCloudDownlinkURL");
            this.textBoxWELTADORCloudDownlinkURL.Name = "textBoxWELTADORCloudDownlinkURL";
            // 
            // textBoxExternalUplinkURL
            // 
            resources.ApplyResources(this.textBoxExternalUplinkURL, "textBoxExternalUplinkURL");
            this.textBoxExternalUplinkURL.Name = "textBoxExternalUplinkURL";
            // 
            // labelExternalUplinkURL
            // 
            resources.ApplyResources(this.labelExternalUplinkURL, "labelExternalUplinkURL");
            this.labelExternalUplinkURL.Name = "labelExternalUplinkURL";
            // 
            // buttonApplicationserverPing
            // 
            resources.ApplyResources(this.buttonApplicationserverPing, "buttonApplicationserverPing");
            this.buttonApplicationserverPing.Name = "buttonApplicationserverPing";
            this.buttonApplicationserverPing.UseVisualStyleBackColor = true;
            this.buttonApplicationserverPing.Click += new System.EventHandler(this.buttonApplicationserverPing_Click);
            // 
            // tabs
            // 
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Controls.Add(this.tabBasic);
            this.tabs.Controls.Add(this.tabFts);
            this.tabs.Controls.Add(this.tabAdvanced);
            this.tabs.Controls.Add(this.tabPush);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            // 
            // tabBasic
            // 
            this.tabBasic.Controls.Add(this.textBoxUplinkURL);
            this.tabBasic.Controls.Add(this.buttonApplicationserverPing);
            this.tabBasic.Controls.Add(this.labelAppServerURL);
            this.tabBasic.Controls.Add(this.labelUplinkURL);
            this.tabBasic.Controls.Add(this.textBoxAppServerURL);
            this.tabBasic.Controls.Add(this.labelKeyContainerName);
            this.tabBasic.Controls.Add(this.textBoxKeyContainerName);
            this.tabBasic.Controls.Add(this.labelApplicationVersion);
            this.tabBasic.Controls.Add(this.comboBoxApplicationVersion);
            resources.ApplyResources(this.tabBasic, "tabBasic");
            this.tabBasic.Name = "tabBasic";
            this.tabBasic.UseVisualStyleBackColor = true;
            // 
            // tabFts
            // 
            this.tabFts.Controls.Add(this.grpFtsAdvanced);
            this.tabFts.Controls.Add(this.labelFtsTimeout);
            this.tabFts.Controls.Add(this.numFtsTimeout);
            resources.ApplyResources(this.tabFts, "tabFts");
            this.tabFts.Name = "tabFts";
            this.tabFts.UseVisualStyleBackColor = true;
            // 
            // grpFtsAdvanced
            // 
            resources.ApplyResources(this.grpFtsAdvanced, "grpFtsAdvanced");
            this.grpFtsAdvanced.Controls.Add(this.chkFtsSendHead);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsUnsafeAuthenticatedConnectionSharing);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsPreAuthenticate);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsExpect100Continue);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsKeepAlive);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsUseDefaultCredentials);
            this.grpFtsAdvanced.Controls.Add(this.chkFtsSendChunked);
            this.grpFtsAdvanced.Name = "grpFtsAdvanced";
            this.grpFtsAdvanced.TabStop = false;
            // 
            // chkFtsSendHead
            // 
            resources.ApplyResources(this.chkFtsSendHead, "chkFtsSendHead");
            this.chkFtsSendHead.Name = "chkFtsSendHead";
            this.chkFtsSendHead.UseVisualStyleBackColor = true;
            // 
            // chkFtsUnsafeAuthenticatedConnectionSharing
            // 
            resources.ApplyResources(this.chkFtsUnsafeAuthenticatedConnectionSharing, "chkFtsUnsafeAuthenticatedConnectionSharing");
            this.chkFtsUnsafeAuthenticatedConnectionSharing.Name = "chkFtsUnsafeAuthenticatedConnectionSharing";
            this.chkFtsUnsafeAuthenticatedConnectionSharing.UseVisualStyleBackColor = true;
            // 
            // chkFtsPreAuthenticate
            // 
            resources.ApplyResources(this.chkFtsPreAuthenticate, "chkFtsPreAuthenticate");
            this.chkFtsPreAuthenticate.Name = "chkFtsPreAuthenticate";
            this.chkFtsPreAuthenticate.UseVisualStyleBackColor = true;
            // 
            // chkFtsExpect100Continue
            // 
            resources.ApplyResources(this.chkFtsExpect100Continue, "chkFtsExpect100Continue");
            this.chkFtsExpect100Continue.Name = "chkFtsExpect100Continue";
            this.chkFtsExpect100Continue.UseVisualStyleBackColor = true;
            // 
            // chkFtsKeepAlive
            // 
            resources.ApplyResources(this.chkFtsKeepAlive, "chkFtsKeepAlive");
            this.chkFtsKeepAlive.Name = "chkFtsKeepAlive";
            this.chkFtsKeepAlive.UseVisualStyleBackColor = true;
            // 
            // chkFtsUseDefaultCredentials
            // 
            resources.ApplyResources(this.chkFtsUseDefaultCredentials, "chkFtsUseDefaultCredentials");
            this.chkFtsUseDefaultCredentials.Name = "chkFtsUseDefaultCredentials";
            this.chkFtsUseDefaultCredentials.UseVisualStyleBackColor = true;
            // 
            // chkFtsSendChunked
            // 
            resources.ApplyResources(this.chkFtsSendChunked, "chkFtsSendChunked");
            this.chkFtsSendChunked.Name = "chkFtsSendChunked";
            this.chkFtsSendChunked.UseVisualStyleBackColor = true;
            // 
            // labelFtsTimeout
            // 
            resources.ApplyResources(this.labelFtsTimeout, "labelFtsTimeout");
            this.labelFtsTimeout.Name = "labelFtsTimeout";
            // 
            // numFtsTimeout
            // 
            this.numFtsTimeout.DecimalPlaces = 1;
            this.numFtsTimeout.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            resources.ApplyResources(this.numFtsTimeout, "numFtsTimeout");
            this.numFtsTimeout.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numFtsTimeout.Minimum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.numFtsTimeout.Name = "numFtsTimeout";
            this.numFtsTimeout.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.chkDefaultConcurrentCalls);
            this.tabAdvanced.Controls.Add(this.numMaxConcurrentCalls);
            this.tabAdvanced.Controls.Add(this.label1);
            this.tabAdvanced.Controls.Add(this.textBoxWELTADORCloudDownlinkURL);
            this.tabAdvanced.Controls.Add(this.textBoxExternalUplinkURL);
            this.tabAdvanced.Controls.Add(this.labelWELTADORCloudDownlinkURL);
            this.tabAdvanced.Controls.Add(this.labelExternalUplinkURL);
            resources.ApplyResources(this.tabAdvanced, "tabAdvanced");
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.UseVisualStyleBackColor = true;
            // 
            // chkDefaultConcurrentCalls
            // 
            resources.ApplyResources(this.chkDefaultConcurrentCalls, "chkDefaultConcurrentCalls");
            this.chkDefaultConcurrentCalls.Name = "chkDefaultConcurrentCalls";
            this.chkDefaultConcurrentCalls.UseVisualStyleBackColor = true;
            this.chkDefaultConcurrentCalls.CheckedChanged += new System.EventHandler(this.chkDefaultConcurrentCalls_CheckedChanged);
            // 
            // numMaxConcurrentCalls
            // 
            resources.ApplyResources(this.numMaxConcurrentCalls, "numMaxConcurrentCalls");
            this.numMaxConcurrentCalls.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numMaxConcurrentCalls.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxConcurrentCalls.Name = "numMaxConcurrentCalls";
            this.numMaxConcurrentCalls.Value = new decimal(new int[] {
            16,
            0,
            0,
            0});
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tabPush
            // 
            this.tabPush.Controls.Add(this.txtPassword);
            this.tabPush.Controls.Add(this.lblPassword);
            this.tabPush.Controls.Add(this.txtUser);
            this.tabPush.Controls.Add(this.lblUser);
            resources.ApplyResources(this.tabPush, "tabPush");
            this.tabPush.Name = "tabPush";
            this.tabPush.UseVisualStyleBackColor = true;
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.Name = "lblUser";
            // 
            // txtUser
            // 
            resources.ApplyResources(this.txtUser, "txtUser");
            this.txtUser.Name = "txtUser";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // frmInstanceConfiguration
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxSystemName);
            this.Controls.Add(this.textBoxSystemID);
            this.Controls.Add(this.labelSystemName);
            this.Controls.Add(this.labelSystemId);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInstanceConfiguration";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.tabs.ResumeLayout(false);
            this.tabBasic.ResumeLayout(false);
            this.tabBasic.PerformLayout();
            this.tabFts.ResumeLayout(false);
            this.tabFts.PerformLayout();
            this.grpFtsAdvanced.ResumeLayout(false);
            this.grpFtsAdvanced.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFtsTimeout)).EndInit();
            this.tabAdvanced.ResumeLayout(false);
            this.tabAdvanced.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxConcurrentCalls)).EndInit();
            this.tabPush.ResumeLayout(false);
            this.tabPush.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelSystemId;
        private System.Windows.Forms.Label labelSystemName;
        private System.Windows.Forms.Label labelAppServerURL;
        private System.Windows.Forms.Label labelUplinkURL;
        private System.Windows.Forms.TextBox textBoxSystemID;
        private System.Windows.Forms.TextBox textBoxSystemName;
        private System.Windows.Forms.TextBox textBoxUplinkURL;
        private System.Windows.Forms.TextBox textBoxAppServerURL;
        private System.Windows.Forms.Label labelKeyContainerName;
        private System.Windows.Forms.TextBox textBoxKeyContainerName;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.ComboBox comboBoxApplicationVersion;
        private System.Windows.Forms.Label labelApplicationVersion;
        private System.Windows.Forms.Label labelWELTADORCloudDownlinkURL;
        private System.Windows.Forms.TextBox textBoxWELTADORCloudDownlinkURL;
        private System.Windows.Forms.TextBox textBoxExternalUplinkURL;
        private System.Windows.Forms.Label labelExternalUplinkURL;
        private System.Windows.Forms.Button buttonApplicationserverPing;
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage tabBasic;
        private System.Windows.Forms.TabPage tabFts;
        private System.Windows.Forms.NumericUpDown numFtsTimeout;
        private System.Windows.Forms.TabPage tabAdvanced;
        private System.Windows.Forms.NumericUpDown numMaxConcurrentCalls;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkDefaultConcurrentCalls;
        private System.Windows.Forms.GroupBox grpFtsAdvanced;
        private System.Windows.Forms.CheckBox chkFtsSendHead;
        private System.Windows.Forms.CheckBox chkFtsUnsafeAuthenticatedConnectionSharing;
        private System.Windows.Forms.CheckBox chkFtsPreAuthenticate;
        private System.Windows.Forms.CheckBox chkFtsExpect100Continue;
        private System.Windows.Forms.CheckBox chkFtsKeepAlive;
        private System.Windows.Forms.CheckBox chkFtsUseDefaultCredentials;
        private System.Windows.Forms.CheckBox chkFtsSendChunked;
        private System.Windows.Forms.Label labelFtsTimeout;
        private System.Windows.Forms.TabPage tabPush;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label lblUser;
    }
}
