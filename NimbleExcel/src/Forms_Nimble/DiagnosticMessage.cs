/*
 * Shows a message in a small, top-most, read-only window that closes itself. One WinForms timer
 * drives the close: OnLoad starts it, SetMessage restarts it with new text, and both the tick and
 * the Close button stop it before closing. Text set before the window has a handle is kept, and
 * the countdown starts once the form loads.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Helpers;

namespace Forms_Nimble
{
    /// <summary>
    /// Closes itself 3000 ms (3 s) after loading or after the latest SetMessage.
    /// </summary>
    public class DiagnosticMessage : Form, IDiagnosticMessage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.TextBox _txtInfo;
        /// <summary>
        /// Created inside components, so Dispose releases it along with the form.
        /// </summary>
        private System.Windows.Forms.Timer _tmrPending;

        /// <summary>
        /// The countdown does not begin here; it starts on Load.
        /// </summary>
        public DiagnosticMessage(string message)
        {
            InitializeComponent();

            _txtInfo.Text = message;
        }

        /// <summary>
        /// Callable from any thread. BeginInvoke queues the update and returns without waiting.
        /// Calls made while or after the form is disposed are ignored.
        /// </summary>
        public void SetMessage(string value)
        {
            if (!Disposing && !IsDisposed)
            {
                if(InvokeRequired)
                {
                    // The queued call runs SetMessage again on the UI thread, where the disposed
                    // and handle checks are repeated.
                    BeginInvoke(new MethodInvoker(() => SetMessage(value)));
                    return;
                }

                // A window not shown yet only takes the text; OnLoad starts its timer.
                if (!IsHandleCreated)
                {
                    _txtInfo.Text = value;
                    return;
                }

                // Stopping before restarting gives each new message the full 3 s.
                _tmrPending.Stop();

                _txtInfo.Text = value;

                _tmrPending.Interval = 3000;
                _tmrPending.Start();
            }
        }

        private void OnClose_Click(object sender, EventArgs e)
        {
            // Stopping first keeps a later tick from calling Close again.
            _tmrPending.Stop();
            Close();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            _tmrPending.Interval = 3000;
            _tmrPending.Start();
        }

        private void OnPendingTick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire only once.
            _tmrPending.Stop();
            Close();
        }

        /// <summary>
        /// components holds only the timer; the button and text box are disposed as child controls
        /// by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._btnClose = new System.Windows.Forms.Button();
            this._txtInfo = new System.Windows.Forms.TextBox();
            this._tmrPending = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _btnClose
            // 
            this._btnClose.Location = new System.Drawing.Point(118, 63);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 0;
            this._btnClose.Text = "Close";
            this._btnClose.UseVisualStyleBackColor = true;
            this._btnClose.Click += new System.EventHandler(this.OnClose_Click);
            // 
            // _txtInfo
            // 
            this._txtInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._txtInfo.Location = new System.Drawing.Point(12, 12);
            this._txtInfo.Multiline = true;
            this._txtInfo.Name = "_txtInfo";
            this._txtInfo.ReadOnly = true;
            this._txtInfo.Size = new System.Drawing.Size(292, 45);
            this._txtInfo.TabIndex = 1;
            // 
            // _tmrPending
            // 
            this._tmrPending.Tick += new System.EventHandler(this.OnPendingTick);
            // 
            // DiagnosticMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 96);
            this.Controls.Add(this._txtInfo);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiagnosticMessage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NimbleExcel Info";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// These explicit members forward to the Form's own state.
        /// </summary>
        bool IDiagnosticMessage.IsDisposed => IsDisposed;

        bool IDiagnosticMessage.Disposing => Disposing;

        /// <summary>
        /// Shows the form modally; the call returns once the timer or the button closes it.
        /// </summary>
        DialogResult IDiagnosticMessage.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
