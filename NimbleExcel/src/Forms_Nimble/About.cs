/*
 * A fixed, always-on-top dialog that shows the user's license details in text boxes: the
 * constructor builds the controls, then copies name, email, phone, expiry and a value from
 * GetHiddenAppId into them. It has no event handlers, so the caller reads the outcome from the
 * button that closed it.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Forms_Nimble
{
    public class About : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _btnLicenseTransfer;
        private System.Windows.Forms.Button _btnClose;
        internal System.Windows.Forms.TextBox _txtPhoneNumber;
        private System.Windows.Forms.Label label3;
        internal System.Windows.Forms.TextBox _txtEmail;
        private System.Windows.Forms.Label label2;
        internal System.Windows.Forms.TextBox _txtName;
        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TextBox _txtExpire;
        private System.Windows.Forms.Label label4;
        internal System.Windows.Forms.TextBox _txtAppId;
        private System.Windows.Forms.Label label5;

        // ReSharper disable once SuggestBaseTypeForParameter
        public About(Helpers.LicenseInfo license)
        {
            // The text boxes exist only after InitializeComponent runs, so it must come before any
            // field is filled.
            InitializeComponent();

            _txtAppId.Text = Helpers.LicenseInfo.GetHiddenAppId(license.AppId);
            _txtName.Text = license.UserName;
            _txtEmail.Text = license.UserEmail;
            _txtPhoneNumber.Text = license.Phone;
            _txtExpire.Text = license.LicenseExpiration.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// License Transfer closes a modal ShowDialog with DialogResult.Abort and Close with
        /// Cancel, so callers tell them apart by that result.
        /// </summary>
        private void InitializeComponent()
        {
            this._btnLicenseTransfer = new System.Windows.Forms.Button();
            this._btnClose = new System.Windows.Forms.Button();
            this._txtPhoneNumber = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._txtName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._txtExpire = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this._txtAppId = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _btnLicenseTransfer
            // 
            this._btnLicenseTransfer.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this._btnLicenseTransfer.Location = new System.Drawing.Point(12, 159);
            this._btnLicenseTransfer.Name = "_btnLicenseTransfer";
            this._btnLicenseTransfer.Size = new System.Drawing.Size(111, 23);
            this._btnLicenseTransfer.TabIndex = 4;
            this._btnLicenseTransfer.Text = "License Transfer";
            this._btnLicenseTransfer.UseVisualStyleBackColor = true;
            // 
            // _btnClose
            // 
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnClose.Location = new System.Drawing.Point(217, 159);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 3;
            this._btnClose.Text = "Close";
            this._btnClose.UseVisualStyleBackColor = true;
            // 
            // _txtPhoneNumber
            // 
            this._txtPhoneNumber.Location = new System.Drawing.Point(98, 64);
            this._txtPhoneNumber.Name = "_txtPhoneNumber";
            this._txtPhoneNumber.Size = new System.Drawing.Size(194, 20);
            this._txtPhoneNumber.TabIndex = 14;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 67);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Phone Number";
            // 
            // _txtEmail
            // 
            this._txtEmail.Location = new System.Drawing.Point(98, 38);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(194, 20);
            this._txtEmail.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(57, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Email";
            // 
            // _txtName
            // 
            this._txtName.Location = new System.Drawing.Point(98, 12);
            this._txtName.Name = "_txtName";
            this._txtName.Size = new System.Drawing.Size(194, 20);
            this._txtName.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(57, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Name";
            // 
            // _txtExpire
            // 
            this._txtExpire.Location = new System.Drawing.Point(98, 90);
            this._txtExpire.Name = "_txtExpire";
            this._txtExpire.Size = new System.Drawing.Size(194, 20);
            this._txtExpire.TabIndex = 16;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(53, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(36, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Expire";
            // 
            // _txtAppId
            // 
            this._txtAppId.Location = new System.Drawing.Point(98, 117);
            this._txtAppId.Name = "_txtAppId";
            this._txtAppId.Size = new System.Drawing.Size(194, 20);
            this._txtAppId.TabIndex = 18;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(49, 121);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(40, 13);
            this.label5.TabIndex = 17;
            this.label5.Text = "App ID";
            // 
            // About
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(306, 194);
            this.Controls.Add(this._txtAppId);
            this.Controls.Add(this.label5);
            this.Controls.Add(this._txtExpire);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._txtPhoneNumber);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._txtName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._btnLicenseTransfer);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NimbleExcel About";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
