using System;
using System.Data;
using System.Data.SqlClient;

namespace HLS.BLL
{
    /// <summary>
    /// Runs the program's SQL against its database: SQL text, or a procedure with its parameters
    /// given as name and value pairs.
    /// </summary>
    public class DB
    {
        public static string ConnectionString = "";

        public static DataTable GetData(string query)
        {
            return Execute(CommandType.Text, query);
        }

        public static DataTable GetData(string procedure, params string[] nameValuePairs)
        {
            return Execute(CommandType.StoredProcedure, procedure, nameValuePairs);
        }

        /// <summary>SQL text or a procedure, with @parameters given as name and value pairs (a null value is NULL).</summary>
        public static DataTable Execute(CommandType type, string text, params string[] nameValuePairs)
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(text, con))
            {
                cmd.CommandType = type;
                for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                    cmd.Parameters.AddWithValue(nameValuePairs[i], (object)nameValuePairs[i + 1] ?? DBNull.Value);
                new SqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }
    }
}
