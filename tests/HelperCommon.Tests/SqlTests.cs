/*
 * Integration tests for SqlProviders and Common.GetDistributionValues against a separate
 * SqlServer.exe process run under mono. Through IClassFixture, xUnit builds one SqlServerStandIn
 * for the class, so every test shares one server and its data, and each test uses its own customer
 * or call IDs to keep its rows apart. Tests seed rows and read results back through the fixture's
 * Query. They check both the values returned and what the provider wrote to log tables. Two tests
 * use a pool of one connection, so a connection left open shows up as a timeout.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace HelperCommon.Tests
{
    /// <summary>
    /// The SQL Server stand-in of stubs/SqlServer, started on a free 127.0.0.1 port.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        public readonly string ConnectionString;
        readonly Process process;

        public SqlServerStandIn()
        {
            // The server is expected to write its port as the last ':'-separated field of its
            // first stdout line, so a line ending ":51234" gives "51234"; ReadLine blocks until
            // that line arrives.
            process = Servers.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe") + " 0");
            string port = process.StandardOutput.ReadLine().Split(':').Last();
            // The comma form "host,port" is how SqlClient takes an explicit port.
            ConnectionString = "Server=127.0.0.1," + port + ";User Id=sa;Password=any";
        }

        // Runs a text command on the stand-in's database, its values given as @p0, @p1, ...
        public DataTable Query(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself, so no explicit Open is needed.
                new SqlDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        public void Dispose()
        {
            // Runs once, after all tests in the class have finished.
            Servers.Stop(process);
        }
    }

    public class SqlTests : IClassFixture<SqlServerStandIn>
    {
        readonly SqlServerStandIn server;
        readonly SqlProviders sql;

        public SqlTests(SqlServerStandIn server)
        {
            this.server = server;
            // Uses the fixture's plain connection string, so the tests that use this field share
            // one connection pool.
            sql = new SqlProviders { RawConnectionString = server.ConnectionString };
        }

        static ListDictionary Customer(int customerID)
        {
            ListDictionary parameters = new ListDictionary();
            parameters.Add("@CustomerID", customerID);
            return parameters;
        }

        // A pool of one connection of its own: after a call that leaves its connection open, the
        // next call waits out the Connect Timeout and fails.
        SqlProviders OneConnection()
        {
            // SqlClient pools by connection string, so the unique Application Name keeps other
            // tests' connections out of this one-connection pool.
            return new SqlProviders { RawConnectionString = server.ConnectionString + ";Max Pool Size=1;Connect Timeout=2;Application Name=" + Guid.NewGuid() };
        }

        void AddAddress(int customerID, string email)
        {
            server.Query("INSERT INTO CustomerDistributionEmails VALUES (@p0, @p1)", customerID, email);
        }

        [Fact]
        public void StoredProcedureReadsReturnTheRows()
        {
            AddAddress(1, "dana@customer.example");
            AddAddress(1, null);

            DataTable table = sql.LoadFromSqlDataTable("sp_get_customer_distrubtion_emails", Customer(1));
            Assert.Equal(2, table.Rows.Count);
            // setValue is expected to return the column value, or the fallback when it is DBNull,
            // as row 1 shows.
            Assert.Equal("dana@customer.example", SqlProviders.setValue(table.Rows[0], "Email", "none"));
            Assert.Equal("none", SqlProviders.setValue(table.Rows[1], "Email", "none"));
            Assert.Single(sql.LoadFromSqlDataSet("sp_get_customer_distrubtion_emails", Customer(1)).Tables);
            Assert.True(sql.LoadFromSql("sp_get_customer_distrubtion_emails", Customer(1)));
            // The scalar read is expected to be the first column of the first row, which is the
            // first address inserted.
            Assert.Equal("dana@customer.example", sql.LoadFromSqlScalar("sp_get_customer_distrubtion_emails", Customer(1)));
        }

        [Fact]
        public void EmptyReadsGiveFalseOrNull()
        {
            Assert.False(sql.LoadFromSql("sp_get_customer_distrubtion_emails", Customer(2)));
            // Customer 2 has no rows, so the scalar must be null, not DBNull.
            Assert.Null(sql.LoadFromSqlScalar("sp_get_customer_distrubtion_emails", Customer(2)));
        }

        [Fact]
        public void FailedCallsAreLoggedReturnEmptyResultsAndFreeTheirConnection()
        {
            SqlProviders sql = OneConnection();
            // Both calls name procedures the server lacks and run on the same one-connection pool,
            // the second after the first has failed.
            DataTable table = sql.LoadFromSqlDataTable("sp_no_such_reader", Customer(3));
            Assert.Null(sql.LoadFromSqlScalar("sp_no_such_scalar", Customer(3)));

            Assert.Empty(table.Rows);
            Assert.Empty(table.Columns);
            // instr(...) = 1 checks a prefix; the DataTable call is expected to log under
            // LoadFromSqlDataSet, and each prefix must match exactly one log row.
            foreach (string method in new[] { "LoadFromSqlDataSet;sp=sp_no_such_reader;", "LoadFromSqlScalar;sp=sp_no_such_scalar;" })
                Assert.Single(server.Query("SELECT mess_desc FROM Logs WHERE instr(mess_desc, @p0) = 1", "SqlProviders;" + method + "ex.Message=").Rows);
        }

        [Fact]
        public void LogWritersStoreTheirValues()
        {
            // A 5000-character value checks that long text is stored whole; the query below reads
            // its length back.
            sql.SetLogsQueueService("msg-4", "error", "sms", "sent", "timeout", new string('x', 5000));
            // A non-ASCII message checks that Unicode text comes back unchanged.
            sql.SetEndClientSmsMessages(4, 40, 400, 4000, "050-1234567", "שלום", 1, 0, "");
            sql.SetAPIDistributionLogs(41, 400, 4000, "http://localhost/api", 2, 500, "failed");

            Assert.Equal(5000, server.Query("SELECT length(exception_innerException) FROM LogsQueueService WHERE MessageID = @p0", "msg-4").Rows[0][0]);
            Assert.Equal("שלום", server.Query("SELECT Message FROM LogsEndClientSmsMessages WHERE CallID = @p0", 40).Rows[0][0]);
            Assert.Equal("failed", server.Query("SELECT ErrorMessage FROM APIDistributionLogs WHERE CallID = @p0", 41).Rows[0][0]);
        }

        [Fact]
        public void AddVipContactsStoresEveryRow()
        {
            DataTable contacts = new DataTable();
            contacts.Columns.Add("Name", typeof(string));
            contacts.Columns.Add("Phone", typeof(string));
            contacts.Rows.Add("דנה", "050-1234567");
            // This row's null Phone is expected to be stored as NULL.
            contacts.Rows.Add("אבי", null);

            Assert.True(sql.AddVipContacts(contacts, 5, 9));

            DataTable stored = server.Query("SELECT Name, Phone FROM VipContacts WHERE CustomerID = @p0 AND DepartmentID = @p1", 5, 9);
            Assert.Equal(new[] { "דנה", "אבי" }, stored.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(DBNull.Value, stored.Rows[1][1]);
        }

        [Fact]
        public void AddVipContactsThrowsWhenTheTableDoesNotFitTheType()
        {
            DataTable contacts = new DataTable();
            contacts.Columns.Add("Name", typeof(string));
            contacts.Rows.Add("דנה");

            SqlProviders sql = OneConnection();
            // With no Phone column the table does not match the server's table type, and, unlike
            // the failed reads, the SqlException reaches the caller.
            Assert.Throws<SqlException>(() => sql.AddVipContacts(contacts, 6, 9));
            Assert.Empty(server.Query("SELECT Name FROM VipContacts WHERE CustomerID = @p0", 6).Rows);
            // This read on the same one-connection pool succeeds only if the failed AddVipContacts
            // released its connection.
            Assert.Single(sql.LoadFromSqlDataSet("sp_get_customer_distrubtion_emails", Customer(6)).Tables);
        }

        [Fact]
        public void GetDistributionValuesAppendsTrimmedNonBlankAddresses()
        {
            AddAddress(7, "  noa@customer.example ");
            AddAddress(7, " ");
            AddAddress(7, null);
            List<string> addresses = new List<string> { "first@customer.example" };

            // Addresses are expected to be trimmed, with blank and NULL ones dropped, and appended
            // after the entries already in the list.
            Common.GetDistributionValues(addresses, 7, server.ConnectionString);

            Assert.Equal(new[] { "first@customer.example", "noa@customer.example" }, addresses);
        }
    }
}
