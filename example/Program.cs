/*
 * Turns each row of the reading table into one tag per device, then prints each device's latest
 * value, the value before it, how many readings it had and its latest stamp. Rows come in stamp
 * order, so each tag's setValue calls and the overwritten stamp entry end on the newest reading.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN
{
    /// <summary>
    /// Reads the readings table into one tag a device, as the gateway does, and prints the packet.
    /// The first argument, if any, is the connection string.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            const string strSQL = "SELECT device, value, stamp FROM reading ORDER BY stamp";
            ConnDbForAcccess db = args.Length > 0 ? new ConnDbForAcccess(args[0]) : new ConnDbForAcccess();
            Console.WriteLine("Connected with " + db.ConnectionString);
            int nRows = db.ReturnSqlRowCount(strSQL);
            // The buffer is sized by the query's column count, and GetData fills it in column
            // order, so index 0 is the device and index 1 the value.
            double[] dbDataAry = new double[db.ReturnSqlColCount(strSQL)];
            CPacket packet = new CPacket();
            Dictionary<int, DateTime> stamps = new Dictionary<int, DateTime>();
            for (int n = 0; n < nRows; n++)
            {
                db.GetData(strSQL, dbDataAry, n);
                int nID = (int)dbDataAry[0];
                // A device seen before reuses its tag, so tags stay in the order of each device's
                // first reading.
                CTag tag = packet.m_arTagList.Find(t => t.NID == nID);
                if (tag == null)
                {
                    tag = new CTag();
                    tag.NID = nID;
                    packet.m_arTagList.Add(tag);
                }
                tag.setValue(dbDataAry[1]);
                stamps[nID] = db.GetDataTime(strSQL, n);
            }
            foreach (CTag tag in packet.m_arTagList)
            {
                Console.WriteLine("device {0}: value {1}, previous {2}, updates {3}, last stamp {4:yyyy-MM-dd HH:mm:ss}",
                    tag.NID, tag.DbValue, tag.DbLastValue, tag.NUpdateCount, stamps[tag.NID]);
            }
            db.Close();
        }
    }
}
