// 替身: 代替 SQL Server(此处不能安装)。连接是 SQLite 连接, 命令把本项目所发的 T-SQL 译为 SQLite 的 SQL, 由 SQLite 完成实际工作。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// SQL Server 的替身(ConnectionString 为 "Data Source=文件")。
    /// </summary>
    public class SqlServerStandIn : DbProviderFactory
    {
        public static readonly SqlServerStandIn Instance = new SqlServerStandIn();

        private static readonly string[] DateFormats = new string[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };

        public override DbConnection CreateConnection()
        {
            return new TSqlConnection();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        private class TSqlConnection : SqliteConnection
        {
            /// <summary>
            /// 不用连接池: 连接关闭时临时表随之消失, 如 SQL Server 的 ##表随会话消失。
            /// </summary>
            public override string ConnectionString
            {
                get { return base.ConnectionString; }
                // Pooling is always turned off here, whereas SqlClient pools connections by
                // default.
                set { base.ConnectionString = value + ";Pooling=False"; }
            }

            public override SqliteCommand CreateCommand()
            {
                return new TSqlCommand { Connection = this };
            }
        }

        private class TSqlCommand : SqliteCommand
        {
            /// <summary>
            /// 翻译后执行: 去掉 GO 行; ISNULL 为 IFNULL; SELECT ... INTO [##表] 为临时表; IF EXISTS(查询) 语句 ELSE 语句。
            /// </summary>
            public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
            {
                string sql = Regex.Replace(CommandText, @"^\s*GO\s*$", string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bSELECT\s+(.*?)\s+INTO\s+(\[##\w+\])", "CREATE TEMP TABLE $2 AS SELECT $1", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Only a command that is one whole IF EXISTS(...) ... ELSE ... statement is
                // handled, its condition run as a separate query; SQL Server accepts IF anywhere
                // in a batch.
                Match match = Regex.Match(sql, @"^\s*IF\s+EXISTS\s*\((.*)\)\s+(.*?)\s+ELSE\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    CommandText = "SELECT EXISTS(" + match.Groups[1].Value + ")";
                    sql = Convert.ToInt64(base.ExecuteScalar()) == 1 ? match.Groups[2].Value : match.Groups[3].Value;
                }
                CommandText = sql;
                return base.ExecuteReader(behavior);
            }

            /// <summary>
            /// 结果保留 SQL Server 的类型: 全为日期文本的列为 DateTime 列; 值不做改变(整数与小数同列时列为 object)。
            /// </summary>
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                DataTable table = new DataTable();
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader reader = ExecuteReader(behavior))
                {
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object[] column = rows.Select(values => values[i]).Where(value => value != DBNull.Value).ToArray();
                        // Types come from the values, not the SQL: an all-null column becomes
                        // object and integers arrive as Int64, unlike SQL Server's declared column
                        // types.
                        Type type = column.Select(value => value.GetType()).Distinct().Count() == 1 ? column[0].GetType() : typeof(object);
                        if (type == typeof(string) && column.All(value => DateTime.TryParseExact((string)value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)))
                        {
                            type = typeof(DateTime);
                            foreach (object[] values in rows.Where(values => values[i] != DBNull.Value))
                                values[i] = DateTime.ParseExact((string)values[i], DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
                        }
                        table.Columns.Add(reader.GetName(i), type);
                    }
                }
                foreach (object[] values in rows)
                    table.Rows.Add(values);
                return table.CreateDataReader();
            }
        }
    }
}
