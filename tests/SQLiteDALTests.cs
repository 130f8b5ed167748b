/*
 * Runs SQLiteDAL against a temporary SQLite file holding one SCANCACHE table. The facts check that
 * values bind to named parameters in order of appearance, that a reader's disposal closes its
 * connection, and that a transactional batch commits whole or rolls back. Each instance creates
 * its table in the constructor and deletes the file in Dispose.
 */
using System;
using System.Data.Common;
using System.IO;
using FenreNex.DB;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The local database calls the BLL classes make (they themselves need App, which has no WPF to run on here).
    /// </summary>
    public class SQLiteDALTests : IDisposable
    {
        /// <summary>
        /// A new file for each test instance, so rows never leak between facts.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "dal-" + Guid.NewGuid().ToString("N") + ".db");
        readonly string connection;

        public SQLiteDALTests()
        {
            connection = string.Format("Data Source={0};", file);
            SQLiteDAL.ExecuteNonQuery(connection, "CREATE TABLE SCANCACHE (testId varchar(20), useTime varchar(20))");
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void ValuesBindToNamesInOrderOfAppearance()
        {
            // As CacheBLL does: insert with (testId, useTime), update with (useTime, testId).
            SQLiteDAL.ExecuteNonQuery(connection, "INSERT INTO SCANCACHE (testId, useTime) values (@testId, @useTime)", "t1", "monday");
            SQLiteDAL.ExecuteNonQuery(connection, "INSERT INTO SCANCACHE (testId, useTime) values (@testId, @useTime)", "t2", "monday");
            // Values bind by the order in which names appear in the SQL, not by matching names.
            // Here @useTime comes first and gets tuesday, then @testId gets t2, so exactly one row
            // changes.
            int changed = SQLiteDAL.ExecuteNonQuery(connection, "UPDATE SCANCACHE SET useTime = @useTime WHERE testId = @testId", "tuesday", "t2");

            Assert.Equal(1, changed);
            // The command's connection is kept so that its state can be checked after the reader
            // is disposed.
            var command = SQLiteDAL.CreateCommand(connection, "");
            var opened = command.Connection;
            using (var reader = SQLiteDAL.ExecuteReader(command, "SELECT * FROM SCANCACHE ORDER BY testId", null))
            {
                Assert.True(reader.Read());
                Assert.Equal("monday", reader["useTime"]);
                Assert.True(reader.Read());
                Assert.Equal("tuesday", reader["useTime"]);
                Assert.False(reader.Read());
            }
            // Disposing the reader closes the connection the command opened.
            Assert.Equal(System.Data.ConnectionState.Closed, opened.State);
        }

        [Fact]
        public void TransactionWritesAllRowsOrNone()
        {
            // Uses positional ? parameters. The count of 2 passed below gives the command two
            // parameters, which the loop sets for each id in args[0] with the shared value
            // args[1].
            Action<DbCommand, object[]> fill = (cmd, args) =>
            {
                cmd.CommandText = "insert into SCANCACHE values (?,?)";
                foreach (string testId in (string[])args[0])
                {
                    cmd.Parameters[0].Value = testId;
                    cmd.Parameters[1].Value = args[1];
                    cmd.ExecuteNonQuery();
                }
            };

            // Inserts rows a and b, both with useTime day.
            SQLiteDAL.ExecuteNonQueryByTransaction(connection, 2, fill, new[] { "a", "b" }, "day");
            Assert.Equal(2L, SQLiteDAL.ExecuteScalar(connection, "SELECT COUNT(*) FROM SCANCACHE WHERE useTime = 'day'"));

            Action<DbCommand, object[]> failing = (cmd, args) =>
            {
                fill(cmd, args);
                throw new InvalidOperationException("row failed");
            };
            // The batch inserts c and then throws. The exception reaches the caller, and the count
            // stays 2, so the insert of c was rolled back.
            Assert.Throws<InvalidOperationException>(() => SQLiteDAL.ExecuteNonQueryByTransaction(connection, 2, failing, new[] { "c" }, "day"));
            Assert.Equal(2L, SQLiteDAL.ExecuteScalar(connection, "SELECT COUNT(*) FROM SCANCACHE"));
        }
    }
}
