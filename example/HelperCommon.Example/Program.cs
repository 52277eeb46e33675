/*
 * Builds one right-to-left form with two drop-down lists bound to key/value lookups and a text box
 * for digits only, then runs it.
 */
using System;
using System.Windows.Forms;

namespace HelperCommon.Example
{
    /// <summary>
    /// One form: a payment-way combo read from XmlFiles, a year combo and a text box kept to digits.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "HelperCommon", RightToLeft = RightToLeft.Yes, Width = 320, Height = 180 };
            ComboBox payWay = new ComboBox { Left = 20, Top = 20, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            ComboBox years = new ComboBox { Left = 20, Top = 55, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            TextBox digits = new TextBox { Left = 20, Top = 90, Width = 260 };
            // A key is dropped when it is not a control key and CheckStringToInt returns true for
            // it, as for 'a' or '-' in the tests, so backspace still works.
            digits.KeyPress += (sender, e) => e.Handled = !char.IsControl(e.KeyChar) && Common.CheckStringToInt(e.KeyChar);
            form.Controls.AddRange(new Control[] { payWay, years, digits });

            Common.SetDataSource(payWay, Dictionaries.PayWay, "Key", "Value", null);
            // Years(year, 5) gives a "0" entry with an empty caption, then this year and the five
            // after it.
            Common.SetDataSource(years, Dictionaries.Years(DateTime.Today.Year, 5), "Key", "Value", null);
            Application.Run(form);
        }
    }
}
