/*
 * Implements the add-in's About dialog in Outlook. It shows product details read from the
 * assembly's version info and adds buttons to open the log, email diagnostics with the log
 * attached, and sign out. An environment picker and the Open log button appear only for users
 * whose Outlook session has an account in one of two mail domains. Choosing an environment and
 * pressing OK saves it to LocalState and clears the token cache, so the next sign-in starts
 * without cached tokens.
 */
using MinoVan.AddIns.Outlook.AzureAD;
using MinoVan.AddIns.Outlook.Properties;
using LocalState = MinoVan.AddIns.Outlook.Configuration.LocalState;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace MinoVan.AddIns.Outlook.Forms
{
    public class AboutPopup : Form
    {
        /// <summary>
        /// Path of the log4net file appender's log, read once in the constructor for OpenLog_Click;
        /// an empty string means no file appender exists.
        /// </summary>
        private string logFilename;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label LabelInfo;
        private System.Windows.Forms.Label LabelMore;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.ComboBox ConnectToDropdown;
        private System.Windows.Forms.Button OpenLog;
        private System.Windows.Forms.Button SendInformationButton;
        private System.Windows.Forms.Button LogoutButton;

        public AboutPopup()
        {
            InitializeComponent();

            ConnectToDropdown.Items.Add(new ComboItem(LocalState.EnvironmentType.Production));
            ConnectToDropdown.Items.Add(new ComboItem(LocalState.EnvironmentType.Acceptance));
            ConnectToDropdown.Items.Add(new ComboItem(LocalState.EnvironmentType.Test));
            ConnectToDropdown.Items.Add(new ComboItem(LocalState.EnvironmentType.Development));
            ConnectToDropdown.Items.Add(new ComboItem(LocalState.EnvironmentType.Local));
            // The cast index assumes the items were added in the enum's numeric order, so
            // reordering the Add calls changes which item starts selected.
            ConnectToDropdown.SelectedIndex = (int)LocalState.CurrentEnvironmentType;

            logFilename = GetLogFileName();

            // The picker and the log button stay hidden (as InitializeComponent sets them) unless
            // a session account qualifies; the log button also needs a known log path.
            if (CanSwitchEnvironment())
            {
                ConnectToDropdown.Visible = true;
                ConnectToDropdown.SelectedValue = LocalState.CurrentEnvironment;

                if (!string.IsNullOrEmpty(logFilename))
                {
                    OpenLog.Visible = true;
                }
            }
        }

        /// <summary>
        /// Walks the session's accounts and returns true if any SMTP address ends in one of the two
        /// domains, compared in lower case. Each Account is released inside the loop, and the
        /// finally block releases whatever is still held if an exception stops the walk.
        /// </summary>
        private bool CanSwitchEnvironment()
        {
            var allowed = false;

            NameSpace ns = null;
            Accounts accs = null;
            Account acc = null;

            try
            {
                ns = Globals.ThisAddIn.Application.Session;
                accs = ns.Accounts;

                // Outlook COM collections are 1-based, so the loop runs from 1 through Count
                // inclusive.
                for (var i = 1; i <= accs.Count; i++)
                {
                    acc = accs[i];

                    if (acc.SmtpAddress.ToLower().EndsWith("@northwind.example") || acc.SmtpAddress.ToLower().EndsWith("@fabrikam.example"))
                    {
                        allowed = true;
                    }

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(acc);
                    acc = null;
                }
            }
            finally
            {
                if (acc != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(acc);
                }

                if (accs != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(accs);
                }

                if (ns != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ns);
                }
            }

            return allowed;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            LocalState.EnvironmentType env;

            // Eligibility is checked again here, not reused from the constructor. The selected
            // item's Value string is parsed back into the enum; if parsing fails, nothing is saved
            // and the form just closes.
            if (CanSwitchEnvironment() && Enum.TryParse(((ComboItem)ConnectToDropdown.SelectedItem).Value, out env))
            {
                LocalState.SetEnvironment(env);
                AuthenticationHelper.ClearTokenCache();

            }

            Close();
        }

        private void SignOutbutton_Click(object sender, EventArgs e)
        {
            AuthenticationHelper.ClearTokenCache();
        }

        private void AboutPopup_Load(object sender, EventArgs e)
        {
            Text = Resources.ABOUTADDIN;
            SendInformationButton.Text = Resources.SUPPORT_BUTTON;
            LabelMore.Text = Resources.ABOUT_MORE;
            LabelInfo.Text = Resources.ABOUT_INFO;
            LogoutButton.Text = Resources.LOGOUT_BUTTON;

            // Reads the file version resource of the running add-in assembly, which supplies the
            // four values substituted below.
            var fileInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Each placeholder in the localized ABOUT_INFO text is replaced in turn; a placeholder
            // missing from the text leaves the label unchanged.
            LabelInfo.Text = LabelInfo.Text.Replace("{TITLE}", fileInfo.ProductName);
            LabelInfo.Text = LabelInfo.Text.Replace("{VERSION}", fileInfo.ProductVersion);
            LabelInfo.Text = LabelInfo.Text.Replace("{COPYRIGHT}", fileInfo.LegalCopyright);
            LabelInfo.Text = LabelInfo.Text.Replace("{COMPANY}", fileInfo.CompanyName);
        }

        private void OpenLog_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(logFilename);
        }

        /// <summary>
        /// Takes the first FileAppender on log4net's root logger; the cast assumes the logger's
        /// repository is a log4net Hierarchy.
        /// </summary>
        private string GetLogFileName()
        {
            var appender = ((Hierarchy)ThisAddIn.Log.Logger.Repository).Root.Appenders.OfType<FileAppender>().FirstOrDefault();

            if (appender == null)
            {
                return string.Empty;
            }

            return appender.File;
        }

        private void SendInformationButton_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless the user answers Yes to the confirmation.
            if (MessageBox.Show(Resources.SUPPORT_QUESTION, Resources.DIALOG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            MailItem mailItem = null;

            try
            {
                var body = string.Format(@"
A diagnostic log was sent from the Northwind Outlook Add-In. See information provided below.

Environment: {0}
Web URL: {1}
API URL: {2}
Account: {3}

See attached log file for detailed information.", LocalState.CurrentEnvironmentType, LocalState.CurrentEnvironment.WebHostName, LocalState.CurrentEnvironment.ApiHostName, Globals.ThisAddIn.EmailAddress);

                // Read again here instead of using the field, and attached only if the file
                // currently exists on disk.
                var logFilename = GetLogFileName();

                mailItem = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem) as MailItem;
                mailItem.Subject = string.Format("Northwind Outlook Add-In Diagnostic information - {0}", LocalState.CurrentEnvironmentType);
                mailItem.To = "support@northwind.example";
                mailItem.Body = body;
                if (!string.IsNullOrEmpty(logFilename) && File.Exists(logFilename))
                {
                    mailItem.Attachments.Add(logFilename, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                }
                mailItem.Send();

                MessageBox.Show(Resources.SUPPORT_CONFIRM, Resources.DIALOG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
                // Any failure while building or sending the mail shows only the generic error
                // message; the exception is not logged.
                MessageBox.Show(Resources.ERROR_UNEXPECTED, Resources.DIALOG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (mailItem != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Loads the sign-out page in a WebBrowser that is never added to the form, and the
        /// completion handler finishes the logout.
        /// </summary>
        private void LogoutButton_Click(object sender, EventArgs e)
        {
            var browser = new System.Windows.Forms.WebBrowser();
            browser.DocumentCompleted += Browser_DocumentCompleted;
            browser.Navigate("https://login.windows.net/common/oauth2/logout");
        }

        /// <summary>
        /// Runs when the sign-out page finishes loading. It clears the local token cache, disposes
        /// the hidden browser, and tells the user the logout is done.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            AuthenticationHelper.ClearTokenCache();

            (sender as WebBrowser).Dispose();

            MessageBox.Show(Resources.LOGOUT_COMPLETED, Resources.DIALOG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Dialog and button texts set here are overwritten from resources in
        /// AboutPopup_Load, except the OK and Open log captions.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.LabelInfo = new System.Windows.Forms.Label();
            this.LabelMore = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.ConnectToDropdown = new System.Windows.Forms.ComboBox();
            this.OpenLog = new System.Windows.Forms.Button();
            this.SendInformationButton = new System.Windows.Forms.Button();
            this.LogoutButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox1.Image = Resources.minovan;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(458, 87);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // LabelInfo
            // 
            this.LabelInfo.AutoSize = true;
            this.LabelInfo.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.LabelInfo.Location = new System.Drawing.Point(9, 102);
            this.LabelInfo.Name = "LabelInfo";
            this.LabelInfo.Size = new System.Drawing.Size(224, 68);
            this.LabelInfo.TabIndex = 1;
            this.LabelInfo.Text = "MinoVan\r\nVersion 1.3.0\r\n©2016 Northwind Traders Ltd.\r\nAll rights reserved";
            // 
            // LabelMore
            // 
            this.LabelMore.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.LabelMore.AutoSize = true;
            this.LabelMore.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.LabelMore.Location = new System.Drawing.Point(353, 102);
            this.LabelMore.Name = "LabelMore";
            this.LabelMore.Size = new System.Drawing.Size(117, 51);
            this.LabelMore.TabIndex = 2;
            this.LabelMore.Text = "More information:\r\nnorthwind.example\r\ninfo@northwind.example";
            // 
            // OkButton
            // 
            this.OkButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.OkButton.AutoSize = true;
            this.OkButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.OkButton.Location = new System.Drawing.Point(395, 209);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 3;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // ConnectToDropdown
            // 
            this.ConnectToDropdown.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ConnectToDropdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConnectToDropdown.Location = new System.Drawing.Point(12, 182);
            this.ConnectToDropdown.Name = "ConnectToDropdown";
            this.ConnectToDropdown.Size = new System.Drawing.Size(458, 21);
            this.ConnectToDropdown.TabIndex = 5;
            this.ConnectToDropdown.Visible = false;
            // 
            // OpenLog
            // 
            this.OpenLog.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.OpenLog.AutoSize = true;
            this.OpenLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.OpenLog.Location = new System.Drawing.Point(233, 209);
            this.OpenLog.Name = "OpenLog";
            this.OpenLog.Size = new System.Drawing.Size(75, 23);
            this.OpenLog.TabIndex = 6;
            this.OpenLog.Text = "Open log";
            this.OpenLog.UseVisualStyleBackColor = true;
            this.OpenLog.Visible = false;
            this.OpenLog.Click += new System.EventHandler(this.OpenLog_Click);
            // 
            // SendInformationButton
            // 
            this.SendInformationButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.SendInformationButton.AutoSize = true;
            this.SendInformationButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SendInformationButton.Location = new System.Drawing.Point(12, 209);
            this.SendInformationButton.Name = "SendInformationButton";
            this.SendInformationButton.Size = new System.Drawing.Size(176, 23);
            this.SendInformationButton.TabIndex = 7;
            this.SendInformationButton.Text = "Verstuur diagnostische informatie";
            this.SendInformationButton.UseVisualStyleBackColor = true;
            this.SendInformationButton.Click += new System.EventHandler(this.SendInformationButton_Click);
            // 
            // LogoutButton
            // 
            this.LogoutButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.LogoutButton.AutoSize = true;
            this.LogoutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.LogoutButton.Location = new System.Drawing.Point(314, 209);
            this.LogoutButton.Name = "LogoutButton";
            this.LogoutButton.Size = new System.Drawing.Size(75, 23);
            this.LogoutButton.TabIndex = 8;
            this.LogoutButton.Text = "Logout";
            this.LogoutButton.UseVisualStyleBackColor = true;
            this.LogoutButton.Click += new System.EventHandler(this.LogoutButton_Click);
            // 
            // AboutPopup
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(482, 244);
            this.Controls.Add(this.LogoutButton);
            this.Controls.Add(this.SendInformationButton);
            this.Controls.Add(this.OpenLog);
            this.Controls.Add(this.ConnectToDropdown);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.LabelMore);
            this.Controls.Add(this.LabelInfo);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AboutPopup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AboutPopup";
            this.Load += new System.EventHandler(this.AboutPopup_Load);
            ((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
