namespace Weltador.Cloud.Uplink.ServiceManager
{
    partial class frmNewInstance
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.labelSystemID = new System.Windows.Forms.Label();
            this.textBoxSystemID = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelSystemID
            // 
            this.labelSystemID.AutoSize = true;
            this.labelSystemID.Location = new System.Drawing.Point(12, 15);
            this.labelSystemID.Name = "labelSystemID";
            this.labelSystemID.TabIndex = 0;
            this.labelSystemID.Text = "System ID:";
            // 
            // textBoxSystemID
            // 
            this.textBoxSystemID.Location = new System.Drawing.Point(90, 12);
            this.textBoxSystemID.Name = "textBoxSystemID";
            this.textBoxSystemID.Size = new System.Drawing.Size(222, 20);
            this.textBoxSystemID.TabIndex = 1;
            this.textBoxSystemID.TextChanged += new System.EventHandler(this.textBoxSystemID_TextChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(156, 46);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(237, 46);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            // 
            // frmNewInstance
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(324, 81);
            this.Controls.Add(this.labelSystemID);
            this.Controls.Add(this.textBoxSystemID);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNewInstance";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Instance";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelSystemID;
        private System.Windows.Forms.TextBox textBoxSystemID;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
