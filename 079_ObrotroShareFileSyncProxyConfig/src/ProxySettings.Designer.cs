namespace Obrotro.ShareFile.Sync.ProxyConfig
{
    using System.Windows.Forms;
    partial class ProxySettings
    {
        private System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySettings));
            this.sideBar = new System.Windows.Forms.FlowLayoutPanel();
            this.Settings = new System.Windows.Forms.Panel();
            this.cbUseCurrentUser = new System.Windows.Forms.CheckBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbUseIESettings = new System.Windows.Forms.CheckBox();
            this.tbBypassList = new System.Windows.Forms.TextBox();
            this.lblBypassList = new System.Windows.Forms.Label();
            this.cbBypassLocal = new System.Windows.Forms.CheckBox();
            this.tbProxyAddress = new System.Windows.Forms.TextBox();
            this.lblProxyAddress = new System.Windows.Forms.Label();
            this.cbUseProxyServer = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbScriptLocation = new System.Windows.Forms.TextBox();
            this.lblScriptLocation = new System.Windows.Forms.Label();
            this.cbConfigScript = new System.Windows.Forms.CheckBox();
            this.cbAutoDetect = new System.Windows.Forms.CheckBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            this.Settings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            // 
            // sideBar
            // 
            resources.ApplyResources(this.sideBar, "sideBar");
            this.sideBar.Name = "sideBar";
            // 
            // Settings
            // 
            this.Settings.Controls.Add(this.cbUseCurrentUser);
            this.Settings.Controls.Add(this.tbPassword);
            this.Settings.Controls.Add(this.lblPassword);
            this.Settings.Controls.Add(this.tbUser);
            this.Settings.Controls.Add(this.lblUser);
            this.Settings.Controls.Add(this.label2);
            this.Settings.Controls.Add(this.cbUseIESettings);
            this.Settings.Controls.Add(this.tbBypassList);
            this.Settings.Controls.Add(this.lblBypassList);
            this.Settings.Controls.Add(this.cbBypassLocal);
            this.Settings.Controls.Add(this.tbProxyAddress);
            this.Settings.Controls.Add(this.lblProxyAddress);
            this.Settings.Controls.Add(this.cbUseProxyServer);
            this.Settings.Controls.Add(this.label1);
            this.Settings.Controls.Add(this.label4);
            this.Settings.Controls.Add(this.tbScriptLocation);
            this.Settings.Controls.Add(this.lblScriptLocation);
            this.Settings.Controls.Add(this.cbConfigScript);
            this.Settings.Controls.Add(this.cbAutoDetect);
            this.Settings.Controls.Add(this.btOk);
            this.Settings.Controls.Add(this.btCancel);
            resources.ApplyResources(this.Settings, "Settings");
            this.Settings.Name = "Settings";
            // 
            // cbUseCurrentUser
            // 
            resources.ApplyResources(this.cbUseCurrentUser, "cbUseCurrentUser");
            this.cbUseCurrentUser.Name = "cbUseCurrentUser";
            this.cbUseCurrentUser.UseVisualStyleBackColor = true;
            this.cbUseCurrentUser.CheckedChanged += new System.EventHandler(this.cbUseCurrentUser_CheckedChanged);
            // 
            // tbPassword
            // 
            resources.ApplyResources(this.tbPassword, "tbPassword");
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            this.tbPassword.Enter += new System.EventHandler(this.tbPassword_Enter);
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // tbUser
            // 
            resources.ApplyResources(this.tbUser, "tbUser");
            this.tbUser.Name = "tbUser";
            this.tbUser.TextChanged += new System.EventHandler(this.tbUser_TextChanged);
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.Name = "lblUser";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label2.Name = "label2";
            // 
            // cbUseIESettings
            // 
            resources.ApplyResources(this.cbUseIESettings, "cbUseIESettings");
            this.cbUseIESettings.Name = "cbUseIESettings";
            this.cbUseIESettings.UseVisualStyleBackColor = true;
            this.cbUseIESettings.CheckedChanged += new System.EventHandler(this.cbUseIESettings_CheckedChanged);
            // 
            // tbBypassList
            // 
            this.tbBypassList.AcceptsReturn = true;
            resources.ApplyResources(this.tbBypassList, "tbBypassList");
            this.tbBypassList.Name = "tbBypassList";
            this.tbBypassList.Leave += new System.EventHandler(this.tbBypassList_Leave);
            // 
            // lblBypassList
            // 
            resources.ApplyResources(this.lblBypassList, "lblBypassList");
            this.lblBypassList.Name = "lblBypassList";
            // 
            // cbBypassLocal
            // 
            resources.ApplyResources(this.cbBypassLocal, "cbBypassLocal");
            this.cbBypassLocal.Name = "cbBypassLocal";
            this.cbBypassLocal.UseVisualStyleBackColor = true;
            this.cbBypassLocal.CheckedChanged += new System.EventHandler(this.cbBypassLocal_CheckedChanged);
            // 
            // tbProxyAddress
            // 
            resources.ApplyResources(this.tbProxyAddress, "tbProxyAddress");
            this.tbProxyAddress.Name = "tbProxyAddress";
            this.tbProxyAddress.Leave += new System.EventHandler(this.tbProxyAddress_Leave);
            // 
            // lblProxyAddress
            // 
            resources.ApplyResources(this.lblProxyAddress, "lblProxyAddress");
            this.lblProxyAddress.Name = "lblProxyAddress";
            // 
            // cbUseProxyServer
            // 
            resources.ApplyResources(this.cbUseProxyServer, "cbUseProxyServer");
            this.cbUseProxyServer.Name = "cbUseProxyServer";
            this.cbUseProxyServer.UseVisualStyleBackColor = true;
            this.cbUseProxyServer.CheckedChanged += new System.EventHandler(this.cbUseProxyServer_CheckedChanged);
            this.cbUseProxyServer.EnabledChanged += new System.EventHandler(this.cbUseProxyServer_EnabledChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label1.Name = "label1";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label4.Name = "label4";
            // 
            // tbScriptLocation
            // 
            resources.ApplyResources(this.tbScriptLocation, "tbScriptLocation");
            this.tbScriptLocation.Name = "tbScriptLocation";
            this.tbScriptLocation.Leave += new System.EventHandler(this.tbScriptLocation_Leave);
            // 
            // lblScriptLocation
            // 
            resources.ApplyResources(this.lblScriptLocation, "lblScriptLocation");
            this.lblScriptLocation.Name = "lblScriptLocation";
            // 
            // cbConfigScript
            // 
            resources.ApplyResources(this.cbConfigScript, "cbConfigScript");
            this.cbConfigScript.Name = "cbConfigScript";
            this.cbConfigScript.UseVisualStyleBackColor = true;
            this.cbConfigScript.CheckedChanged += new System.EventHandler(this.cbConfigScript_CheckedChanged);
            this.cbConfigScript.EnabledChanged += new System.EventHandler(this.cbConfigScript_EnabledChanged);
            // 
            // cbAutoDetect
            // 
            resources.ApplyResources(this.cbAutoDetect, "cbAutoDetect");
            this.cbAutoDetect.Name = "cbAutoDetect";
            this.cbAutoDetect.UseVisualStyleBackColor = true;
            this.cbAutoDetect.CheckedChanged += new System.EventHandler(this.cbAutoDetect_CheckedChanged);
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            this.fileSystemWatcher1.SynchronizingObject = this;
            // 
            // ProxySettings
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.Settings);
            this.Controls.Add(this.sideBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxySettings";
            this.Settings.ResumeLayout(false);
            this.Settings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.FlowLayoutPanel sideBar;
        private System.Windows.Forms.Panel Settings;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.TextBox tbScriptLocation;
        private System.Windows.Forms.Label lblScriptLocation;
        private System.Windows.Forms.CheckBox cbConfigScript;
        private System.Windows.Forms.CheckBox cbAutoDetect;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cbUseProxyServer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblBypassList;
        private System.Windows.Forms.CheckBox cbBypassLocal;
        private System.Windows.Forms.TextBox tbProxyAddress;
        private System.Windows.Forms.Label lblProxyAddress;
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        private System.Windows.Forms.TextBox tbBypassList;
        private System.Windows.Forms.CheckBox cbUseIESettings;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbUseCurrentUser;

    }
}
