/*
 * Keeps one process-wide connection string and fills a new DataTable from a command, using the
 * connection and transaction the caller supplies.
 */
using System.Data;
using System.Data.SqlClient;

namespace ToolsFun
{
    public static class MsDbFun
    {
        /// <summary>
        /// Set this before NewConn is called, because each new connection copies its current value.
        /// </summary>
        public static string ConnString = "";

        public static SqlConnection NewConn()
        {
            return new SqlConnection(ConnString);
        }

        public static DataTable GetDbTable(SqlCommand parCmd, ref SqlConnection parConn, ref SqlTransaction parTran)
        {
            DataTable myDT = new DataTable();
            parCmd.Connection = parConn;
            parCmd.Transaction = parTran;
            SqlDataAdapter myDA = new SqlDataAdapter(parCmd);
            // Fill opens a closed connection itself, so callers may pass an unopened one.
            myDA.Fill(myDT);
            return myDT;
        }
    }
}
