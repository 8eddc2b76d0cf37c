using System.Linq;
using System.Windows.Forms;
using Forms_Nimble;
using Xunit;

namespace NimbleStream.Tests
{
    /// <summary>
    /// The licence flow against the stand-in licence server, which always refuses.
    /// </summary>
    [Collection(AddIn.Collection)]
    public class LicenceTests
    {
        /// <summary>
        /// Finds the button by its private field name and clicks it on the form's thread through
        /// Ui.OnForm; the 0 only gives the call a value to return.
        /// </summary>
        private static void Click(Form form, string button)
        {
            Ui.OnForm(form, () => { ((Button)Ui.Field(form, button)).PerformClick(); return 0; });
        }

        /// <summary>
        /// The text is set on the form's thread, as the box's own events would expect from a user
        /// typing.
        /// </summary>
        private static void Type(Form form, string box, string text)
        {
            Ui.OnForm(form, () => ((TextBox)Ui.Field(form, box)).Text = text);
        }

        private static string Text(Control form, string control)
        {
            return ((Control)Ui.Field(form, control)).Text;
        }

        /// <summary>
        /// Waits until the form is closed and gone, so that the next flow starts alone.
        /// </summary>
        private static void Closed(Form form)
        {
            Assert.True(Ui.WaitFor(() => new[] { form.IsDisposed || !form.Visible }, d => d[0])[0], form.Text + " stayed open");
        }

        [Fact]
        public void RefusedAccessOpensRegistration()
        {
            var client = AddIn.Client;
            var registers = Ui.OpenForms<Register>();
            AddIn.Set(client, "_initialized", false);

            AddIn.Call(client, "Connect");
            var register = Ui.WaitForForm<Register>(f => f.Visible, registers);
            var title = register?.Text;
            if (register != null)
            {
                Ui.OnForm(register, () => register.DialogResult = DialogResult.Cancel);
                Closed(register);
            }
            // The flag and the connection are restored before the assertion, so a failure here
            // still leaves the shared client signed in for later tests.
            AddIn.Set(client, "_initialized", true);
            AddIn.Connect();

            Assert.Equal("NimbleExcel Register", title);
        }

        [Fact]
        public void RegistrationChecksItsBoxesSendsAndShowsTheAnswer()
        {
            var registers = Ui.OpenForms<Register>();
            AddIn.Call(AddIn.Client, "RegisterApplicaiton");
            var register = Ui.WaitForForm<Register>(f => f.Visible, registers);

            // The submits step through the checks in order: no name, an email with no at sign, a
            // phone number containing a letter, and finally valid boxes that go to the server.
            Click(register, "_btnOk");
            var noName = Text(register, "_lblError");
            Type(register, "_txtName", "Asha Rao");
            Type(register, "_txtEmail", "asha.example.com");
            Click(register, "_btnOk");
            var badEmail = Text(register, "_lblError");
            Type(register, "_txtEmail", "asha@example.com");
            Type(register, "_txtPhoneNumber", "+91 98x");
            Click(register, "_btnOk");
            var badPhone = Text(register, "_lblError");
            Type(register, "_txtPhoneNumber", "+91 98450 12345");
            Click(register, "_btnOk");
            // The server's refusal comes back as a message box, which must be answered before the
            // register window can close.
            var answer = Ui.WaitForMessageBox("Registration refused");
            Ui.OnForm(answer, () => answer.DialogResult = DialogResult.OK);
            Closed(register);
            Closed(answer);

            Assert.Equal("Please enter your name.", noName);
            Assert.Equal("Please enter a valid email.", badEmail);
            Assert.Equal("Please enter a valid phone number.", badPhone);
            Assert.Equal("Registration refused: no licence can be issued for this application.", Ui.MessageText(answer));
        }

        [Fact]
        public void LicenseTransferSendsTheDeactivationAndShowsTheAnswer()
        {
            var registers = Ui.OpenForms<Register>();
            var transfers = Ui.OpenForms<LicenseTransfer>();
            AddIn.Call(AddIn.Client, "RegisterApplicaiton");
            var register = Ui.WaitForForm<Register>(f => f.Visible, registers);

            Click(register, "_btnLicenseTransfer");
            var transfer = Ui.WaitForForm<LicenseTransfer>(f => f.Visible, transfers);
            Type(transfer, "_txtEmail", "not an email");
            // An invalid email is answered in the window's own answer box without a request being
            // sent; the valid one that follows is awaited until the server's reply replaces that
            // text.
            Click(transfer, "_btnTransfer");
            var refusedEmail = Text(transfer, "_txtAnswer");
            Type(transfer, "_txtEmail", "asha@example.com");
            Click(transfer, "_btnTransfer");
            var answer = Ui.WaitFor(() => new[] { Text(transfer, "_txtAnswer") }, t => t[0].StartsWith("Deactivation"))[0];
            transfer.BeginInvoke(new MethodInvoker(() => transfer.ProcessAnswer("Please check your email box or wait for SMS with deactivation links.")));
            var complete = Ui.WaitForForm<LicenseTransferComplete>(f => true);
            Ui.OnForm(complete, () => complete.DialogResult = DialogResult.OK);
            Closed(complete);
            Closed(transfer);

            Assert.Equal("Please enter a valid email.", refusedEmail);
            Assert.Equal("Deactivation refused: no licence was found for this email.", answer);
        }

        [Fact]
        public void AboutShowsTheLicenceAndItsTransferButtonOpensTheTransfer()
        {
            var before = Ui.OpenForms<LicenseTransfer>();
            // Setting the licence email makes the transfer window opened from About start with
            // that address.
            AddIn.License(AddIn.Client).UserEmail = "asha@example.com";

            var cell = AddIn.Cell();
            var shown = AddIn.Excel.Enter(cell, "=Nimble_About()");
            var about = Ui.WaitForForm<About>(f => f.Visible);
            var appId = Text(about, "_txtAppId");
            Click(about, "_btnLicenseTransfer");
            var transfer = Ui.WaitForForm<LicenseTransfer>(f => f.Visible, before);
            var email = Text(transfer, "_txtEmail");
            Ui.OnForm(transfer, () => transfer.DialogResult = DialogResult.Cancel);
            Closed(transfer);
            Closed(about);

            Assert.Equal("OK", shown);
            Assert.Contains("-XXXX-", appId);
            Assert.Equal("asha@example.com", email);
        }

        [Fact]
        public void DiagnosticWindowShowsConnectingThenConnected()
        {
            var license = AddIn.License(AddIn.Client);
            var endPoint = license.EndPoint;
            // The next message opens a new window once the last one is closed and disposed.
            Ui.WaitFor(() => new[] { AddIn.Get(AddIn.Client, "_diagnosticDialog") as Form }, d => d[0] == null || d[0].IsDisposed);

            // Pointing the licence at a free port makes the window show the connecting text.
            // Restoring the endpoint and reconnecting then updates that same window to
            // "Connected!".
            license.EndPoint = "127.0.0.1:" + StandInServer.FreePort();
            AddIn.Call(AddIn.Client, "Connect");
            var window = Ui.WaitForForm<DiagnosticMessage>(f => f.Visible);
            // A missing window gives null text, so the assertions fail with a message rather than
            // an exception.
            var connecting = window == null ? null : Text(window, "_txtInfo");
            license.EndPoint = endPoint;
            AddIn.Connect();
            var connected = Ui.WaitFor(() => new[] { window == null ? null : Text(window, "_txtInfo") }, t => t[0] == "Connected!")[0];

            Assert.Equal("Connecting ...", connecting);
            Assert.Equal("Connected!", connected);
        }
    }
}
