// Stand-in for Microsoft SQL Server, for TALDAREN's tests and example: on 127.0.0.1 it speaks the
// part of TDS 7.4 that System.Data.SqlClient uses (no encryption, any login) and runs each SQL
// batch in one in-memory SQLite database, answering with its rows, changed-row count or error.
// Usage: SqlServer [port, default 1433] [file.sql ...]; the files are run at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace TALDAREN.Stubs
{
    public static class CSqlServer
    {
        public static void Main(string[] args)
        {
            int nPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
            Start(nPort, args.Skip(1).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + nPort);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs the files into a new database and serves it from background threads.
        public static void Start(int nPort, params string[] arSqlFiles)
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            foreach (string strFile in arSqlFiles)
            {
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(strFile);
                cmd.ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(TcpClient client, SqliteConnection db)
        {
            try
            {
                client.NoDelay = true;
                Stream s = client.GetStream();
                while (true)
                {
                    MemoryStream msg = new MemoryStream();
                    byte[] arHead = new byte[8];
                    do
                    {
                        s.ReadExactly(arHead);
                        byte[] arBody = new byte[(arHead[2] << 8 | arHead[3]) - 8];
                        s.ReadExactly(arBody);
                        msg.Write(arBody);
                    } while ((arHead[1] & 1) == 0);
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    // Only prelogin, login and SQL batch messages get a reply in this stub; any
                    // other message, such as an RPC request or an attention, gets no answer at
                    // all, where SQL Server answers both.
                    if (arHead[0] == 0x12)
                    {
                        w.Write(new byte[] { 0, 0, 0x0B, 0, 6, 1, 0, 0x11, 0, 1, 0xFF, 0x0F, 0, 0, 0, 0, 0, 2 });
                    }
                    else if (arHead[0] == 0x10)
                    {
                        // Any login gets this success reply whatever user, password or database it
                        // names, and every connection shares the one SQLite database, unlike SQL
                        // Server, which checks the login and opens the database asked for.
                        w.Write(new byte[] { 0xAD, 26, 0, 1, 0x74, 0, 0, 4 });
                        WriteName(w, "stand-in");
                        w.Write(15);
                        WriteDone(w, 0, 0, 0);
                    }
                    else if (arHead[0] == 0x01)
                    {
                        byte[] arBatch = msg.ToArray();
                        int nHeaders = BitConverter.ToInt32(arBatch, 0);
                        lock (db)
                        {
                            RunBatch(w, db, Encoding.Unicode.GetString(arBatch, nHeaders, arBatch.Length - nHeaders));
                        }
                    }
                    Send(s, reply.ToArray());
                }
            }
            catch (Exception)
            {
                client.Close();
            }
        }

        private static void RunBatch(BinaryWriter w, SqliteConnection db, string strSQL)
        {
            long nWhole = 0;
            try
            {
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = strSQL;
                using (SqliteDataReader sdr = cmd.ExecuteReader())
                {
                    do
                    {
                        if (sdr.FieldCount > 0)
                        {
                            WriteResult(w, sdr);
                            nWhole = w.BaseStream.Length;
                        }
                    } while (sdr.NextResult());
                    WriteDone(w, 0x10, 0, Math.Max(0, sdr.RecordsAffected));
                }
            }
            catch (Exception ex)
            {
                // Drops what a failing result had written, so the ERROR follows whole results only.
                w.BaseStream.SetLength(nWhole);
                byte[] arMsg = Encoding.Unicode.GetBytes(ex.Message);
                w.Write((byte)0xAA);
                w.Write((ushort)(arMsg.Length + 14));
                // Every failure goes out as error 50000 with the SQLite message, where SQL Server
                // gives each kind of error its own number and text.
                w.Write(50000);
                w.Write((short)0x1001); // state 1, class 16
                w.Write((ushort)ex.Message.Length);
                w.Write(arMsg);
                w.Write((short)0);
                w.Write(1);
                WriteDone(w, 2, 0, 0);
            }
        }

        // A column goes as DATETIMN when its declared type names a date or time, else as INTN when
        // all its values are integers, FLTN when all are numbers, NVARCHAR otherwise.
        private static void WriteResult(BinaryWriter w, SqliteDataReader sdr)
        {
            int nCols = sdr.FieldCount;
            byte[] arTypes = new byte[nCols];
            List<object[]> rows = new List<object[]>();
            while (sdr.Read())
            {
                object[] arRow = new object[nCols];
                sdr.GetValues(arRow);
                rows.Add(arRow);
            }
            w.Write((byte)0x81);
            w.Write((ushort)nCols);
            for (int n = 0; n < nCols; n++)
            {
                IEnumerable<object> values = rows.Select(r => r[n]).Where(v => !(v is DBNull));
                string strDeclared = sdr.GetDataTypeName(n).ToUpperInvariant();
                arTypes[n] = (byte)(strDeclared.Contains("DATE") || strDeclared.Contains("TIME") ? 0x6F
                    : values.All(v => v is long) ? 0x26 : values.All(v => v is long || v is double) ? 0x6D : 0xE7);
                w.Write(0);
                w.Write((ushort)1);
                w.Write(arTypes[n] == 0xE7 ? new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 } : new byte[] { arTypes[n], 8 });
                WriteName(w, sdr.GetName(n));
            }
            foreach (object[] arRow in rows)
            {
                w.Write((byte)0xD1);
                for (int n = 0; n < nCols; n++)
                {
                    object value = arRow[n];
                    if (arTypes[n] == 0xE7)
                    {
                        byte[] arText = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.Write(value is DBNull ? (ushort)0xFFFF : (ushort)arText.Length);
                        w.Write(arText);
                    }
                    else if (value is DBNull)
                    {
                        w.Write((byte)0);
                    }
                    else if (arTypes[n] == 0x6F)
                    {
                        DateTime dt = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                        w.Write((byte)8);
                        w.Write((dt.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)(dt.TimeOfDay.Ticks * 3 / 100000));
                    }
                    else
                    {
                        w.Write((byte)8);
                        w.Write(arTypes[n] == 0x26 ? (long)value : BitConverter.DoubleToInt64Bits(Convert.ToDouble(value)));
                    }
                }
            }
            WriteDone(w, 0x11, 0xC1, rows.Count);
        }

        private static void WriteDone(BinaryWriter w, ushort nStatus, ushort nCommand, long nRows)
        {
            w.Write((byte)0xFD);
            w.Write(nStatus);
            w.Write(nCommand);
            w.Write(nRows);
        }

        private static void WriteName(BinaryWriter w, string strName)
        {
            w.Write((byte)strName.Length);
            w.Write(Encoding.Unicode.GetBytes(strName));
        }

        private static void Send(Stream s, byte[] arData)
        {
            for (int nOffset = 0, nPacket = 1; nOffset < arData.Length; nOffset += 4088, nPacket++)
            {
                int nLength = Math.Min(4088, arData.Length - nOffset);
                byte[] arPacket = new byte[nLength + 8];
                arPacket[0] = 4;
                arPacket[1] = (byte)(nOffset + nLength == arData.Length ? 1 : 0);
                arPacket[2] = (byte)((nLength + 8) >> 8);
                arPacket[3] = (byte)(nLength + 8);
                arPacket[6] = (byte)nPacket;
                Array.Copy(arData, nOffset, arPacket, 8, nLength);
                s.Write(arPacket);
            }
        }
    }
}
