// Stand-in for SQL Server, for HelperCommon's tests and tries: not SQL Server itself. It listens on
// 127.0.0.1 at the port given on its command line (0 picks a free one; the port is printed) and
// speaks just the parts of TDS that Mono's SqlClient uses for the library's calls. Its data lives in
// one SQLite database (Mono.Data.Sqlite) for its lifetime, shared by every connection; each stored
// procedure that the library calls is the SQLite statement that does its work, and a text command
// runs as it is on that database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        const string Schema = @"
CREATE TABLE CustomerDistributionEmails (CustomerID INT, Email TEXT);
CREATE TABLE Logs (ID INTEGER PRIMARY KEY, mess_desc TEXT);
CREATE TABLE LogsQueueService (MessageID TEXT, log_type TEXT, send_type TEXT, send_desc TEXT, exception_message TEXT, exception_innerException TEXT);
CREATE TABLE LogsEndClientSmsMessages (MessageID INT, CallID INT, CustomerID INT, FormID INT, Phone TEXT, Message TEXT, Status INT, ResultCode INT, ErrorMessage TEXT);
CREATE TABLE APIDistributionLogs (CallID INT, CustomerID INT, FormID INT, TargetUrl TEXT, Status INT, ResultCode INT, ErrorMessage TEXT);
CREATE TABLE VipContacts (Name TEXT, Phone TEXT, CustomerID INT, DepartmentID INT);";

        // The stored procedures that the library calls, by the names it calls them.
        static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sp_get_customer_distrubtion_emails", "SELECT Email FROM CustomerDistributionEmails WHERE CustomerID = @CustomerID" },
            { "sp_set_logs", "INSERT INTO Logs (mess_desc) VALUES (@mess_desc)" },
            { "sp_set_logsQueueService", "INSERT INTO LogsQueueService VALUES (@MessageID, @log_type, @send_type, @send_desc, @exception_message, @exception_innerException)" },
            { "EndClient.SP_Set_logsEndClientSmsMessages", "INSERT INTO LogsEndClientSmsMessages VALUES (@MessageID, @CallID, @CustomerID, @FormID, @Phone, @Message, @Status, @ResultCode, @ErrorMessage)" },
            { "dbo.SP_Set_APIDistributionLogs", "INSERT INTO APIDistributionLogs VALUES (@CallID, @CustomerID, @FormID, @TargetUrl, @Status, @ResultCode, @ErrorMessage)" },
            // Runs once for each row of @VipContacts, whose columns are bound by the table type's names.
            { "SP_ImportVipContacts", "INSERT INTO VipContacts VALUES (@Name, @Phone, @CustomerID, @DepartmentID)" },
        };

        // The user-defined table types, with their column names in order.
        static readonly Dictionary<string, string[]> TableTypes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "TableVipContact", new[] { "Name", "Phone" } },
        };

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static SqliteConnection db;

        class TableValue
        {
            public string TypeName;
            public int ColumnCount;
            public List<object[]> Rows = new List<object[]>();
        }

        static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (SqliteCommand cmd = new SqliteCommand(Schema, db))
                cmd.ExecuteNonQuery();
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] payload;
                    while ((payload = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        // Any other message type, such as an attention or a transaction manager
                        // request, is dropped here with no reply, where SQL Server answers each of
                        // them.
                        if (type == 0x12)
                            PreLogin(w);
                        else if (type == 0x10)
                            Login(w);
                        else if (type == 0x01 || type == 0x03)
                            Request(w, type, payload);
                        else
                            continue;
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // Joins the packets of one message; null when the client has gone.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                    return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body))
                    return null;
                payload.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        // Every answer is one message of type 0x04, cut into packets of at most 4096 bytes.
        static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + size == data.Length;
                int length = size + 8;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
                stream.Write(data, offset, size);
                offset += size;
            } while (offset < data.Length);
        }

        static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS.
            byte[][] options = { new byte[] { 14, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
                w.Write(option);
        }

        // Any login is accepted.
        static void Login(BinaryWriter w)
        {
            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)Collation.Length); t.Write(Collation); t.Write((byte)0); });
            Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); WriteBVarChar(t, "SqlServer stand-in"); t.Write(new byte[] { 1, 0, 0, 0 }); });
            Done(w, 0x00, 0);
        }

        static void Request(BinaryWriter w, byte type, byte[] payload)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            try
            {
                if (type == 0x01)
                {
                    Run(w, Encoding.Unicode.GetString(r.ReadBytes(payload.Length)), new List<KeyValuePair<string, object>>());
                    return;
                }
                ushort nameLength = r.ReadUInt16();
                string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                // By procedure id only sp_executesql runs here, while SQL Server also runs the
                // other system procedures that TDS lets a client name by id, such as sp_prepare.
                if (name == null && r.ReadUInt16() != 10)
                    throw new NotSupportedException("Only sp_executesql is supported by procedure id.");
                r.ReadUInt16();
                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                while (r.BaseStream.Position < payload.Length)
                    parameters.Add(ReadParameter(r));
                if (name == null)
                {
                    // sp_executesql: the statement, the declarations, then the named values.
                    Run(w, (string)parameters[0].Value, parameters.Skip(2).ToList());
                    return;
                }
                string sql;
                if (!Procedures.TryGetValue(name, out sql))
                    throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                TableValue table = parameters.Select(p => p.Value).OfType<TableValue>().FirstOrDefault();
                if (table == null)
                {
                    Run(w, sql, parameters);
                    return;
                }
                string[] columns = TableTypes[table.TypeName];
                if (table.ColumnCount != columns.Length)
                    throw new InvalidOperationException(string.Format("Trying to pass a table-valued parameter with {0} column(s) where the corresponding user-defined table type requires {1} column(s).", table.ColumnCount, columns.Length));
                long affected = 0;
                List<KeyValuePair<string, object>> scalars = parameters.Where(p => p.Value != table).ToList();
                foreach (object[] row in table.Rows)
                    affected += Execute(null, sql, scalars.Concat(columns.Select((c, i) => new KeyValuePair<string, object>("@" + c, row[i]))).ToList());
                Done(w, 0x10, affected);
            }
            catch (Exception ex)
            {
                w.BaseStream.SetLength(0);
                Token(w, 0xAA, t =>
                {
                    // Every failure goes out as error 50000, state 1, severity 16 with the
                    // exception's message, where SQL Server gives each error its own number, such
                    // as 2812 for a stored procedure it cannot find.
                    t.Write(50000); t.Write((byte)1); t.Write((byte)16);
                    t.Write((ushort)ex.Message.Length); t.Write(Encoding.Unicode.GetBytes(ex.Message));
                    WriteBVarChar(t, "SqlServer"); WriteBVarChar(t, ""); t.Write(1);
                });
                Done(w, 0x02, 0);
            }
        }

        static void Run(BinaryWriter w, string sql, List<KeyValuePair<string, object>> parameters)
        {
            Done(w, 0x10, Execute(w, sql, parameters));
        }

        // Runs the statement on the database, writes each result set to w (when given) and
        // returns the count of changed rows.
        static long Execute(BinaryWriter w, string sql, List<KeyValuePair<string, object>> parameters)
        {
            // Statements from all connections run one at a time under this lock, where SQL Server
            // runs sessions concurrently.
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (KeyValuePair<string, object> p in parameters)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0 && w != null)
                                WriteResult(w, reader);
                        } while (reader.NextResult());
                        return Math.Max(reader.RecordsAffected, 0);
                    }
                }
            }
        }

        // A column whose values are all integers that fit goes out as int, any other as nvarchar.
        static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            // Column types here come from the values returned, not from the declared column types
            // that SQL Server reports, so a result with no rows sends every column as int.
            bool[] isInt = Enumerable.Range(0, reader.FieldCount).Select(i => rows.All(row => row[i] is DBNull || row[i] is int
                || (row[i] is long && (long)row[i] >= int.MinValue && (long)row[i] <= int.MaxValue))).ToArray();
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                if (isInt[i])
                    w.Write(new byte[] { 0x26, 4 });
                else
                {
                    w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation);
                }
                WriteBVarChar(w, reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (isInt[i])
                    {
                        w.Write((byte)(row[i] is DBNull ? 0 : 4));
                        if (!(row[i] is DBNull))
                            w.Write(Convert.ToInt32(row[i]));
                    }
                    else if (row[i] is DBNull)
                        w.Write((ushort)0xFFFF);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length); w.Write(text);
                    }
                }
            }
            Done(w, 0x11, rows.Count);
        }

        static KeyValuePair<string, object> ReadParameter(BinaryReader r)
        {
            string name = ReadBVarChar(r);
            r.ReadByte();
            byte type = r.ReadByte();
            if (type != 0xF3)
                return new KeyValuePair<string, object>(name, ReadValue(r, type, ReadTypeInfo(r, type)));
            TableValue table = new TableValue();
            ReadBVarChar(r);
            ReadBVarChar(r);
            table.TypeName = ReadBVarChar(r);
            table.ColumnCount = r.ReadUInt16();
            byte[] types = new byte[table.ColumnCount];
            int[] sizes = new int[table.ColumnCount];
            for (int i = 0; i < table.ColumnCount; i++)
            {
                r.ReadUInt32();
                r.ReadUInt16();
                types[i] = r.ReadByte();
                sizes[i] = ReadTypeInfo(r, types[i]);
                ReadBVarChar(r);
            }
            r.ReadByte();
            while (r.ReadByte() == 0x01)
                table.Rows.Add(Enumerable.Range(0, types.Length).Select(i => ReadValue(r, types[i], sizes[i])).ToArray());
            return new KeyValuePair<string, object>(name, table);
        }

        static int ReadTypeInfo(BinaryReader r, byte type)
        {
            if (type == 0x26)
                return r.ReadByte();
            if (type != 0xE7)
                throw new NotSupportedException("The stand-in takes int and nvarchar values only, not type 0x" + type.ToString("X2") + ".");
            int size = r.ReadUInt16();
            r.ReadBytes(Collation.Length);
            return size;
        }

        static object ReadValue(BinaryReader r, byte type, int size)
        {
            if (type == 0x26)
            {
                int length = r.ReadByte();
                return length == 0 ? DBNull.Value : length == 8 ? (object)r.ReadInt64() : r.ReadInt32();
            }
            if (size != 0xFFFF)
            {
                int length = r.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            // nvarchar(max) comes in chunks, ended by an empty one.
            if (r.ReadUInt64() == ulong.MaxValue)
                return DBNull.Value;
            MemoryStream text = new MemoryStream();
            for (uint chunk; (chunk = r.ReadUInt32()) != 0; )
                text.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return Encoding.Unicode.GetString(text.ToArray());
        }

        static string ReadBVarChar(BinaryReader r)
        {
            return Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
        }

        static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
