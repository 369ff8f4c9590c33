/*
 * Wraps an ADO.NET provider chosen at run time through the static ProviderFactory and
 * ConnectionString, and runs text or parameterized commands through one private Execute helper.
 * The public ExecuteNonQuery, ExecuteScalar and ExecuteQueryDataTable overloads differ only in the
 * delegate they hand to Execute, and the string overloads first wrap the text in a CommandStruct
 * of type Text. Execute opens the connection lazily on first use and, unless ManualConnection is
 * true, closes it in a finally block after every command, so a caller that sets ManualConnection
 * must call Close itself.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Dorvitec.DB
{
    /// <summary>
    /// 数据访问(数据库由使用本库的程序通过 ProviderFactory、ConnectionString 选定)。
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// Null until the first command; Execute creates and opens it, and Close sets it back to
        /// null so the next command opens a new one.
        /// </summary>
        private DbConnection connection;

        /// <summary>
        /// 数据库提供程序(生产环境为 SQL Server 的)。
        /// </summary>
        public static DbProviderFactory ProviderFactory { get; set; }

        /// <summary>
        /// 连接字符串。
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// false:每次执行各自打开、关闭连接; true:第一次执行打开的连接保持到 Close()。
        /// </summary>
        public bool ManualConnection { get; set; }

        /// <summary>
        /// 参数类型。
        /// </summary>
        public enum DataType
        {
            CharType,
            IntType
        }

        /// <summary>
        /// 命令。
        /// </summary>
        public struct CommandStruct
        {
            public string CommandText;
            public IDataParameter[] Parameters;
            public CommandType CommandType;
        }

        /// <summary>
        /// 创建参数。
        /// </summary>
        public IDataParameter AddParameter(string name, DataType type)
        {
            DbParameter parm = ProviderFactory.CreateParameter();
            parm.ParameterName = name;
            // Only two types are mapped: IntType gives Int32 and any other value, CharType
            // included, gives String.
            parm.DbType = type == DataType.IntType ? DbType.Int32 : DbType.String;
            return parm;
        }

        /// <summary>
        /// 执行命令, 返回影响的行数。
        /// </summary>
        public int ExecuteNonQuery(string commandText)
        {
            return ExecuteNonQuery(GetCommandStruct(commandText));
        }

        public int ExecuteNonQuery(CommandStruct commandStruct)
        {
            return Execute(commandStruct, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// 执行查询, 返回第一行第一列, 没有时返回 null。
        /// </summary>
        public object ExecuteScalar(CommandStruct commandStruct)
        {
            return Execute(commandStruct, command => command.ExecuteScalar());
        }

        /// <summary>
        /// 执行查询, 返回结果表。
        /// </summary>
        public DataTable ExecuteQueryDataTable(string commandText)
        {
            return ExecuteQueryDataTable(GetCommandStruct(commandText));
        }

        public DataTable ExecuteQueryDataTable(CommandStruct commandStruct)
        {
            return Execute(commandStruct, command =>
            {
                DataTable dt = new DataTable();
                // The reader is disposed before the table is returned, so Load must pull every row
                // first; the command itself is disposed by Execute.
                using (DbDataReader reader = command.ExecuteReader())
                {
                    dt.Load(reader);
                }
                return dt;
            });
        }

        /// <summary>
        /// 关闭连接。
        /// </summary>
        public void Close()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        private static CommandStruct GetCommandStruct(string commandText)
        {
            CommandStruct commandStruct = new CommandStruct();
            commandStruct.CommandText = commandText;
            commandStruct.CommandType = CommandType.Text;
            return commandStruct;
        }

        private T Execute<T>(CommandStruct commandStruct, Func<DbCommand, T> execute)
        {
            try
            {
                if (connection == null)
                {
                    connection = ProviderFactory.CreateConnection();
                    connection.ConnectionString = ConnectionString;
                    connection.Open();
                }
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = commandStruct.CommandText;
                    command.CommandType = commandStruct.CommandType;
                    if (commandStruct.Parameters != null)
                    {
                        foreach (IDataParameter parm in commandStruct.Parameters)
                            command.Parameters.Add(parm);
                    }
                    return execute(command);
                }
            }
            finally
            {
                // Runs even when the command throws, so with ManualConnection false a failed
                // command does not leave the connection open; with it true the connection stays
                // for the next call.
                if (!ManualConnection)
                    Close();
            }
        }
    }
}
