/*
 * Collects a name, an email and a phone number for the caller, which reads them through IRegister
 * once ShowDialog returns OK. OK runs the checks in a fixed order and shows only the first failing
 * message, leaving the dialog open. Enter runs the same checks through AcceptButton, and Escape
 * acts as Cancel.
 */
using System;
using System.Windows.Forms;
using Helpers;

namespace Forms_Nimble
{
    /// <summary>
    /// Registration details. OK closes it only when the name is given and the email and phone
    /// number pass Validator; otherwise the reason shows under the boxes. License Transfer closes it
    /// with Abort and Cancel with Cancel, for the caller to act on.
    /// </summary>
    public class Register : Form, IRegister
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.Button _btnLicenseTransfer;
        private System.Windows.Forms.Button _btnCancel;
        internal System.Windows.Forms.TextBox _txtName;
        internal System.Windows.Forms.TextBox _txtEmail;
        internal System.Windows.Forms.TextBox _txtPhoneNumber;
        internal System.Windows.Forms.Label _lblError;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;

        public Register()
        {
            InitializeComponent();
        }

        private void OnOk_Click(object sender, EventArgs e)
        {
            // The name only has to be non-blank; the email and phone are trimmed just for the
            // checks.
            if (string.IsNullOrWhiteSpace(_txtName.Text))
                _lblError.Text = "Please enter your name.";
            else if (!Validator.IsValidEmail(_txtEmail.Text.Trim()))
                _lblError.Text = "Please enter a valid email.";
            else if (!Validator.IsPhoneNumber(_txtPhoneNumber.Text.Trim()))
                _lblError.Text = "Please enter a valid phone number.";
            else
                DialogResult = DialogResult.OK;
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
            this._btnOk = new System.Windows.Forms.Button();
            this._btnLicenseTransfer = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._txtName = new System.Windows.Forms.TextBox();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._txtPhoneNumber = new System.Windows.Forms.TextBox();
            this._lblError = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(57, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Name";
            // 
            // _txtName
            // 
            this._txtName.Location = new System.Drawing.Point(98, 12);
            this._txtName.Name = "_txtName";
            this._txtName.Size = new System.Drawing.Size(194, 20);
            this._txtName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(57, 41);
            this.label2.Name = "label2";
            this.label2.Text = "Email";
            // 
            // _txtEmail
            // 
            this._txtEmail.Location = new System.Drawing.Point(98, 38);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(194, 20);
            this._txtEmail.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 67);
            this.label3.Name = "label3";
            this.label3.Text = "Phone Number";
            // 
            // _txtPhoneNumber
            // 
            this._txtPhoneNumber.Location = new System.Drawing.Point(98, 64);
            this._txtPhoneNumber.Name = "_txtPhoneNumber";
            this._txtPhoneNumber.Size = new System.Drawing.Size(194, 20);
            this._txtPhoneNumber.TabIndex = 2;
            // 
            // _lblError
            // 
            this._lblError.ForeColor = System.Drawing.Color.Firebrick;
            this._lblError.Location = new System.Drawing.Point(14, 92);
            this._lblError.Name = "_lblError";
            this._lblError.Size = new System.Drawing.Size(278, 30);
            // 
            // _btnLicenseTransfer
            // 
            this._btnLicenseTransfer.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this._btnLicenseTransfer.Location = new System.Drawing.Point(12, 130);
            this._btnLicenseTransfer.Name = "_btnLicenseTransfer";
            this._btnLicenseTransfer.Size = new System.Drawing.Size(111, 23);
            this._btnLicenseTransfer.TabIndex = 5;
            this._btnLicenseTransfer.Text = "License Transfer";
            this._btnLicenseTransfer.UseVisualStyleBackColor = true;
            // 
            // _btnOk
            // 
            this._btnOk.Location = new System.Drawing.Point(136, 130);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 3;
            this._btnOk.Text = "OK";
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this.OnOk_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(217, 130);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 4;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // Register
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(306, 165);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._txtPhoneNumber);
            this.Controls.Add(this._lblError);
            this.Controls.Add(this._btnLicenseTransfer);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Register";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NimbleExcel Register";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// These boxes hand back the raw, untrimmed text, so the caller gets what the user typed
        /// rather than the trimmed values that were checked.
        /// </summary>
        TextBox IRegister.txtName => _txtName;

        TextBox IRegister.txtEmail => _txtEmail;

        TextBox IRegister.txtPhoneNumber => _txtPhoneNumber;

        DialogResult IRegister.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
