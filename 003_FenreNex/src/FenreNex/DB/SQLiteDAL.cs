namespace FenreNex.DB
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Runs SQL on the local SQLite database; each call opens and closes its own connection.
    /// </summary>
    public static class SQLiteDAL
    {
        /// <summary>
        /// values bind in order to the @names as they first appear in the SQL.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, string sql, params object[] values)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                addParameters(command, sql, values);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string connectionString, string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The command owns a new, still closed connection; ExecuteReader opens it.
        /// </summary>
        public static SQLiteCommand CreateCommand(string connectionString, string sql)
        {
            return new SQLiteCommand(sql, new SQLiteConnection(connectionString));
        }

        /// <summary>
        /// Disposing the reader closes the command's connection.
        /// </summary>
        public static IDataReader ExecuteReader(SQLiteCommand command, string sql, object[] values)
        {
            command.CommandText = sql;
            addParameters(command, sql, values);
            command.Connection.Open();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Gives fill one command with parameterCount positional parameters; fill sets its text
        /// and runs it once per row. All rows commit together, or none do.
        /// </summary>
        public static void ExecuteNonQueryByTransaction(string connectionString, int parameterCount, Action<DbCommand, object[]> fill, params object[] args)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    for (int i = 0; i < parameterCount; i++)
                        command.Parameters.Add(new SQLiteParameter());
                    fill(command, args);
                    transaction.Commit();
                }
            }
        }

        private static void addParameters(SQLiteCommand command, string sql, object[] values)
        {
            if (values == null)
                return;
            string[] names = Regex.Matches(sql, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue(names[i], values[i]);
        }
    }
}
