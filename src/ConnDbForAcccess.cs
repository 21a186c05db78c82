/*
 * Runs text SQL queries over one SqlConnection that each constructor opens at once, so queries
 * work without calling Open first. Each query method builds its own SqlCommand on that shared
 * connection and reads the result with a SqlDataReader. It closes the reader before returning,
 * which leaves the connection free for the next command. Rows are chosen by their zero-based
 * position in the result, not by a key.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace TALDAREN
{
    public class ConnDbForAcccess
    {
        private string connectionString;
        protected SqlConnection con;

        /// <summary>
        /// Opens immediately with a fixed string for the local default instance; if the server is
        /// unreachable, Open throws and no object is created.
        /// </summary>
        public ConnDbForAcccess()
        { 
            con = new SqlConnection();
            con.ConnectionString = "Server=.;Database=test;user id=sa ;password=<password>";
            connectionString = con.ConnectionString;
            con.Open();
        }

        public ConnDbForAcccess(string newConnectionString)
        {
            con = new SqlConnection();
            con.ConnectionString = newConnectionString;
            connectionString = con.ConnectionString;
            con.Open();
        }
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
        }

        /// <summary>
        /// Returns the last column of the row at position nDeviceIndex. For example, with
        /// nDeviceIndex 2, rows 0 and 1 only raise nRead to 2, and the third row is returned. With
        /// fewer rows, the result is DateTime.MinValue. A last column that is not a DateTime, such
        /// as NULL, makes the cast throw.
        /// </summary>
        public DateTime GetDataTime(string strSQL, int nDeviceIndex = 0)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = strSQL;
            using SqlDataReader sdr = cmd.ExecuteReader();
            int nRead = 0;
            while (sdr.Read())
            {
                if (nRead == nDeviceIndex)
                {
                    for (int n = 0; n < sdr.FieldCount; n++)
                    {
                        if (n == sdr.FieldCount - 1)
                        {
                            DateTime dt = (DateTime)sdr[n];
                            sdr.Close();
                            return dt;
                        }
                    }
                }
                else
                {
                    nRead++;
                }
            }
            sdr.Close();
            return DateTime.MinValue;
        }

        /// <summary>
        /// Fills the caller's array in place from the chosen row and returns whether that row
        /// existed. Extra columns are skipped, unfilled entries keep their old values, and
        /// unparsable values become 0.0.
        /// </summary>
        public bool GetData(string strSQL, double[] dbDataAry, int nDeviceIndex)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = strSQL;
            using SqlDataReader sdr = cmd.ExecuteReader();
            int nRead = 0;
            bool bRet = false;
            while (sdr.Read())
            {
                if (nRead == nDeviceIndex)
                {
                    bRet = true;
                    for (int n = 0; n < sdr.FieldCount; n++)
                    {
                        if (n < dbDataAry.Length)
                        {
                            try
                            {
                                dbDataAry[n] = double.Parse(sdr[n].ToString());
                            }
                            catch
                            {
                                dbDataAry[n] = 0.0;
                            }
                        }
                    }
                    nRead++;
                }
                else
                {
                    nRead++;
                }
            }
            sdr.Close();
            return bRet;
        }

        /// <summary>
        /// Any failure also returns 0, so an empty result and an error look the same.
        /// </summary>
        public int ReturnSqlRowCount(string strSQL)
        {
            int nRowCount=0;
            try
            {

                SqlCommand cmd1 = new SqlCommand();
                cmd1.Connection = con;
                cmd1.CommandType = System.Data.CommandType.Text;
                cmd1.CommandText = strSQL;
                using SqlDataReader sdr = cmd1.ExecuteReader();
                while (sdr.Read())
                {
                    nRowCount++;
                }
                sdr.Close();
            }
            catch
            {
                nRowCount = 0;
            }
            return nRowCount;

        } 


        /// <summary>
        /// Takes FieldCount only while reading rows, so a query with no rows returns 0 even if it
        /// has columns.
        /// </summary>
        public int ReturnSqlColCount(string strSQL)
        {
            int nColCount=0;
            try
            {

                SqlCommand cmd1 = new SqlCommand();
                cmd1.Connection = con;
                cmd1.CommandType = System.Data.CommandType.Text;
                cmd1.CommandText = strSQL;
                using SqlDataReader sdr = cmd1.ExecuteReader();
                while (sdr.Read())
                {
                    nColCount = sdr.FieldCount;
                }
                sdr.Close();
            }
            catch
            {
                nColCount = 0;
            }
            return nColCount;

        } 


        /// <summary>
        /// Opens only a closed connection; a failed Open throws rather than returning false.
        /// </summary>
        public bool Open()
        {
            if (con.State == System.Data.ConnectionState.Closed)
            {
                con.Open();
            }
            return true;
        }

        /// <summary>
        /// Closes only an open connection, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (con.State == System.Data.ConnectionState.Open)
            {
                con.Close();
            }
        }
    }
}
