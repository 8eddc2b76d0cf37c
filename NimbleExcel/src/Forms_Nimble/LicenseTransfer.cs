/*
 * Prefills the email and keeps the client and licence for a deactivation request that starts when
 * the user clicks Transfer. The answer arrives separately through ProcessAnswer and may come from
 * another thread, so it is moved onto the form's thread before any control is touched. Only the
 * success answer ends the dialog; any other text stays in the answer box and the form stays open
 * for another try. Callers show the form modally through ILicenseTransfer and read OK for a
 * finished transfer or Cancel from Close or Escape.
 */
using System;
using System.Windows.Forms;
using Helpers;
using nimbleStreamClient;

namespace Forms_Nimble
{
    /// <summary>
    /// Sends a deactivation of this application for the email and shows the server's answer. The
    /// success answer opens LicenseTransferComplete and then closes this form with OK.
    /// </summary>
    public class LicenseTransfer : Form, ILicenseTransfer
    {
        private readonly Client _client;
        /// <summary>
        /// Only AppName is read from this, and it names the application whose deactivation is
        /// requested.
        /// </summary>
        private readonly LicenseInfo _license;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _btnTransfer;
        private System.Windows.Forms.Button _btnClose;
        internal System.Windows.Forms.TextBox _txtEmail;
        internal System.Windows.Forms.TextBox _txtAnswer;
        private System.Windows.Forms.Label label1;

        public LicenseTransfer(Client client, string email, LicenseInfo license)
        {
            InitializeComponent();

            _client = client;
            _license = license;
            // This only fills the box; the user may edit it, and the text in the box is what
            // Transfer sends.
            _txtEmail.Text = email;
        }

        /// <summary>
        /// Callable from the client's thread; the answer is shown on the form's own thread.
        /// </summary>
        public void ProcessAnswer(string message)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so the calling thread is not
                // blocked; the queued call re-enters with InvokeRequired false.
                BeginInvoke(new MethodInvoker(() => ProcessAnswer(message)));
                return;
            }

            _txtAnswer.Text = message;
            // This is an exact ordinal string match, so an answer with other wording or extra
            // whitespace counts as not successful.
            if (message == ApiMessages.DeactivateSuccessMessage)
            {
                using (var complete = UiHelper.GetLicenseTransferCompletedForm())
                {
                    complete.ShowDialog();
                }

                // This runs only after the completion dialog is closed, so the caller gets OK only
                // once the user has acknowledged it; on a modal form, setting this also closes it.
                DialogResult = DialogResult.OK;
            }
        }

        private void OnTransfer_Click(object sender, EventArgs e)
        {
            // The trimmed text is checked and sent, but the box keeps what the user typed.
            var email = _txtEmail.Text.Trim();
            if (!Validator.IsValidEmail(email))
            {
                _txtAnswer.Text = "Please enter a valid email.";
                return;
            }

            // This text stays until ProcessAnswer replaces it with the server's answer.
            _txtAnswer.Text = "Sending ...";
            _client.DeactivateApplication(email, _license.AppName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._btnTransfer = new System.Windows.Forms.Button();
            this._btnClose = new System.Windows.Forms.Button();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._txtAnswer = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(57, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Email";
            // 
            // _txtEmail
            // 
            this._txtEmail.Location = new System.Drawing.Point(98, 12);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(194, 20);
            this._txtEmail.TabIndex = 0;
            // 
            // _txtAnswer
            // 
            this._txtAnswer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._txtAnswer.Location = new System.Drawing.Point(12, 42);
            this._txtAnswer.Multiline = true;
            this._txtAnswer.Name = "_txtAnswer";
            this._txtAnswer.ReadOnly = true;
            this._txtAnswer.Size = new System.Drawing.Size(280, 45);
            this._txtAnswer.TabIndex = 3;
            // 
            // _btnTransfer
            // 
            this._btnTransfer.Location = new System.Drawing.Point(136, 95);
            this._btnTransfer.Name = "_btnTransfer";
            this._btnTransfer.Size = new System.Drawing.Size(75, 23);
            this._btnTransfer.TabIndex = 1;
            this._btnTransfer.Text = "Transfer";
            this._btnTransfer.UseVisualStyleBackColor = true;
            this._btnTransfer.Click += new System.EventHandler(this.OnTransfer_Click);
            // 
            // _btnClose
            // 
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnClose.Location = new System.Drawing.Point(217, 95);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 2;
            this._btnClose.Text = "Close";
            this._btnClose.UseVisualStyleBackColor = true;
            // 
            // LicenseTransfer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnClose;
            this.ClientSize = new System.Drawing.Size(306, 130);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this._txtAnswer);
            this.Controls.Add(this._btnTransfer);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseTransfer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NimbleExcel License Transfer";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        DialogResult ILicenseTransfer.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
