/*
 * Appends entries to one text file per day, named by the date, in a Log folder under the program's
 * base directory. The exception overloads append the full exception text, and the last overload
 * also appends the SQL.
 */
using System;
using System.IO;

namespace CommonExtend
{
    /// <summary>
    /// 文本日志：按日期写入程序目录下的 Log 文件夹
    /// </summary>
    public class Log
    {
        private static readonly object _lock = new object();

        public static void SaveLog(string title, string text)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Log");
            // The lock keeps concurrent writers in this process from interleaving. Creating a
            // folder that already exists does nothing.
            lock (_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + title + "\r\n" + text + "\r\n");
            }
        }

        public static void SaveLog(string title, Exception ex)
        {
            SaveLog(title, ex.ToString());
        }

        public static void SaveLog(string title, Exception ex, string sql)
        {
            SaveLog(title, ex + "\r\nSQL: " + sql);
        }
    }
}
