namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Windows.Forms;
    using Obrotro.Authentication.UserCredentialServices.Tracing;

    /// <summary>
    /// Consent dialog naming the requesting application and certificate; it stays topmost and is
    /// pulled to the front a few times while open.
    /// </summary>
    public class SecurityPrompt : Form
    {
        /// <summary>
        /// The virtual smartcard image file name that must be found in the same folder as the assembly
        /// </summary>
        private const string VirtualSmartCardImageFileName = @"VirtualSmartcardIcon.bmp";

        /// <summary>
        /// The resource manager
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(SecurityPrompt));

        /// <summary>
        /// The resource entry in the resoure file that contains the security prompt title
        /// </summary>
        private const string ResourceFileTitleId = "SecurityTitle";

        /// <summary>
        /// The resource entry in the resource file that contains the formattable security prompt message
        /// </summary>
        private const string ResourceFileId = "SecurityMessage";

        public SecurityPrompt(string application, string certificateHash)
        {
            InitializeComponent();
            
            // Set the virtual smartcard image
            var fullPath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
            // The image is loaded from the assembly folder, so the icon file must sit beside the
            // executable.
            VirtualSmartcardImage.ImageLocation = fullPath + @"\" + VirtualSmartCardImageFileName;

            // Sanitize the application name
            var sanitizedApplication = string.Empty;
            // Null characters are dropped and other control characters become '?', so a crafted
            // process name cannot break the layout of the message.
            foreach (var c in application)
            {
                if (c == '\0')
                {
                    continue;
                }
                sanitizedApplication += ((c >= ' ') ? c : '?').ToString();
            }
            // Strip out the path
            sanitizedApplication = sanitizedApplication.Substring(sanitizedApplication.LastIndexOf('\\') + 1);
            // Capped at 120 characters after the path is stripped, so only the file name is shown,
            // e.g. "C:\Apps\tool.exe" shows as "tool.exe".
            if (sanitizedApplication.Length > 120)
            {
                sanitizedApplication = sanitizedApplication.Substring(0, 120);
            }

            var message = new ResourceManager(typeof(SecurityPrompt)).GetString(ResourceFileId, CultureInfo.CurrentCulture) ?? string.Empty;
            // The resource text is a format string: {0} is the application name and {1} is the
            // certificate name.
            Message.Text = string.Format(message, sanitizedApplication, ExtractCertificateName(certificateHash));
            Text = ResourceManager.GetString(ResourceFileTitleId, CultureInfo.CurrentCulture) ?? string.Empty;

            // The constructor starts the focus thread, so BringToFrontThread is non-null until a
            // button is pressed or IsClickOk is read.
            BringToFrontThread = new Thread(EnsureAtFront);
            BringToFrontThread.Start();
        }

        /// <summary>
        /// The lock that protects the state objects of this class
        /// </summary>
        private readonly object _stateLock = new object();

        /// <summary>
        /// The thread used to regularly switched focus and bring the prompt to the front
        /// </summary>
        private Thread _bringToFrontThread;

        /// <summary>
        /// A thread-safe method to access the brought to front thread
        /// </summary>
        private Thread BringToFrontThread
        {
            set
            {
                lock (_stateLock)
                {
                    _bringToFrontThread = value;
                }
            }
            get
            {
                lock (_stateLock)
                {
                    return _bringToFrontThread;
                }
            }
        }

        /// <summary>
        /// The thread-safe way of extracting a descriptive name from the given certificate hash
        /// </summary>
        /// <param name="certificateHash">The logged in certificate</param>
        /// <returns>A descriptive name of the certificate</returns>
        private string ExtractCertificateName(string certificateHash)
        {
            // When no certificate matches, or the thumbprint is null, the raw hash is shown
            // instead.
            using (var certificate = ManagedCertificates.FindCertificate(certificateHash))
            {
                if (certificate == null)
                {
                    return certificateHash;
                }

                try
                {
                    // See : http://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x500distinguishedname.aspx
                    var map = certificate.SubjectName.Decode(X500DistinguishedNameFlags.Reversed | X500DistinguishedNameFlags.UseNewLines);
                    var entries = map.Split('\n');
                    foreach (var entry in entries)
                    {
                        // Length above 3 skips an empty "CN=" entry.
                        if (entry.Length > 3 && entry.StartsWith("CN="))
                        {
                            return entry.Substring(3);
                        }
                    }
                }
                catch (Exception) { } // Ignore

                // Used when there is no CN entry or decoding failed.
                return certificate.SubjectName.Format(false);
            }
        }

        private bool _isClickOk;

        /// <summary>
        /// Indicates whether the OK button was clicked
        /// </summary>
        public bool IsClickOk
        {
            get
            {
                // Reading the result also stops the focus thread, in case the form was closed
                // without a button.
                BringToFrontThread = null;
                return _isClickOk;
            }

            private set
            {
                _isClickOk = value;
            }
        }

        /// <summary>
        /// Set the result to OK
        /// </summary>
        private void OnClickOkButton(object sender, EventArgs e)
        {
            IsClickOk = true;
            // Clearing the thread reference is the signal for EnsureAtFront to stop.
            BringToFrontThread = null;
            Close();
        }

        /// <summary>
        /// Cancel the request
        /// </summary>
        private void OnClickCancelButton(object sender, EventArgs e)
        {
            IsClickOk = false;
            BringToFrontThread = null;
            Close();
        }

        /// <summary>
        /// The ugly hack to ensure that the prompt is always at the front
        /// </summary>
        private void EnsureAtFront()
        {
            // Any failure, including touching the form after it closes, is logged and ends the
            // loop instead of ending the process.
            try
            {
                // Keep focusing this window 5 times. This solves multiple problems with UCS domain shell being on top etc.
                for (var retryCount = 0; retryCount < 5; retryCount++)
                {
                    // Runs at most 5 times at 1 second intervals, so the prompt is brought forward
                    // for about 5 seconds at most.
                    Thread.Sleep(1000);

                    if (BringToFrontThread == null)
                    {
                        break;
                    }

                    // Called from a worker thread, not the UI thread; errors raised here end in
                    // the catch below.
                    Activate();
                    BringToFront();
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError("SecurityPrompt::EnsureAtFront failed {0}", ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SecurityPrompt));
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.Message = new System.Windows.Forms.Label();
            this.VirtualSmartcardImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.VirtualSmartcardImage)).BeginInit();
            this.SuspendLayout();
            // 
            // OK
            // 
            this.OK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.OK.BackColor = System.Drawing.SystemColors.ControlLight;
            this.OK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.OK.Location = new System.Drawing.Point(400, 300);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = false;
            this.OK.Click += new System.EventHandler(this.OnClickOkButton);
            // 
            // Cancel
            // 
            this.Cancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.Cancel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Cancel.Location = new System.Drawing.Point(480, 300);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 1;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = false;
            this.Cancel.Click += new System.EventHandler(this.OnClickCancelButton);
            // 
            // Message
            // 
            this.Message.AutoSize = true;
            this.Message.Location = new System.Drawing.Point(250, 60);
            this.Message.MaximumSize = new System.Drawing.Size(300, 200);
            this.Message.MinimumSize = new System.Drawing.Size(300, 200);
            this.Message.Name = "Message";
            this.Message.Size = new System.Drawing.Size(300, 200);
            this.Message.TabIndex = 2;
            this.Message.Text = "An application is asking to use your identity. ";
            // 
            // VirtualSmartcardImage
            // 
            this.VirtualSmartcardImage.Location = new System.Drawing.Point(0, 0);
            this.VirtualSmartcardImage.Margin = new Padding(0);
            this.VirtualSmartcardImage.Name = "VirtualSmartcardImage";
            this.VirtualSmartcardImage.Size = new System.Drawing.Size(235, 336);
            this.VirtualSmartcardImage.TabIndex = 3;
            this.VirtualSmartcardImage.TabStop = false;
            // 
            // SecurityPrompt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(574, 336);
            this.Controls.Add(this.VirtualSmartcardImage);
            this.Controls.Add(this.Message);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(590, 375);
            this.MinimumSize = new System.Drawing.Size(590, 375);
            this.Name = "SecurityPrompt";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Obrotro Virtual Smart Card";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.VirtualSmartcardImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Label Message;
        private System.Windows.Forms.PictureBox VirtualSmartcardImage;
    }
}
