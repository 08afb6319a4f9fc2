/*
 * Wraps SQLite access for the data layer. Each Query, ExecuteSql or Scalar call opens a new
 * connection from the static ConnectionString, which must be set first. It binds values by
 * position as @p0, @p1 and onward, runs the statement, and disposes everything. Because
 * connections are never shared, consecutive calls do not share a transaction. Query returns a
 * DataTable inside its own DataSet, with column types taken from the values read, and SQLite
 * errors are rethrown as SqlMsgException carrying the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Torvoza.Core;

namespace Kingshop.Dal
{
    /// <summary>
    /// SQLite 数据库访问；参数依次命名为 @p0、@p1 ...
    /// </summary>
    public class Tool
    {
        /// <summary>
        /// 由调用方设置，例如 "Data Source=kingshop.db"
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// 用随程序发布的 Kingshop.sql 建表
        /// </summary>
        public static void CreateDatabase()
        {
            // The whole script runs as one ExecuteSql command, which Microsoft.Data.Sqlite
            // executes statement by statement.
            ExecuteSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Dal", "Kingshop.sql")));
        }

        public static DataTable GetTableALLData(string sql)
        {
            return Query(sql);
        }

        public static bool ExistsTable(string name)
        {
            return ConvertService.ConvertToInt(Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@p0", name)) > 0;
        }

        /// <summary>
        /// 新单号：前缀加表的下一个行号
        /// </summary>
        public static string NewID(string prefix, string table)
        {
            // The table name is written into the SQL text. When the highest rowid is 41 the result
            // is R00000042, and an empty table gives R00000001.
            return prefix + ConvertService.ConvertToInt(Scalar("SELECT IFNULL(MAX(rowid), 0) + 1 FROM " + table)).ToString("D8");
        }

        /// <summary>
        /// count 个参数名，从 @p{start} 起，以逗号分隔（用于 IN 列表）
        /// </summary>
        public static string Parameters(int start, int count)
        {
            // Parameters(2, 3) gives "@p2, @p3, @p4", and a count of 0 gives an empty string.
            return string.Join(", ", Enumerable.Range(start, count).Select(i => "@p" + i));
        }

        public static DataTable Query(string sql, params object[] values)
        {
            return Run(sql, values, cmd =>
            {
                // Each result gets its own DataSet, which callers rely on when they return
                // dt.DataSet or move the table into another set.
                DataTable dt = new DataSet().Tables.Add();
                // 逐行读入，不带源表的主键：Load 会按主键合并联接出的重复行
                var rows = new List<object[]>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    // 列类型按读到的值定：NUMERIC 列整数存为整数、小数存为实数，兼有时取实数
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var types = rows.Select(r => r[i].GetType()).Where(t => t != typeof(DBNull)).Distinct().ToList();
                        // A column holding 3 and 2.5 becomes double, one holding 3 and 'x' becomes
                        // object, and an all-null column falls back to its declared field type.
                        dt.Columns.Add(reader.GetName(i), types.Count == 0 ? reader.GetFieldType(i) : types.Count == 1 ? types[0]
                            : types.All(t => t == typeof(long) || t == typeof(double)) ? typeof(double) : typeof(object));
                    }
                }
                // Rows are added only after the columns exist, because the column types depend on
                // every value read.
                rows.ForEach(r => dt.Rows.Add(r));
                return dt;
            });
        }

        public static int ExecuteSql(string sql, params object[] values)
        {
            return Run(sql, values, cmd => cmd.ExecuteNonQuery());
        }

        public static object Scalar(string sql, params object[] values)
        {
            return Run(sql, values, cmd => cmd.ExecuteScalar());
        }

        private static T Run<T>(string sql, object[] values, Func<SqliteCommand, T> action)
        {
            try
            {
                using (var conn = new SqliteConnection(ConnectionString))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        // A null becomes DBNull, so SQL tests such as @p0 IS NULL work.
                        cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    }
                    return action(cmd);
                }
            }
            catch (SqliteException ex)
            {
                // Only SqliteException is wrapped; any other exception passes through unchanged.
                throw new SqlMsgException(ex.Message, sql, ex);
            }
        }
    }
}
