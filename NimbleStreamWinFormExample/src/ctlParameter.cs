/*
 * Binds one Parameter to a label and text box, showing its name, its default text and its
 * description as a tooltip on both. Check parses the trimmed text into the parameter's Type and
 * writes it to Value.Current. When parsing fails, it shows a message box, pops the tooltip and
 * selects the text for re-entry. Only the constructor taking a Parameter sets Value; Check
 * dereferences Value, so it needs that constructor.
 */
using NimbleStreamWinFormExample.FuncObjects;
using syraVik.DataStream;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace NimbleStreamWinFormExample
{
    /// <summary>
    /// A control for editing and validating a function's parameter
    /// </summary>
    public partial class ctlParameter : UserControl
    {
        /// <summary>
        /// Parameter 
        /// </summary>
        public Parameter Value { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ctlParameter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="value">Parameter</param>
        public ctlParameter(Parameter value)
            : this()
        {
            Value = value;

            _ttip.SetToolTip(this.lblName, value.Description);
            _ttip.SetToolTip(this.txtValue, value.Description);

            this.txtValue.Text = value.Default;
            this.lblName.Text = value.Name;
        }

        /// <summary>
        /// Parameter validation (shows the error on fail)
        /// </summary>
        /// <returns>True if data is correct</returns>
        public bool Check()
        {
            bool result = true;

            // Value.Current is overwritten even when parsing fails, so callers should read it only
            // after Check returns true.
            if (!SetParamValue())
            {
                result = false;
                ShowErrorMessage();
                _ttip.Show(Value.Description, this.txtValue);
                this.txtValue.Focus();
                this.txtValue.SelectAll();
            }

            return result;
        }

        /// <summary>
        /// Sets the parameter's value from the text box's string type value
        /// </summary>
        /// <returns>True if data previously was normalized to the parameter's type</returns>
        private bool SetParamValue()
        {
            bool result = false;
            string val = this.txtValue.Text.Trim();

            // Optional blank text always passes and stores a type default: empty string for
            // string, otherwise Activator.CreateInstance, which yields 0 for int, false for bool
            // and null for DateTime?.
            if ((Value.Optional) && (String.IsNullOrEmpty(val)))
            {

                if (Value.Type == typeof(string))
                    Value.Current = string.Empty;
                else
                    Value.Current = Activator.CreateInstance(Value.Type);

                result = true;
            }
            else
            {
                // These are independent ifs; a Type matching none of them leaves result false, so
                // Check fails for unsupported types. A required string fails only when its trimmed
                // text is empty.
                if (Value.Type == typeof(string))
                {
                    Value.Current = val;
                    result = val.Length > 0;
                }

                if (Value.Type == typeof(int))
                {
                    int tmp = 0;
                    // On failure TryParse leaves tmp at 0, so Current becomes 0 even though result
                    // is false; double parsing follows the current culture's number format.
                    result = int.TryParse(val, out tmp);
                    Value.Current = tmp;
                }

                if (Value.Type == typeof(double))
                {
                    double tmp = 0;
                    result = double.TryParse(val, out tmp);
                    Value.Current = tmp;
                }

                if (Value.Type == typeof(bool))
                {
                    bool tmp = false;
                    result = bool.TryParse(val, out tmp);
                    Value.Current = tmp;
                }

                if (Value.Type == typeof(DateTime?))
                {
                    DateTime? tmpNullable = null;
                    DateTime tmp = DateTime.MinValue;
                    // Only the exact pattern of two-digit month, day, four-digit year and 24-hour
                    // time with seconds, separated by dashes, parses; on failure Current is set to
                    // null.
                    result = DateTime.TryParseExact(val, "MM-dd-yyyy HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out tmp);

                    if (result)
                        tmpNullable = tmp;

                    Value.Current = tmpNullable;
                }

                if (Value.Type == typeof(DateTime))
                {
                    DateTime tmp = DateTime.MinValue;
                    result = DateTime.TryParseExact(val, "MM-dd-yyyy HH:mm:ss", 
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out tmp);

                    // On failure tmp is DateTime.MinValue, which is what Current receives.
                    Value.Current = tmp;
                }

                if (Value.Type == typeof(HistoryType))
                {
                    HistoryType tmp;
                    // Enum.TryParse accepts a member name (case-sensitive) or any integer string,
                    // so "99" succeeds even if no member has that value.
                    result = Enum.TryParse<HistoryType>(val, out tmp);
                    Value.Current = tmp;
                }

                if (Value.Type == typeof(PeriodicityType))
                {
                    PeriodicityType tmp;
                    result = Enum.TryParse<PeriodicityType>(val, out tmp);
                    Value.Current = tmp;
                }
            }

            return result;
        }

        /// <summary>
        /// Shows validation error message
        /// </summary>
        private void ShowErrorMessage()
        {
            string message = string.Empty;

            // Only required parameters get the emptiness line; every message then lists the type,
            // the default text and the description.
            if (!Value.Optional)
                message = "Parameter can't be empty\r\n";

            message += String.Format("Parameter type is {0}, suitable value is '{1}'\r\n\r\n{2}",
                Value.Type, Value.Default, Value.Description);

            MessageBox.Show(message);
        }
    }
}
