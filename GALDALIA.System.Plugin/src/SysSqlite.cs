/*
 * Runs SQL against a SQLite file. Each call opens its own connection from the given path, builds a
 * command with named parameters, runs it and disposes the connection, so nothing is kept between
 * calls.
 */
using System.Collections.Generic;
using System.Data;
using GALDALIA.Plugin.Core;
using Mono.Data.Sqlite;

namespace GALDALIA.System.Plugin
{
    /// <summary>
    /// SQLite数据库（Mono.Data.Sqlite），参数按名称绑定
    /// </summary>
    [PluginExport(Name = "SysSqlite", Sort = 0)]
    public class SysSqlite : IPlugin, IDatabase
    {
        public IPluginHost Host { get; set; }

        public void CreateDatabase(string dbFilePath)
        {
            SqliteConnection.CreateFile(dbFilePath);
        }

        public DataSet GetDataset(string sql, string dbFilePath, IDictionary<string, object> parameters)
        {
            using (var connection = Open(dbFilePath))
            using (var adapter = new SqliteDataAdapter(Command(connection, sql, parameters)))
            {
                var dataSet = new DataSet();
                // Fill adds one DataTable per result set in order, so a batch of two SELECTs gives
                // Tables[0] and Tables[1].
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        public int RunSql(string sql, string dbFilePath, IDictionary<string, object> parameters)
        {
            using (var connection = Open(dbFilePath))
            {
                // Returns the affected-row count that ExecuteNonQuery reports for statements such
                // as INSERT, UPDATE and DELETE.
                return Command(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        private static SqliteConnection Open(string dbFilePath)
        {
            var connection = new SqliteConnection("Data Source=" + dbFilePath);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
        {
            var command = new SqliteCommand(sql, connection);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Keys must match the names used in the SQL, such as @id for WHERE id = @id; a
                    // null dictionary adds none.
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
            }
            return command;
        }
    }
}
