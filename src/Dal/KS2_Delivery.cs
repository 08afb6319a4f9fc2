/*
 * Returns the retail orders downloaded within a time range, optionally narrowed to a given list of
 * ids.
 */
using System;
using System.Data;
using System.Linq;

namespace Kingshop.Dal
{
    public class KS2_Delivery
    {
        /// <summary>
        /// 下载时间在范围内的零售单（dtRetailOrderID 有行时只取其中的零售单）
        /// </summary>
        public DataSet GetAllRetailOrderKSCustomer_ID(DataTable dtRetailOrderID, DateTime dateBegin, DateTime dateEnd)
        {
            DataTable dt = Tool.Query("SELECT RetailOrderID, KSCustomer_ID, PlatformID, EOrderID FROM KS2_RetailOrder WHERE DownloadTime BETWEEN @p0 AND @p1", dateBegin, dateEnd);
            var ids = dtRetailOrderID.AsEnumerable().Select(dr => dr["RetailOrderID"].ToString()).ToList();
            // Select() returns an array copy, so rows can be removed during the loop. An empty id
            // list keeps every row.
            foreach (DataRow dr in dt.Select())
            {
                if (ids.Count > 0 && !ids.Contains(dr["RetailOrderID"].ToString()))
                {
                    dt.Rows.Remove(dr);
                }
            }
            return dt.DataSet;
        }
    }
}
