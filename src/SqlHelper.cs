/*
 * Keeps one shared, static SQL Server connection and runs commands over it. Connect builds the
 * connection string from ConfigInfo and opens it whenever the shared connection is null or closed.
 * Query, updateQuery and insertQuery each call Connect first, so callers need no setup. Query and
 * updateQuery close the connection after a successful run, while insertQuery leaves it open for
 * the next caller. Every SqlException is rewrapped as a plain Exception whose message begins with
 * "CHYBA:", so callers must catch Exception rather than SqlException.
 */
using System;
using System.Data.SqlClient;
using System.Data;
namespace DrariNix
{
    class SqlHelper
    {
        #region Variables
        /// <summary>
        /// Shared by all methods here; it stays null until the first Connect.
        /// </summary>
        public static SqlConnection sConn = null;
        public static string DBName = string.Empty;
        #endregion
        #region Static Connection Methods
        
        /// <summary>
        /// Create new sql connection when it is not creates yet
        /// </summary>
        /// <returns>connection successfully created</returns>
        public static bool Connect()
        {
            // Only a null or Closed connection is replaced; a connection in any other state, such
            // as Open, is reused as is, and the method still returns true.
            if (sConn == null || sConn.State == ConnectionState.Closed)
            {
                try
                {
                    ConfigInfo configInfo = ConfigInfo.GetInstance();

                    // An empty or null User or Password in the configuration falls back to a fixed
                    // built-in value, so the string always carries both keys.
                    string sConnection = "Data Source=" + configInfo.Server +
                                            ";Initial Catalog=" + configInfo.ConfigDatabase +
                                            ";User ID=" + (string.IsNullOrEmpty(configInfo.User) ? "DB_USER_PLACEHOLDER" : configInfo.User) +
                                            ";Password=" + (string.IsNullOrEmpty(configInfo.Password) ? "DB_PASSWORD_PLACEHOLDER" : configInfo.Password) +
                                            ";";

                     sConn = new SqlConnection(sConnection);

                    sConn.Open();
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here, and the caller gets just its message
                    // inside a new Exception.
                    throw new Exception("CHYBA: Nepodařilo se připojit k databázi. Zkontrolujte připojení k síti! - " + ex.Message);
                }
            }

            // Returns true on every path that does not throw, so a failure shows up only as the
            // exception.
            return true;
        }

        /// <summary>
        /// Closes opened connection
        /// </summary>
        public static void Dispose()
        {
            // Close keeps the object, so the next Connect sees state Closed and builds a fresh
            // SqlConnection.
            if (sConn != null)
                sConn.Close();
        }

        /// <summary>
        /// Query with parameters
        /// </summary>
        /// <param name="query">query</param>
        /// <param name="parameters">parameters</param>
        /// <returns>result</returns>
        public static DataTable Query(string query, SqlParameter[] parameters) 
        {
            //Connect if there is no connection
            if (sConn == null || sConn.State == ConnectionState.Closed)
                Connect();

            DataTable dataTable = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = query;

                // parameters must not be null; callers with no parameters pass an empty array, as
                // Time.getTime does.
                foreach (SqlParameter sp in parameters)
                    cmd.Parameters.Add(sp);

                cmd.Connection = sConn;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(dataTable);

                // The connection is closed only after Fill succeeds; if Fill throws, it stays open
                // and the next call reuses it.
                Dispose();
            }
            catch (SqlException ex)
            {
                throw new Exception("CHYBA:" + ex.Message);
            }

            return dataTable;
        }

        /// <summary>
        /// Executes query with PROC_Update
        /// </summary>
        /// <param name="query">query</param>
        public static void updateQuery(string query)
        {
            if (sConn == null || sConn.State == ConnectionState.Closed)
                Connect();

            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "PROC_Update";
                cmd.CommandType = CommandType.StoredProcedure;
                // The statement text is not run as the command itself; it is passed as the @cmd
                // NVarChar argument of PROC_Update.
                cmd.Parameters.Add("@cmd", SqlDbType.NVarChar).Value = query;

                cmd.Connection = sConn;
                cmd.ExecuteNonQuery();

                Dispose();
            }
            catch (SqlException ex)
            {
                throw new Exception("CHYBA:" + ex.Message);
            }
        }

        /// <summary>
        /// Executes query with PROC_Insert
        /// </summary>
        /// <param name="query">query</param>
        public static void insertQuery(string query)
        {
            if (sConn == null || sConn.State == ConnectionState.Closed)
                Connect();

            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "PROC_Insert";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@cmd", SqlDbType.NVarChar).Value = query;

                cmd.Connection = sConn;
                // No Dispose follows here, so the shared connection stays open after an insert.
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                throw new Exception("CHYBA:" + ex.Message);
            }
        }
    }
    #endregion
}
