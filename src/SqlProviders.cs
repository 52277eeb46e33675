/*
 * Runs SQL Server stored procedures against the connection string in RawConnectionString, which
 * must be set before any call. LoadFromSqlDataSet and LoadFromSqlScalar each open a fresh
 * connection per call and turn a ListDictionary into command parameters. LoadFromSqlDataTable and
 * LoadFromSql reduce the DataSet result, and the Set methods build fixed parameter lists and hand
 * them to LoadFromSql. Failures are written back to the database through sp_set_logs, which runs
 * through the same path; the Windows event log gets an entry only when that also fails, while
 * AddVipContacts sends a table-valued parameter and passes its exceptions to the caller.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;


namespace HelperCommon
{
    public class SqlProviders
    {
        private string BrimeNexSource = "BrimeNex-Source";
        /// <summary>
        /// With this empty default, Open fails until RawConnectionString is assigned; the
        /// sp_set_logs attempt then fails the same way, so the error reaches the event log.
        /// </summary>
        private string _connectionString = "";

        public string RawConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Returns only the first result set. A failed call, or a procedure that returns no result
        /// set, yields an empty DataTable with no columns rather than null.
        /// </summary>
        public DataTable LoadFromSqlDataTable(
               string sp
           , ListDictionary Parameters)
        {
            DataSet data = LoadFromSqlDataSet(sp, Parameters);

            if (data.Tables.Count > 0)
                return data.Tables[0];
            else
                return new DataTable();
        }
        
        public DataSet LoadFromSqlDataSet(
                string sp
            , ListDictionary Parameters)
        {
            DataSet data = new DataSet();
           
            try
            {
                SqlCommand cmd = new SqlCommand();

                cmd.CommandText = sp;
                cmd.CommandType = CommandType.StoredProcedure;

                if (Parameters != null)
                {
                    // Each key is either a parameter name string paired with its value, or a
                    // ready-made IDataParameter whose Value is replaced by the entry's value. A
                    // key of any other type fails the string cast, and the call is logged as an
                    // error.
                    foreach (DictionaryEntry item in Parameters)
                    {
                        IDataParameter Dp = item.Key as IDataParameter;

                        if (Dp == null)
                            Dp = CreateIDataParameter((string)item.Key,item.Value);
                        else
                            Dp.Value = item.Value;

                        cmd.Parameters.Add(Dp);
                    }
                }

                SqlDataAdapter adapter = new SqlDataAdapter();
                cmd.Connection = new SqlConnection();
                cmd.Connection.ConnectionString = RawConnectionString;
                adapter.SelectCommand = cmd;
                // CommandTimeout is in seconds, so 6000 allows 100 minutes per procedure; the
                // timeout for Open is separate and comes from the connection string.
                cmd.CommandTimeout  = 6000 ;
                // Disposing returns the connection to the pool even when Fill throws.
                using (cmd.Connection)
                {
                    cmd.Connection.Open();
                    adapter.Fill(data);
                    cmd.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // This name check limits the recursion to one level: a failure inside the
                    // sp_set_logs call itself is rethrown to the catch below, so it goes to the
                    // event log instead of trying to log again.
                    if (sp == "sp_set_logs")
                        throw;
                    ListDictionary lstLogs = new ListDictionary();
                    lstLogs.Add("@mess_desc", "SqlProviders;LoadFromSqlDataSet;sp=" + sp + ";ex.Message=" + ex.Message);
                    LoadFromSql("sp_set_logs", lstLogs);
                }
                catch (Exception e)
                {
                    string error = "SqlProviders:LoadFromSqlDataSet();Error cach=" + e.Message + ";sp=" + sp + ";";
                    // The "BrimeNex-Source" event source must already exist or WriteEntry throws;
                    // the caller then gets an exception.
                    EventLog.WriteEntry(BrimeNexSource, error, EventLogEntryType.Error, 1);
                }
            }
            // Errors are not thrown; the caller gets whatever data holds, which is an empty
            // DataSet when the failure came before Fill.
            return data;
        }
        public bool LoadFromSql( string sp, ListDictionary Parameters)
        {
            DataSet data = LoadFromSqlDataSet( sp, Parameters);

            // True only when the first result set has at least one row; DefaultView has no filter
            // here, so its count equals the table's row count. A procedure with no result set, or
            // a failed call, returns false.
            if (data.Tables.Count > 0)
                if (data.Tables[0].DefaultView.Count > 0)
                    return true;
            
            return false;
                
        } 
        
        public object LoadFromSqlScalar(
                string sp
            , ListDictionary Parameters)
        {
            // Starts at null, so a failed call, logged below, returns null as a query with no rows
            // does.
            object result = null;

            try
            {
                SqlCommand cmd = new SqlCommand();
                
                cmd.CommandText = sp;
                cmd.CommandType = CommandType.StoredProcedure;

                if (Parameters != null)
                {
                    foreach (DictionaryEntry item in Parameters)
                    {
                        IDataParameter Dp = item.Key as IDataParameter;

                        if (Dp == null)
                            Dp = CreateIDataParameter((string)item.Key, item.Value);
                        else
                            Dp.Value = item.Value;

                        cmd.Parameters.Add(Dp);
                    }
                }
                cmd.Connection = new SqlConnection();
                cmd.Connection.ConnectionString = RawConnectionString;
                using (cmd.Connection)
                {
                    cmd.Connection.Open();
                    // ExecuteScalar gives the first column of the first row; a SQL NULL in that
                    // cell comes back as DBNull.Value, not as null.
                    result = cmd.ExecuteScalar();
                    cmd.Connection.Close();
                }
            }
            catch (Exception ex)
            {              
                // There is no name check here, but LoadFromSql goes through LoadFromSqlDataSet,
                // whose handler stops at sp_set_logs, so logging cannot loop.
                ListDictionary lstLogs = new ListDictionary();
                lstLogs.Add("@mess_desc", "SqlProviders;LoadFromSqlScalar;sp=" + sp + ";ex.Message=" + ex.Message);
                LoadFromSql("sp_set_logs", lstLogs);
            }
            return result;
        }

       
     

        private IDataParameter CreateIDataParameter(string name, object value)
        {
            return new SqlParameter() { ParameterName = name, Value = value };
        }


        
        /// <summary>
        /// Parameters are added under fixed "@" names that must match the procedure's own. A
        /// failure is logged through LoadFromSqlDataSet and the method returns normally, so callers
        /// cannot tell whether the row was written.
        /// </summary>
        public void SetLogsQueueService(
         string MessageID
        , string log_type
        , string send_type
        , string send_desc
        , string exception_message
        , string exception_innerException) 
        {

            ListDictionary lstLogs = new ListDictionary();
            lstLogs.Add("@MessageID", MessageID);
            lstLogs.Add("@log_type", log_type);
            lstLogs.Add("@send_type", send_type);
            lstLogs.Add("@send_desc", send_desc);
            lstLogs.Add("@exception_message", exception_message);
            lstLogs.Add("@exception_innerException", exception_innerException);
            LoadFromSql("sp_set_logsQueueService", lstLogs);
        }

        /// <summary>
        /// The cast is an unboxing conversion, so T must match the column's stored type exactly: an
        /// int column read with T = long throws InvalidCastException, while T = int works. DBNull
        /// gives defaultVal, and an unknown fieldName throws ArgumentException.
        /// </summary>
        public static T setValue<T>(DataRow row, String fieldName, T defaultVal)
        {
            T returnVal = default(T);
            if (!(row[fieldName] is System.DBNull))
            {
                returnVal = (T)row[fieldName];
            }
            else
            {
                returnVal = defaultVal;
            }
            return returnVal;
        }

        /// <summary>
        /// As in SetLogsQueueService, errors are logged rather than thrown, and the boolean from
        /// LoadFromSql is discarded.
        /// </summary>
        public void SetEndClientSmsMessages(
        int MessageID
        , int CallID
        , int CustomerID
        , int FormID
        , string Phone
        , string Message
        , int Status
        , int ResultCode
        , string ErrorMessage)
        {
            ListDictionary lstLogs = new ListDictionary();
            lstLogs.Add("@MessageID", MessageID);
            lstLogs.Add("@CallID", CallID);
            lstLogs.Add("@CustomerID", CustomerID);
            lstLogs.Add("@FormID", FormID);
            lstLogs.Add("@Phone", Phone);
            lstLogs.Add("@Message", Message);
            lstLogs.Add("@Status", Status);
            lstLogs.Add("@ResultCode", ResultCode);
            lstLogs.Add("@ErrorMessage", ErrorMessage);

            LoadFromSql("EndClient.SP_Set_logsEndClientSmsMessages", lstLogs);
        }

        public void SetAPIDistributionLogs(
        int CallID
        , int CustomerID
        , int FormID
        , string TargetUrl
        , int Status
        , int ResultCode
        , string ErrorMessage)
        {
            ListDictionary lstLogs = new ListDictionary();
            lstLogs.Add("@CallID", CallID);
            lstLogs.Add("@CustomerID", CustomerID);
            lstLogs.Add("@FormID", FormID);
            lstLogs.Add("@TargetUrl", TargetUrl);
            lstLogs.Add("@Status", Status);
            lstLogs.Add("@ResultCode", ResultCode);
            lstLogs.Add("@ErrorMessage", ErrorMessage);

            LoadFromSql("dbo.SP_Set_APIDistributionLogs", lstLogs);
        }

        public bool AddVipContacts(DataTable data, int CustomerID, int DepartmentID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                // The DataTable's columns must match the order and types of the SQL table type
                // [dbo].[TableVipContact], because the structured parameter is sent as rows of
                // that type.
                SqlParameter parameter = new SqlParameter("VipContacts", SqlDbType.Structured);
                parameter.Value = data;
                parameter.TypeName = "[dbo].[TableVipContact]";
                cmd.Parameters.Add(parameter);

                SqlParameter CustomerID_parameter = new SqlParameter("CustomerID", SqlDbType.Int);
                CustomerID_parameter.Value = CustomerID;
                cmd.Parameters.Add(CustomerID_parameter);

                SqlParameter department_parameter = new SqlParameter("DepartmentID", SqlDbType.Int);
                department_parameter.Value = DepartmentID;
                cmd.Parameters.Add(department_parameter);

                cmd.CommandText = "SP_ImportVipContacts";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = new SqlConnection();
                cmd.Connection.ConnectionString = RawConnectionString;
                using (cmd.Connection)
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
                // Returns true only after ExecuteNonQuery completes; every exception, a failed
                // Open included, is rethrown to the caller, so this method never returns false.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
