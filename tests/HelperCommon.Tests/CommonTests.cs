/*
 * Tests Common's form and text helpers by the values they give back: binding a combo box and its
 * autocomplete source, the check on one character, enum captions read through GetStringValue, the
 * CRM email body and the client IP.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace HelperCommon.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SetDataSourceBindsTheComboToTheList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "רגילה"), new KeyValuePair<int, string>(2, "דחופה")
            };
            using (Form form = new Form())
            {
                ComboBox cmb = new ComboBox();
                form.Controls.Add(cmb);
                AutoCompleteStringCollection source = new AutoCompleteStringCollection { "רגילה" };
                Common.SetDataSource(cmb, list, "Key", "Value", source);
                // Index 1 is the pair (2, "דחופה"), so a SelectedValue of 2 with that Text shows
                // that Key became the value member and Value the displayed text.
                cmb.SelectedIndex = 1;

                Assert.Equal(2, cmb.Items.Count);
                Assert.Equal(2, cmb.SelectedValue);
                Assert.Equal("דחופה", cmb.Text);
                Assert.Same(source, cmb.AutoCompleteCustomSource);

                // Anything but a collection leaves no custom source.
                Common.SetDataSource(cmb, list, "Key", "Value", "רגילה");
                Assert.Empty(cmb.AutoCompleteCustomSource);
            }
        }

        [Fact]
        public void CheckStringToIntRejectsAllButDigits()
        {
            // CheckStringToInt answers true for a character that is not a digit, so false here
            // means each digit passes.
            Assert.All("0123456789", c => Assert.False(Common.CheckStringToInt(c)));
            Assert.True(Common.CheckStringToInt('a'));
            Assert.True(Common.CheckStringToInt('-'));
        }

        [Fact]
        public void GetStringValueReadsTheCaptionOfEitherEnum()
        {
            Assert.Equal("תלונות", Common.GetStringValue(Common.AliasTablesCRM.CRM_TITLE_COMPLAINT));
            Assert.Equal("CRM_UsersCRM", Common.GetStringValue(Common.NameTablesCRM.CRM_USERS_CRM));
            // A value with no member, such as 99, throws NullReferenceException rather than giving
            // null or an empty string.
            Assert.Throws<NullReferenceException>(() => Common.GetStringValue((Common.NameTablesCRM)99));
        }

        [Fact]
        public void CrmEmailMessageNamesCustomerAndCompany()
        {
            string body = Common.GetCrmEmailMessage("דנה לוי", "חברת הדוגמה");

            Assert.StartsWith("<div dir='rtl'>", body);
            // The two spaces before the name are part of the expected text.
            Assert.Contains("בפרטי המנוי  דנה לוי<br/>", body);
            Assert.EndsWith("חברת הדוגמה</div>", body);
        }

        [Fact]
        public void ClientIPIsBlankOrAnIPv4Address()
        {
            string ip = Common.GetClientIP();

            IPAddress address;
            // Either a blank or an IPv4 address passes, and ip is the message shown if the
            // assertion fails.
            Assert.True(ip == "" || IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetwork, ip);
        }
    }
}
