using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using TALDAREN.Stubs;
using Xunit;

namespace TALDAREN
{
    /// <summary>
    /// Starts the SQL Server stand-in on 1433 once for the test run, with the table of test.sql.
    /// </summary>
    public class CSqlServerFixture
    {
        public CSqlServerFixture()
        {
            CSqlServer.Start(1433, "test.sql");
        }
    }

    /// <summary>
    /// Tying the fixture to this collection makes xUnit build it once for all classes marked db and
    /// run them one after another, so port 1433 is claimed only once.
    /// </summary>
    [CollectionDefinition("db")]
    public class CDbCollection : ICollectionFixture<CSqlServerFixture>
    {
    }

    [Collection("db")]
    public class ConnDbForAcccessTest
    {
        private const string m_strSQL = "SELECT device, value, note, stamp FROM reading ORDER BY device";

        [Fact]
        public void Constructors_ConnectOrThrow()
        {
            const string strConn = "Server=localhost,1433;Database=test;user id=sa;password=secret";
            ConnDbForAcccess dbDefault = new ConnDbForAcccess();
            ConnDbForAcccess dbGiven = new ConnDbForAcccess(strConn);
            Assert.Equal("Server=.;Database=test;user id=sa ;password=<password>", dbDefault.ConnectionString);
            Assert.Equal(strConn, dbGiven.ConnectionString);
            Assert.Equal(3, dbDefault.ReturnSqlRowCount(m_strSQL));
            Assert.Equal(3, dbGiven.ReturnSqlRowCount(m_strSQL));

            // Port 0 lets the system pick a free port, and stopping the listener leaves nothing
            // there, so the constructor, which connects at once, fails with SqlException; Connect
            // Timeout=2 keeps that wait short.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Throws<SqlException>(() => new ConnDbForAcccess("Server=localhost," + nPort + ";Connect Timeout=2"));
        }

        [Fact]
        public void GetData_FillsFromRowAtIndex()
        {
            ConnDbForAcccess db = new ConnDbForAcccess();
            double[] dbData = { 9, 9, 9 };
            Assert.True(db.GetData(m_strSQL, dbData, 1));
            // Three slots for four columns means only device, value and note are read, and the
            // text note comes back as 0.
            Assert.Equal(new[] { 2, 2.5, 0.0 }, dbData);
            double[] dbWide = { 9, 9, 9, 9, 9 };
            Assert.True(db.GetData("SELECT device, value FROM reading ORDER BY device", dbWide, 2));
            // Slots beyond the query's two columns keep their old contents.
            Assert.Equal(new[] { 3, 3.5, 9, 9, 9 }, dbWide);
            Assert.False(db.GetData(m_strSQL, dbData, 3));
            Assert.False(db.GetData(m_strSQL, dbData, -1));
        }

        [Fact]
        public void GetDataTime_GivesStampOfRowAtIndex()
        {
            ConnDbForAcccess db = new ConnDbForAcccess();
            Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), db.GetDataTime(m_strSQL, 0));
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), db.GetDataTime(m_strSQL, 1));
            // An index past the last row gives DateTime.MinValue rather than an exception, while a
            // query with no date column throws InvalidCastException; the row count after it shows
            // the connection still works.
            Assert.Equal(DateTime.MinValue, db.GetDataTime(m_strSQL, 3));
            Assert.Throws<InvalidCastException>(() => db.GetDataTime("SELECT device, note FROM reading", 0));
            Assert.Equal(3, db.ReturnSqlRowCount(m_strSQL));
        }

        [Fact]
        public void ReturnSqlCounts_CountOrZeroOnFailure()
        {
            ConnDbForAcccess db = new ConnDbForAcccess();
            Assert.Equal(0, db.ReturnSqlRowCount("SELECT * FROM missing"));
            Assert.Equal(0, db.ReturnSqlColCount("SELECT * FROM missing"));
            Assert.Equal(3, db.ReturnSqlRowCount(m_strSQL));
            Assert.Equal(4, db.ReturnSqlColCount(m_strSQL));
        }

        [Fact]
        public void CloseThenOpen_QueriesAgain()
        {
            ConnDbForAcccess db = new ConnDbForAcccess();
            db.Close();
            Assert.Equal(0, db.ReturnSqlRowCount(m_strSQL));
            Assert.True(db.Open());
            Assert.Equal(3, db.ReturnSqlRowCount(m_strSQL));
        }
    }
}
