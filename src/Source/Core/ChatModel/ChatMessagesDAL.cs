/*
 * Stores chat history in a SQLite file with one ChatMessages table holding the other party's
 * account, send time and message bytes. Every operation goes through Execute, which opens a fresh
 * connection, runs one command and disposes both, so an instance holds only the connection string
 * and calls share no transaction. The constructor creates the table if needed, Add inserts one
 * record and GetMesCountPage reads one page newest first with the account's total count.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    ///     聊天记录的SQLite数据库操作
    /// </summary>
    public class ChatMessagesDAL
    {
        #region Variable member

        /// <summary>
        ///     连接字符串
        /// </summary>
        private readonly string m_ConnectionString;

        #endregion

        #region Method

        /// <summary>
        ///     构造函数，数据库文件或表不存在则创建
        /// </summary>
        /// <param name="path">数据库文件路径</param>
        public ChatMessagesDAL(string path)
        {
            // The builder turns the path into a valid connection string; opening in the default
            // mode creates a missing file.
            m_ConnectionString = new SqliteConnectionStringBuilder {DataSource = path}.ToString();
            Execute("CREATE TABLE IF NOT EXISTS ChatMessages (Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                    "Account TEXT NOT NULL, SendTime INTEGER NOT NULL, Message BLOB NOT NULL)",
                    cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        ///     添加一条聊天记录
        /// </summary>
        /// <param name="model"></param>
        public void Add(ChatMessageModel model)
        {
            Execute("INSERT INTO ChatMessages (Account, SendTime, Message) VALUES ($account, $time, $message)",
                    cmd =>
                        {
                            cmd.Parameters.AddWithValue("$account", model.Account);
                            // Stored as Ticks; reading back through new DateTime(ticks) gives
                            // DateTimeKind.Unspecified.
                            cmd.Parameters.AddWithValue("$time", model.SendTime.Ticks);
                            cmd.Parameters.AddWithValue("$message", model.Message);
                            cmd.ExecuteNonQuery();
                        });
        }

        /// <summary>
        ///     分页读取聊天记录，第0页为最新的一页，最新的在前
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="account">对方的帐号</param>
        /// <returns></returns>
        public List<ChatMessageModel> GetMesCountPage(int pageIndex, int pageSize, string account)
        {
            var list = new List<ChatMessageModel>();
            // The subquery repeats the account's total on every row and fills SunCount; an empty
            // page gives an empty list and no count. Id DESC puts the later insert first when
            // times are equal.
            Execute("SELECT Account, SendTime, Message, " +
                    "(SELECT COUNT(*) FROM ChatMessages WHERE Account = $account) " +
                    "FROM ChatMessages WHERE Account = $account " +
                    "ORDER BY SendTime DESC, Id DESC LIMIT $size OFFSET $offset",
                    cmd =>
                        {
                            cmd.Parameters.AddWithValue("$account", account);
                            cmd.Parameters.AddWithValue("$size", pageSize);
                            // Page 2 with size 20 skips 40 rows and returns rows 41 to 60 counting
                            // from the newest.
                            cmd.Parameters.AddWithValue("$offset", pageIndex * pageSize);
                            using (SqliteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    list.Add(new ChatMessageModel
                                        {
                                            Account = reader.GetString(0),
                                            SendTime = new DateTime(reader.GetInt64(1)),
                                            Message = (byte[]) reader[2],
                                            SunCount = reader.GetInt32(3)
                                        });
                                }
                            }
                        });
            return list;
        }

        /// <summary>
        ///     打开连接执行命令
        /// </summary>
        private void Execute(string sql, Action<SqliteCommand> run)
        {
            using (var connection = new SqliteConnection(m_ConnectionString))
            {
                connection.Open();
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // The callback runs while the connection is open, so a reader must be consumed
                    // inside it.
                    run(cmd);
                }
            }
        }

        #endregion
    }
}
