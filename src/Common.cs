/*
 * Shared helpers for a Windows Forms client: enum-to-text lookups through StringValueAttribute,
 * combo box binding, SMTP mail, an NTP time query, local IPv4 lookup and reading an Excel
 * worksheet into a DataTable. GetDistributionValues fills a list of addresses and
 * GetCrmEmailMessage builds an HTML body, which are the two inputs the SendEmail overloads take.
 * The public GetNetworkTime resolves a host name and passes an endpoint to the private overload,
 * which does the UDP exchange. LoadXLS gets its connection string from GetExcelConnectionString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace HelperCommon
{
    public static class Common
    {
        /// <summary>
        /// Labels read through GetStringValue. Members 3 to 6 use the same numbers as members of
        /// NameTablesCRM, while 21 to 23 have no counterpart there.
        /// </summary>
        public enum AliasTablesCRM
        {



            [StringValue("פניות מלקוח")]
            CRM_TITLE_REFERRAL = 21,
            [StringValue("תלונות")]
            CRM_TITLE_COMPLAINT = 22,
            [StringValue("סיבות בקשה לביטול שרות")]
            CRM_TITLE_CANCEL = 23,


            [StringValue("עדיפוית")]
            CRM_TITLE_PRIORITY = 3,
            [StringValue("סטטוסים")]
            CRM_TITLE_STATUS = 4,
            [StringValue("תוצאות שימור")]
            CRM_TITLE_CONVERSATION = 5,
            [StringValue("ערוץ קבלת פנייה")]
            CRM_TICKET_CHANNEL_RECEIVE = 6,
        }
        /// <summary>
        /// Each member's StringValue is a table name, returned verbatim by GetStringValue, so
        /// renaming a table means editing the attribute text, not the member.
        /// </summary>
        public enum NameTablesCRM
        {
            [StringValue("CRM_TicketTypes")]
            CRM_TICKET_TYPES = 1,
            [StringValue("CRM_TicketTitles")]
            CRM_TICKET_TITLES = 2,
           [StringValue("CRM_TicketPriorities")]
            CRM_TICKET_PRIORITIES = 3,
            [StringValue("CRM_TicketStatuses")]
            CRM_TICKET_STATUSES = 4,
            [StringValue("CRM_TicketConservationTitles")]
            CRM_TICKET_CONSERVATION_TITLES = 5,
            [StringValue("CRM_TicketChannelReceive")]
            CRM_TICKET_CHANNEL_RECEIVE = 6,
            [StringValue("CRM_UsersCRM")]
             CRM_USERS_CRM = 7,
            
        }
        /// <summary>
        /// Holds one fixed string per enum field. It is set only by the constructor and read by
        /// GetStringValue, which uses the first instance found on a field.
        /// </summary>
        public class StringValueAttribute : System.Attribute
        {
            private string _value;

            public StringValueAttribute(string value)
            {
                _value = value;
            }

            public string Value
            {
                get { return _value; }
            }
        }
       /// <summary>
       /// Binds a combo box to a list, with valueM naming the property behind SelectedValue and
       /// displayM naming the property whose text is shown.
       /// </summary>
       public static void SetDataSource(ComboBox cmb , IList dSource , string valueM ,string displayM,object autoCompleteSrc)
       {
           // Clearing the source first makes the control rebind even when dSource is the same list
           // instance as before, so changes made in that list appear.
           cmb.DataSource = null;
           cmb.DataSource = dSource;
           cmb.ValueMember = valueM;
           cmb.DisplayMember = displayM;
           // A null argument leaves the current autocomplete list alone. Any object that is not an
           // AutoCompleteStringCollection becomes null through the 'as' cast and clears it.
           if (autoCompleteSrc != null)
           {
               cmb.AutoCompleteCustomSource = autoCompleteSrc as AutoCompleteStringCollection;
           }
       }


        /// <summary>
        /// Returns true when the character is not one of '0' to '9', and false when it is a digit:
        /// '7' gives false, 'a' gives true.
        /// </summary>
        public static bool CheckStringToInt(char str)
        {
            List<char> lst = new List<char> { '0','1','2','3','4','5','6','7','8','9' };
            int found = lst.Count(p => p == str);
            if (found == 0)
            {
                return true;
            }
            return false;
        }


       /// <summary>
       /// Asks the named NTP server, on NTP's port 123, for its time through the query below.
       /// </summary>
       public static DateTime GetNetworkTime(string ntpServer)
       {
           // Only an IPv4 address is taken, because the overload below opens an InterNetwork
           // socket. If the name resolves to no IPv4 address, First throws
           // InvalidOperationException.
           return GetNetworkTime(new IPEndPoint(Dns.GetHostAddresses(ntpServer).First(a => a.AddressFamily == AddressFamily.InterNetwork), 123));
       }
        public static void GetDistributionValues(List<string> emailAddresses, int customerID, string connectionString)
        {
            string emailValue;
            SqlProviders sq = new SqlProviders();
            sq.RawConnectionString = connectionString;
            ListDictionary lis = new ListDictionary();
            lis.Add("@CustomerID", customerID);
            DataTable dt = sq.LoadFromSqlDataTable("sp_get_customer_distrubtion_emails", lis);
            foreach (DataRow dataRow in dt.Rows)
            {
                // Only the first column is read. Values are trimmed, empty results are skipped,
                // and duplicates are kept.
                emailValue = dataRow[0].ToString().Trim();
                if (!string.IsNullOrEmpty(emailValue))
                {
                    emailAddresses.Add(emailValue);
                }
            }
        }

        /// <summary>
        /// Builds a right-to-left HTML fragment that inserts both names as given, with line breaks
        /// between greeting, notice and signature. It suits SendEmail, which marks every body as
        /// HTML.
        /// </summary>
        public static string GetCrmEmailMessage(string current_customer_name, string company_name)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div dir='rtl'>");
            sb.Append(" לקוח יקר, ");
            sb.Append("<br/>");
            sb.Append("<br/>");
            sb.Append("לידיעתך,בוצע שינוי בפרטי המנוי  ");
            sb.Append(current_customer_name);
            sb.Append("<br/>");
            sb.Append("<br/>");
            sb.Append(" בברכה שירות לקוחות ");
            sb.Append(company_name);
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Sends one HTML message to every non-blank address. It logs in as emailUser and also uses
        /// emailUser as the sender, with emailDescription as the display name. Any failure,
        /// including a malformed address, reaches the caller.
        /// </summary>
        public static bool SendEmail(List<string> emailAddresses, string subject, string body, string emailUser, string emailPassword, string emailDescription, int? verificationCodeSMTPPort, string verificationCodeSMTPHost, bool? verificationCodeEnableSsl)
        {
            MailMessage mail = null;
            SmtpClient SmtpServer = null;
            try
            {
                mail = new MailMessage();
                SmtpServer = new SmtpClient();
                mail.From = new MailAddress(emailUser, emailDescription);

                foreach (string item in emailAddresses)
                {
                    // Blank and whitespace-only entries are skipped, but a malformed address still
                    // throws from MailAddress.
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        mail.To.Add(new MailAddress(item));
                    }
                }
                mail.Subject = subject;
                mail.Body = body;
                mail.IsBodyHtml = true;
                // Port and EnableSsl keep SmtpClient's defaults when their arguments are null. The
                // host is always assigned.
                if (verificationCodeSMTPPort.HasValue)
                {
                    SmtpServer.Port = verificationCodeSMTPPort.Value;
                }
                SmtpServer.Host = verificationCodeSMTPHost;
                if (verificationCodeEnableSsl.HasValue)
                {
                    SmtpServer.EnableSsl = verificationCodeEnableSsl.Value;
                }

                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new NetworkCredential(emailUser, emailPassword);
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                // With no recipients, Send is skipped and the method still returns true.
                if (mail.To.Count > 0)
                    SmtpServer.Send(mail);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disposing the client ends its SMTP connection; the message releases its streams.
                if (SmtpServer != null) SmtpServer.Dispose();
                if (mail != null) mail.Dispose();
            }
        }

        /// <summary>
        /// Same flow as the overload above, except that the From address comes from emailAddress.
        /// The login account (emailUser) and the visible sender can therefore differ.
        /// </summary>
        public static bool SendEmail(List<string> emailAddresses, string subject, string body, string emailUser, string emailPassword, string emailDescription, string emailAddress, int? verificationCodeSMTPPort, string verificationCodeSMTPHost, bool? verificationCodeEnableSsl)
        {
            MailMessage mail = null;
            SmtpClient SmtpServer = null;
            try
            {
                mail = new MailMessage();
                SmtpServer = new SmtpClient();
                mail.From = new MailAddress(emailAddress, emailDescription);

                foreach (string item in emailAddresses)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        mail.To.Add(new MailAddress(item));
                    }
                }
                mail.Subject = subject;
                mail.Body = body;
                mail.IsBodyHtml = true;
                if (verificationCodeSMTPPort.HasValue)
                {
                    SmtpServer.Port = verificationCodeSMTPPort.Value;
                }
                SmtpServer.Host = verificationCodeSMTPHost;
                if (verificationCodeEnableSsl.HasValue)
                {
                    SmtpServer.EnableSsl = verificationCodeEnableSsl.Value;
                }

                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new NetworkCredential(emailUser, emailPassword);
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                if (mail.To.Count > 0)
                    SmtpServer.Send(mail);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disposing the client ends its SMTP connection; the message releases its streams.
                if (SmtpServer != null) SmtpServer.Dispose();
                if (mail != null) mail.Dispose();
            }
        }



        /// <summary>
        /// Sends one client-mode NTP request over UDP and turns the server's transmit timestamp
        /// into local time.
        /// </summary>
        static DateTime GetNetworkTime(IPEndPoint ep)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            s.Connect(ep);



            // An NTP packet is 48 bytes. The reply is received into the same buffer, overwriting
            // the request.
            byte[] ntpData = new byte[48];
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)
            for (int i = 1; i < 48; i++) ntpData[i] = 0;

            s.Send(ntpData);
            s.Receive(ntpData);

            // Bytes 40 to 47 of the reply hold the transmit timestamp: four big-endian bytes of
            // whole seconds since the NTP epoch, then four bytes of binary fraction.
            const byte offsetTransmitTime = 40;
            ulong intpart = 0;
            ulong fractpart = 0;

            // Each loop reads a big-endian 32-bit number; the bytes 00 00 01 00 give 256.
            for (int i = 0; i <= 3; i++) intpart = 256 * intpart + ntpData[offsetTransmitTime + i];
            for (int i = 4; i <= 7; i++) fractpart = 256 * fractpart + ntpData[offsetTransmitTime + i];

            // Seconds become milliseconds, and the fraction is scaled by 1000/2^32. For intpart 10
            // and fractpart 0x80000000 this gives 10000 + 500 = 10500 ms. Integer division drops
            // anything below a millisecond.
            ulong milliseconds = (intpart * 1000 + (fractpart * 1000) / 0x100000000L);

            s.Close();

            TimeSpan timeSpan = TimeSpan.FromTicks((long)milliseconds * TimeSpan.TicksPerMillisecond);

            // NTP counts from the start of 1900, so the elapsed time is added to that base to give
            // a UTC instant.
            DateTime dateTime = new DateTime(1900, 1, 1);
            dateTime += timeSpan;

            // Adding the local zone's offset at that instant yields local wall-clock time. The
            // returned value keeps DateTimeKind.Unspecified.
            TimeSpan offsetAmount = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime);
            return dateTime + offsetAmount;

        }

        /// <summary>
        /// Returns the first IPv4 address listed for this machine's host name, as text. It returns
        /// an empty string if there is none or if resolution throws; IPv6 entries are passed over.
        /// </summary>
        public static string GetClientIP()
        {
            string ipAddress = "";
            try
            {
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = ip.ToString();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }


            return ipAddress;
        }


        /// <summary>
        /// Returns the StringValueAttribute text of the member that value names, or an empty string
        /// when that member has no such attribute.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            string output = "";
            Type type = value.GetType();

            //Look for our 'StringValueAttribute' 
            //in the field's custom attributes

            FieldInfo fi = type.GetField(value.ToString());
            // The value must be a single named member, because GetField looks the field up by the
            // text of ToString, and a bare number matches no field.
            StringValueAttribute[] attrs =fi.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
            
            if (attrs.Length > 0)
            {
                output = attrs[0].Value;
            }

    
            return output;
        }

        #region LoadExcel

        /// <summary>
        /// Reads every row of the first worksheet into a new DataTable. The first row becomes the
        /// column names, because HDR is YES. The connection is closed whether the read succeeds or
        /// fails, and errors reach the caller.
        /// </summary>
        public static System.Data.DataTable LoadXLS(string strFile)
        {
            System.Data.DataTable tbRetValue = new System.Data.DataTable();
            var connectionString = GetExcelConnectionString(strFile,"YES");

            try
            {

                using (var excelOleDbConnection = new System.Data.OleDb.OleDbConnection())
                {
                    excelOleDbConnection.ConnectionString = connectionString;
                    try
                    {
                        excelOleDbConnection.Open();
                        var ds = excelOleDbConnection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);
                        var sSheetName = string.Empty;
                        foreach (DataRow row in ds.Rows)
                        {
                            // Schema rows list worksheets, whose names end in '$', and also named
                            // ranges, which do not. Quotes are stripped because names with spaces
                            // come back quoted, so 'My Sheet$' becomes My Sheet$.
                            if (row["TABLE_NAME"].ToString().Replace("'", "").EndsWith("$"))
                            {
                                sSheetName = row["TABLE_NAME"].ToString().Replace("'", "");
                                break;
                            }

                        }

                        // Brackets let the sheet name carry spaces and its '$' suffix inside the
                        // query.
                        var excelOleDbDataAdapter = new System.Data.OleDb.OleDbDataAdapter(
                            "select * from [" + sSheetName + "]", excelOleDbConnection);
                        excelOleDbDataAdapter.Fill(tbRetValue);
                        excelOleDbConnection.Close();
                    }
                    catch (Exception excCatch)
                    {
                        excelOleDbConnection.Close();
                        throw excCatch;
                    }
                }
                return tbRetValue;
            }
            catch (Exception exp)
            {
                throw exp;
            }




        }

        /// <summary>
        /// Builds an OLE DB connection string for an Excel file. Header goes into HDR, where YES
        /// makes the first row the column names.
        /// </summary>
        public static string GetExcelConnectionString(string FileName, string Header)
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            // The extension check ignores case, so data.xls and DATA.XLS both take the Jet 4.0
            // branch. A .xlsx file, or any other extension, uses the ACE 12.0 provider.
            if (Path.GetExtension(FileName).ToUpper() == ".XLS")
            {
                builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                // IMEX=1 makes the driver read mixed-type columns as text instead of dropping
                // values that don't fit the guessed type.
                builder.Add("Extended Properties", string.Format("Excel 8.0;IMEX=1;HDR={0};",
                Header));
            }
            else
            {
                builder.Provider = "Microsoft.ACE.OLEDB.12.0";
                builder.Add("Extended Properties", string.Format("Excel 12.0;IMEX=1;HDR={0};",
                Header));
                
            }
            builder.DataSource = FileName;
            return builder.ConnectionString;
        }

        #endregion
    }


}
