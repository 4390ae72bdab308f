namespace Weltador.Cloud.Uplink.ServiceManager
{
   internal partial class frmUplinkInstanceManager
   {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUplinkInstanceManager));
         this.buttonCreateInstance = new System.Windows.Forms.Button();
         this.buttonRemoveInstance = new System.Windows.Forms.Button();
         this.buttonConfiguration = new System.Windows.Forms.Button();
         this.buttonRefresh = new System.Windows.Forms.Button();
         this.textBoxMessage = new System.Windows.Forms.TextBox();
         this.listViewWrittenEvents = new System.Windows.Forms.ListView();
         this.columnHeaderLevel = new System.Windows.Forms.ColumnHeader();
         this.columnHeaderWhen = new System.Windows.Forms.ColumnHeader();
         this.columnHeaderSource = new System.Windows.Forms.ColumnHeader();
         this.columnHeaderEventID = new System.Windows.Forms.ColumnHeader();
         this.columnHeaderTaskCategory = new System.Windows.Forms.ColumnHeader();
         this.imageListEventLog = new System.Windows.Forms.ImageList(this.components);
         this.buttonClearEventLog = new System.Windows.Forms.Button();
         this.buttonStart = new System.Windows.Forms.Button();
         this.buttonStop = new System.Windows.Forms.Button();
         this.listViewServices = new System.Windows.Forms.ListView();
         this.columnHeaderServiceName = new System.Windows.Forms.ColumnHeader();
         this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
         this.contextMenuStripServices = new System.Windows.Forms.ContextMenuStrip(this.components);
         this.toolStripMenuItemConsole = new System.Windows.Forms.ToolStripMenuItem();
         this.buttonRestart = new System.Windows.Forms.Button();
         this.buttonStartAll = new System.Windows.Forms.Button();
         this.buttonStopAll = new System.Windows.Forms.Button();
         this.buttonRestartAll = new System.Windows.Forms.Button();
         this.labelEventLog = new System.Windows.Forms.Label();
         this.labelMessage = new System.Windows.Forms.Label();
         this.checkBoxVerbose = new System.Windows.Forms.CheckBox();
         this.panelMain = new System.Windows.Forms.Panel();
         this.menuStripMain = new System.Windows.Forms.MenuStrip();
         this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.contextMenuStripServices.SuspendLayout();
         this.panelMain.SuspendLayout();
         this.menuStripMain.SuspendLayout();
         this.SuspendLayout();
         // 
         // buttonCreateInstance
         // 
         resources.ApplyResources(this.buttonCreateInstance, "buttonCreateInstance");
         this.buttonCreateInstance.Name = "buttonCreateInstance";
         this.buttonCreateInstance.UseVisualStyleBackColor = true;
         this.buttonCreateInstance.Click += new System.EventHandler(this.buttonCreateInstance_Click);
         // 
         // buttonRemoveInstance
         // 
         resources.ApplyResources(this.buttonRemoveInstance, "buttonRemoveInstance");
         this.buttonRemoveInstance.Name = "buttonRemoveInstance";
         this.buttonRemoveInstance.UseVisualStyleBackColor = true;
         this.buttonRemoveInstance.Click += new System.EventHandler(this.buttonRemoveInstance_Click);
         // 
         // buttonConfiguration
         // 
         resources.ApplyResources(this.buttonConfiguration, "buttonConfiguration");
         this.buttonConfiguration.Name = "buttonConfiguration";
         this.buttonConfiguration.UseVisualStyleBackColor = true;
         this.buttonConfiguration.Click += new System.EventHandler(this.buttonConfiguration_Click);
         // 
         // buttonRefresh
         // 
         resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
         this.buttonRefresh.Name = "buttonRefresh";
         this.buttonRefresh.UseVisualStyleBackColor = true;
         this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
         // 
         // textBoxMessage
         // 
         resources.ApplyResources(this.textBoxMessage, "textBoxMessage");
         this.textBoxMessage.Name = "textBoxMessage";
         // 
         // listViewWrittenEvents
         // 
         resources.ApplyResources(this.listViewWrittenEvents, "listViewWrittenEvents");
         this.listViewWrittenEvents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderLevel,
            this.columnHeaderWhen,
            this.columnHeaderSource,
            this.columnHeaderEventID,
            this.columnHeaderTaskCategory});
         this.listViewWrittenEvents.LargeImageList = this.imageListEventLog;
         this.listViewWrittenEvents.Name = "listViewWrittenEvents";
         this.listViewWrittenEvents.SmallImageList = this.imageListEventLog;
         this.listViewWrittenEvents.UseCompatibleStateImageBehavior = false;
         this.listViewWrittenEvents.View = System.Windows.Forms.View.Details;
         this.listViewWrittenEvents.SelectedIndexChanged += new System.EventHandler(this.listViewWrittenEvents_SelectedIndexChanged);
         // 
         // columnHeaderLevel
         // 
         resources.ApplyResources(this.columnHeaderLevel, "columnHeaderLevel");
         // 
         // columnHeaderWhen
         // 
         resources.ApplyResources(this.columnHeaderWhen, "columnHeaderWhen");
         // 
         // columnHeaderSource
         // 
         resources.ApplyResources(this.columnHeaderSource, "columnHeaderSource");
         // 
         // columnHeaderEventID
         // 
         resources.ApplyResources(this.columnHeaderEventID, "columnHeaderEventID");
         // 
         // columnHeaderTaskCategory
         // 
         resources.ApplyResources(this.columnHeaderTaskCategory, "columnHeaderTaskCategory");
         // 
         // imageListEventLog
         // 
         this.imageListEventLog.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListEventLog.ImageStream")));
         this.imageListEventLog.TransparentColor = System.Drawing.Color.Transparent;
         this.imageListEventLog.Images.SetKeyName(0, "information_16.bmp");
         this.imageListEventLog.Images.SetKeyName(1, "error_16.bmp");
         this.imageListEventLog.Images.SetKeyName(2, "success_audit.bmp");
         this.imageListEventLog.Images.SetKeyName(3, "warning_16.bmp");
         // 
         // buttonClearEventLog
         // 
         resources.ApplyResources(this.buttonClearEventLog, "buttonClearEventLog");
         this.buttonClearEventLog.Name = "buttonClearEventLog";
         this.buttonClearEventLog.UseVisualStyleBackColor = true;
         this.buttonClearEventLog.Click += new System.EventHandler(this.buttonClearEventLog_Click);
         // 
         // buttonStart
         // 
         resources.ApplyResources(this.buttonStart, "buttonStart");
         this.buttonStart.Name = "buttonStart";
         this.buttonStart.UseVisualStyleBackColor = true;
         this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
         // 
         // buttonStop
         // 
         resources.ApplyResources(this.buttonStop, "buttonStop");
         this.buttonStop.Name = "buttonStop";
         this.buttonStop.UseVisualStyleBackColor = true;
         this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
         // 
         // listViewServices
         // 
         resources.ApplyResources(this.listViewServices, "listViewServices");
         this.listViewServices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderServiceName,
            this.columnHeaderStatus});
         this.listViewServices.ContextMenuStrip = this.contextMenuStripServices;
         this.listViewServices.Name = "listViewServices";
         this.listViewServices.UseCompatibleStateImageBehavior = false;
         this.listViewServices.SelectedIndexChanged += new System.EventHandler(this.listViewServices_SelectedIndexChanged);
         this.listViewServices.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listViewServices_KeyPress);
         this.listViewServices.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewServices_MouseDoubleClick);
         // 
         // columnHeaderServiceName
         // 
         resources.ApplyResources(this.columnHeaderServiceName, "columnHeaderServiceName");
         // 
         // columnHeaderStatus
         // 
         resources.ApplyResources(this.columnHeaderStatus, "columnHeaderStatus");
         // 
         // contextMenuStripServices
         // 
         this.contextMenuStripServices.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemConsole});
         this.contextMenuStripServices.Name = "contextMenuStripServices";
         resources.ApplyResources(this.contextMenuStripServices, "contextMenuStripServices");
         this.contextMenuStripServices.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripServices_Opening);
         // 
         // toolStripMenuItemConsole
         // 
         this.toolStripMenuItemConsole.Name = "toolStripMenuItemConsole";
         resources.ApplyResources(this.toolStripMenuItemConsole, "toolStripMenuItemConsole");
         this.toolStripMenuItemConsole.Click += new System.EventHandler(this.toolStripMenuItemConsole_Click);
         // 
         // buttonRestart
         // 
         resources.ApplyResources(this.buttonRestart, "buttonRestart");
         this.buttonRestart.Name = "buttonRestart";
         this.buttonRestart.UseVisualStyleBackColor = true;
         this.buttonRestart.Click += new System.EventHandler(this.buttonRestart_Click);
         // 
         // buttonStartAll
         // 
         resources.ApplyResources(this.buttonStartAll, "buttonStartAll");
         this.buttonStartAll.Name = "buttonStartAll";
         this.buttonStartAll.UseVisualStyleBackColor = true;
         this.buttonStartAll.Click += new System.EventHandler(this.buttonStartAll_Click);
         // 
         // buttonStopAll
         // 
         resources.ApplyResources(this.buttonStopAll, "buttonStopAll");
         this.buttonStopAll.Name = "buttonStopAll";
         this.buttonStopAll.UseVisualStyleBackColor = true;
         this.buttonStopAll.Click += new System.EventHandler(this.buttonStopAll_Click);
         // 
         // buttonRestartAll
         // 
         resources.ApplyResources(this.buttonRestartAll, "buttonRestartAll");
         this.buttonRestartAll.Name = "buttonRestartAll";
         this.buttonRestartAll.UseVisualStyleBackColor = true;
         this.buttonRestartAll.Click += new System.EventHandler(this.buttonRestartAll_Click);
         // 
         // labelEventLog
         // 
         resources.ApplyResources(this.labelEventLog, "labelEventLog");
         this.labelEventLog.Name = "labelEventLog";
         // 
         // labelMessage
         // 
         resources.ApplyResources(this.labelMessage, "labelMessage");
         this.labelMessage.Name = "labelMessage";
         // 
         // checkBoxVerbose
         // 
         resources.ApplyResources(this.checkBoxVerbose, "checkBoxVerbose");
         this.checkBoxVerbose.Name = "checkBoxVerbose";
         this.checkBoxVerbose.UseVisualStyleBackColor = true;
         // 
         // panelMain
         // 
         this.panelMain.Controls.Add(this.listViewServices);
         this.panelMain.Controls.Add(this.checkBoxVerbose);
         this.panelMain.Controls.Add(this.labelMessage);
         this.panelMain.Controls.Add(this.labelEventLog);
         this.panelMain.Controls.Add(this.buttonRestartAll);
         this.panelMain.Controls.Add(this.buttonStopAll);
         this.panelMain.Controls.Add(this.buttonStartAll);
         this.panelMain.Controls.Add(this.buttonRestart);
         this.panelMain.Controls.Add(this.buttonClearEventLog);
         this.panelMain.Controls.Add(this.buttonStop);
         this.panelMain.Controls.Add(this.buttonStart);
         this.panelMain.Controls.Add(this.listViewWrittenEvents);
         this.panelMain.Controls.Add(this.textBoxMessage);
         this.panelMain.Controls.Add(this.buttonRefresh);
         this.panelMain.Controls.Add(this.buttonConfiguration);
         this.panelMain.Controls.Add(this.buttonRemoveInstance);
         this.panelMain.Controls.Add(this.buttonCreateInstance);
         resources.ApplyResources(this.panelMain, "panelMain");
         this.panelMain.Name = "panelMain";
         // 
         // menuStripMain
         // 
         this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
         resources.ApplyResources(this.menuStripMain, "menuStripMain");
         this.menuStripMain.Name = "menuStripMain";
         // 
         // fileToolStripMenuItem
         // 
         this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
         this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
         resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
         // 
         // exitToolStripMenuItem
         // 
         this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
         resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
         this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
         // 
         // helpToolStripMenuItem
         // 
         this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
         this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
         resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
         // 
         // aboutToolStripMenuItem
         // 
         this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
         resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
         this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
         // 
         // frmUplinkInstanceManager
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.panelMain);
         this.Controls.Add(this.menuStripMain);
         this.MainMenuStrip = this.menuStripMain;
         this.Name = "frmUplinkInstanceManager";
         this.Load += new System.EventHandler(this.frmUplinkInstances_Load);
         this.contextMenuStripServices.ResumeLayout(false);
         this.panelMain.ResumeLayout(false);
         this.panelMain.PerformLayout();
         this.menuStripMain.ResumeLayout(false);
         this.menuStripMain.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      #endregion

      private System.Windows.Forms.Button buttonCreateInstance;
      private System.Windows.Forms.Button buttonRemoveInstance;
      private System.Windows.Forms.Button buttonConfiguration;
      private System.Windows.Forms.Button buttonRefresh;
      private System.Windows.Forms.TextBox textBoxMessage;
      private System.Windows.Forms.ListView listViewWrittenEvents;
      private System.Windows.Forms.ColumnHeader columnHeaderLevel;
      private System.Windows.Forms.ColumnHeader columnHeaderWhen;
      private System.Windows.Forms.ColumnHeader columnHeaderSource;
      private System.Windows.Forms.ColumnHeader columnHeaderEventID;
      private System.Windows.Forms.ColumnHeader columnHeaderTaskCategory;
      private System.Windows.Forms.Button buttonClearEventLog;
      private System.Windows.Forms.Button buttonStart;
      private System.Windows.Forms.Button buttonStop;
      private System.Windows.Forms.ListView listViewServices;
      private System.Windows.Forms.ColumnHeader columnHeaderServiceName;
      private System.Windows.Forms.ColumnHeader columnHeaderStatus;
      private System.Windows.Forms.Button buttonRestart;
      private System.Windows.Forms.Button buttonStartAll;
      private System.Windows.Forms.Button buttonStopAll;
      private System.Windows.Forms.Button buttonRestartAll;
      private System.Windows.Forms.Label labelEventLog;
      private System.Windows.Forms.ImageList imageListEventLog;
      private System.Windows.Forms.Label labelMessage;
      private System.Windows.Forms.CheckBox checkBoxVerbose;
      private System.Windows.Forms.ContextMenuStrip contextMenuStripServices;
      private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemConsole;
      private System.Windows.Forms.Panel panelMain;
      private System.Windows.Forms.MenuStrip menuStripMain;
      private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
      private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
      private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
      private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
   }
}
