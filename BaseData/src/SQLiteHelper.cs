using Microsoft.Data.Sqlite;
using System.Data;
using System.Data.Common;

namespace BaseData
{
    /// <summary>
    /// SQLite 查询（Microsoft.Data.Sqlite，系统的 sqlite3 库）
    /// </summary>
    public static class SQLiteHelper
    {
        /// <summary>
        /// 连接串只取 Data Source 与 Password，其它关键字（Initial Catalog、Integrated Security、Max Pool Size）不用
        /// </summary>
        public static DataSet Query(string connectionString, string sql)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var builder = new SqliteConnectionStringBuilder { DataSource = (string)given["Data Source"] };
            object password;
            if (given.TryGetValue("Password", out password))
            {
                builder.Password = (string)password;
            }
            var ds = new DataSet();
            using (var connection = new SqliteConnection(builder.ToString()))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                ds.Tables.Add(table);
            }
            return ds;
        }
    }
}
