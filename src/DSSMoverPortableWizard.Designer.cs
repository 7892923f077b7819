namespace DSSMoverPortableWizard {
    partial class DSSMoverPortableWizard {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf mit dem Code-Editor nicht geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSSMoverPortableWizard));
            this.StartupTimer = new System.Windows.Forms.Timer(this.components);
            this.ProgressBarCopyAction = new System.Windows.Forms.ProgressBar();
            this.CopyFilesThreat = new System.ComponentModel.BackgroundWorker();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ButtonCancelCopyAction = new System.Windows.Forms.Button();
            this.ButtonStartCopyAction = new System.Windows.Forms.Button();
            this.buttonLog = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // StartupTimer
            // 
            this.StartupTimer.Enabled = true;
            this.StartupTimer.Interval = 1000;
            this.StartupTimer.Tick += new System.EventHandler(this.StartupTimer_Tick);
            // 
            // ProgressBarCopyAction
            // 
            this.ProgressBarCopyAction.Location = new System.Drawing.Point(114, 137);
            this.ProgressBarCopyAction.Name = "ProgressBarCopyAction";
            this.ProgressBarCopyAction.Size = new System.Drawing.Size(266, 23);
            this.ProgressBarCopyAction.Step = 1;
            this.ProgressBarCopyAction.TabIndex = 0;
            this.ProgressBarCopyAction.Visible = false;
            // 
            // CopyFilesThreat
            // 
            this.CopyFilesThreat.DoWork += new System.ComponentModel.DoWorkEventHandler(this.CopyFilesThreat_DoWork);
            this.CopyFilesThreat.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.CopyFilesThreat_RunWorkerCompleted);
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Enabled = true;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(487, 119);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 213);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(488, 22);
            this.statusStrip.TabIndex = 3;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // ButtonCancelCopyAction
            // 
            this.ButtonCancelCopyAction.Location = new System.Drawing.Point(157, 174);
            this.ButtonCancelCopyAction.Name = "ButtonCancelCopyAction";
            this.ButtonCancelCopyAction.Size = new System.Drawing.Size(180, 23);
            this.ButtonCancelCopyAction.TabIndex = 4;
            this.ButtonCancelCopyAction.Text = "Kopiervorgang abbrechen";
            this.ButtonCancelCopyAction.UseVisualStyleBackColor = true;
            this.ButtonCancelCopyAction.Visible = false;
            this.ButtonCancelCopyAction.Click += new System.EventHandler(this.ButtonCancelCopyAction_Click);
            // 
            // ButtonStartCopyAction
            // 
            this.ButtonStartCopyAction.Location = new System.Drawing.Point(157, 174);
            this.ButtonStartCopyAction.Name = "ButtonStartCopyAction";
            this.ButtonStartCopyAction.Size = new System.Drawing.Size(180, 23);
            this.ButtonStartCopyAction.TabIndex = 5;
            this.ButtonStartCopyAction.Text = "Kopiervorgang neu starten";
            this.ButtonStartCopyAction.UseVisualStyleBackColor = true;
            this.ButtonStartCopyAction.Visible = false;
            this.ButtonStartCopyAction.Click += new System.EventHandler(this.ButtonStartCopyAction_Click);
            // 
            // buttonLog
            // 
            this.buttonLog.Location = new System.Drawing.Point(401, 174);
            this.buttonLog.Name = "buttonLog";
            this.buttonLog.Size = new System.Drawing.Size(75, 23);
            this.buttonLog.TabIndex = 6;
            this.buttonLog.Text = "Log";
            this.buttonLog.UseVisualStyleBackColor = true;
            this.buttonLog.Visible = false;
            this.buttonLog.Click += new System.EventHandler(this.buttonLog_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.FileName = "log.txt";
            this.saveFileDialog.Filter = "Textdatei|*.txt";
            // 
            // DSSMoverPortableWizard
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(488, 235);
            this.Controls.Add(this.buttonLog);
            this.Controls.Add(this.ButtonStartCopyAction);
            this.Controls.Add(this.ButtonCancelCopyAction);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.ProgressBarCopyAction);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSSMoverPortableWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DSS Mover Portable Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private int TotalFileSize = 7793841; //The cumulative size of all the files that needs to be copied.
        private string StatusText = "";
        private string CurrentDeviceDrive = "";
        private string Log = "";
        private string STATUS_SEARCHING_DEVICE="";
        private string STATUS_COPYING_FILES="";
        private string STATUS_ERROR_COPYING="";
        private string STATUS_CANCELLING_COPYING="";
        private string STATUS_MISSING_DEVICE="";
        private string STATUS_COPYING_CANCELLED="";
        private string STATUS_COPYING_SUCCESSFUL="";
        private string BUTTON_CANCEL_COPYING = "";
        private string BUTTON_START_COPYING = "";

        //List of files to be copied. The first array contains the source file names (embeded in this executable).
        //The second array contains the corresponding destination file names.
        private string[] SourceFilesArray = { "DSSMoverPortableWizard.DSSMoverPortableApp.DssMoverPortable.upd", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMoverStart.exe", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssHeaderCtrl.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_DE.chm", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_DE.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_EN.chm", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_EN.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_FR.chm", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMover_FR.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMoverPortable.exe", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.DssMoverPortable.ini", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.IMapi.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.ISmtp.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.osmax.ocx", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.secman.dll", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.Select.ini", 
                                              "DSSMoverPortableWizard.DSSMoverPortableApp.Users.ini"};

        private string[] DestinationFilesArray = {"SYSTEM\\DssMoverPortable.upd", 
                                                  "DssMoverStart.exe", 
                                                  "DssMoverPortable\\DssHeaderCtrl.dll", 
                                                  "DssMoverPortable\\DssMover_DE.chm", 
                                                  "DssMoverPortable\\DssMover_DE.dll", 
                                                  "DssMoverPortable\\DssMover_EN.chm", 
                                                  "DssMoverPortable\\DssMover_EN.dll", 
                                                  "DssMoverPortable\\DssMover_FR.chm", 
                                                  "DssMoverPortable\\DssMover_FR.dll", 
                                                  "DssMoverPortable\\DssMoverPortable.exe", 
                                                  "DssMoverPortable\\DssMoverPortable.ini", 
                                                  "DssMoverPortable\\IMapi.dll", 
                                                  "DssMoverPortable\\ISmtp.dll", 
                                                  "DssMoverPortable\\osmax.ocx", 
                                                  "DssMoverPortable\\secman.dll", 
                                                  "DssMoverPortable\\Select.ini", 
                                                  "DssMoverPortable\\Users.ini"};

        private System.Windows.Forms.Timer StartupTimer;
        private System.Windows.Forms.ProgressBar ProgressBarCopyAction;
        private System.ComponentModel.BackgroundWorker CopyFilesThreat;
        private System.Windows.Forms.Timer UpdateTimer;
        private int CurrentByteCount = 0; //Number of bytes that have been copied so far
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.Button ButtonCancelCopyAction;
        private System.Windows.Forms.Button ButtonStartCopyAction;
        private bool CancelCopyAction = false;
        private bool IgnoreDeviceType = false;
        private bool WriteLogFile = false;
        private System.Windows.Forms.Button buttonLog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
    }
}
