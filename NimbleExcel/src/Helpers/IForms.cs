namespace Helpers
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The diagnostic window as NimbleClient uses it: shown, given newer messages while open, disposed once closed.
    /// </summary>
    public interface IDiagnosticMessage : IDisposable
    {
        bool IsDisposed { get; }

        bool Disposing { get; }

        DialogResult ShowDialog();

        void SetMessage(string value);
    }

    /// <summary>
    /// The registration dialog: OK once its boxes pass the checks, Abort for a licence transfer.
    /// </summary>
    public interface IRegister : IDisposable
    {
        TextBox txtName { get; }

        TextBox txtEmail { get; }

        TextBox txtPhoneNumber { get; }

        DialogResult ShowDialog();
    }

    /// <summary>
    /// The licence transfer dialog, which is handed the server's answer to its deactivation.
    /// </summary>
    public interface ILicenseTransfer : IDisposable
    {
        DialogResult ShowDialog();

        void ProcessAnswer(string message);
    }

    public interface ILicenseTransferComplete : IDisposable
    {
        DialogResult ShowDialog();
    }
}
