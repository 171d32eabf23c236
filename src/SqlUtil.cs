using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace QuickDL
{
    /// <summary>
    /// Runs stored procedures on the database of ZConnStr, with one parameter per entry of the
    /// Hashtable (key: the parameter's name, value: its value; null is sent as DBNull).
    /// </summary>
    public class SqlUtil
    {
        public string ZConnStr { get; set; }

        public DataSet ExecSP(string name, Hashtable parameters)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(ZConnStr))
            using (SqlCommand cmd = CreateCommand(conn, name, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        public int ExecSPNonQuery(string name, Hashtable parameters)
        {
            using (SqlConnection conn = new SqlConnection(ZConnStr))
            using (SqlCommand cmd = CreateCommand(conn, name, parameters))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        private static SqlCommand CreateCommand(SqlConnection conn, string name, Hashtable parameters)
        {
            SqlCommand cmd = new SqlCommand(name, conn);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (DictionaryEntry entry in parameters)
            {
                cmd.Parameters.AddWithValue((string)entry.Key, entry.Value ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
