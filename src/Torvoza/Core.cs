using System;

namespace Torvoza.Core
{
    /// <summary>
    /// 与 CommonExtend.ConvertService 相同，静态成员经由它调用
    /// </summary>
    public class ConvertService : CommonExtend.ConvertService { }

    /// <summary>
    /// 携带出错 SQL 的异常
    /// </summary>
    public class SqlMsgException : Exception
    {
        public string sql;

        public SqlMsgException(string message, string sql, Exception inner) : base(message, inner)
        {
            this.sql = sql;
        }
    }
}
