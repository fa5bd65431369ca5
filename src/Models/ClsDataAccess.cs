/*
 * Gives the models two calls, a non-query and a reader. Each opens its own SQLite connection and
 * closes it before returning.
 */
using CommonClass;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace WebiDEAL.Models
{
    /// <summary>
    /// Runs SQL on the database of the ConnectionString setting. The values bind in order as
    /// @p0, @p1, ...; a null value binds as NULL.
    /// </summary>
    public static class ClsDataAccess
    {
        public static void FunPubExecute(string strSql, params object[] values)
        {
            using (SqliteCommand objCmd = FunPriCommand(strSql, values))
            using (objCmd.Connection)
            {
                objCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows are mapped while the reader is open and returned as a list, so funRow must copy
        /// values out rather than keep the reader.
        /// </summary>
        public static List<T> FunPubSelect<T>(string strSql, Func<SqliteDataReader, T> funRow, params object[] values)
        {
            List<T> lstRows = new List<T>();
            using (SqliteCommand objCmd = FunPriCommand(strSql, values))
            using (objCmd.Connection)
            using (SqliteDataReader objReader = objCmd.ExecuteReader())
            {
                while (objReader.Read())
                {
                    lstRows.Add(funRow(objReader));
                }
            }
            return lstRows;
        }

        private static SqliteCommand FunPriCommand(string strSql, object[] values)
        {
            SqliteConnection objCon = new SqliteConnection(Config.Get("ConnectionString"));
            objCon.Open();
            SqliteCommand objCmd = new SqliteCommand(strSql, objCon);
            // Positional binding: the i-th value becomes @p followed by i. An empty values array
            // binds nothing.
            for (int i = 0; i < values.Length; i++)
            {
                objCmd.Parameters.AddWithValue("@p" + i.ToString(), values[i] ?? DBNull.Value);
            }
            return objCmd;
        }
    }
}
