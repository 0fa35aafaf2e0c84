/*
 * Looks up a stored procedure's parameter names by joining the SQL Server catalog views
 * sys.parameters and sys.procedures on object_id, returning them in the order the reader yields
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace CyvaNex.DataAccess
{
    public class CommonHelper
    {
        public static List<string> GetProcedureParameters(string connectString, string procedureName)
        {
            List<string> parameterList = new List<string>();

            using (SqlConnection connect = new SqlConnection(connectString))
            {
                // The match is on the bare procedure name, so same-named procedures in different
                // schemas all contribute rows, and no match gives an empty list.
                string sqlString = "select para.name from sys.parameters para, sys.procedures proce where proce.name = @procedureName and proce.object_id = para.object_id";
                SqlCommand sqlCommand = new SqlCommand(sqlString, connect);
                sqlCommand.CommandType = CommandType.Text;

                List<SqlParameter> sqlParameterList = new List<SqlParameter>();
                // A null name becomes DBNull; since name = NULL is never true in SQL, the result
                // is then an empty list.
                sqlParameterList.Add(new SqlParameter("@procedureName", (object)procedureName ?? DBNull.Value));

                SqlDataReader reader = SqlDataHelper.ExecuteDataReader(connect, sqlString, CommandType.Text, sqlParameterList);

                while (reader.Read())
                {
                    string para = reader["name"].ToString();
                    parameterList.Add(para);
                }
                reader.Close();
            }
            
            return parameterList;
        }
    }
}
