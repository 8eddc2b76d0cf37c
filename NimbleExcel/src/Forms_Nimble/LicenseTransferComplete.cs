/*
 * Shows a modal notice whose label puts a fixed lead-in before
 * ApiMessages.DeactivateSuccessMessage, so its wording follows that constant. OK or Enter, through
 * AcceptButton, closes it with OK.
 */
using System.Windows.Forms;
using Helpers;

namespace Forms_Nimble
{
    /// <summary>
    /// Tells the user that the deactivation links are on their way; OK closes it.
    /// </summary>
    public class LicenseTransferComplete : Form, ILicenseTransferComplete
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.Label _lblInfo;

        public LicenseTransferComplete()
        {
            InitializeComponent();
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
            this._lblInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _lblInfo
            // 
            this._lblInfo.Location = new System.Drawing.Point(12, 12);
            this._lblInfo.Name = "_lblInfo";
            this._lblInfo.Size = new System.Drawing.Size(292, 45);
            this._lblInfo.Text = "License transfer started. " + ApiMessages.DeactivateSuccessMessage;
            // 
            // _btnOk
            // 
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.Location = new System.Drawing.Point(118, 63);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 0;
            this._btnOk.Text = "OK";
            this._btnOk.UseVisualStyleBackColor = true;
            // 
            // LicenseTransferComplete
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 96);
            this.Controls.Add(this._lblInfo);
            this.Controls.Add(this._btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseTransferComplete";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NimbleExcel License Transfer";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Lets a caller holding only ILicenseTransferComplete show the form modally.
        /// </summary>
        DialogResult ILicenseTransferComplete.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
