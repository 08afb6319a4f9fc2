using System;
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Newtonsoft.Json.Linq;

namespace Kingshop.Dal
{
    /// <summary>
    /// 零售单处理。Status：0 待配货，1 已配货，2 已发货，6 关闭
    /// </summary>
    public class KS2_RetailOrderProcess
    {
        /// <summary>
        /// 店铺 @p0 线上商品 {0} 对应的条码，没有时为 ''
        /// </summary>
        internal const string BarCodeOf = "IFNULL((SELECT BarCode FROM KS2_OnlineGoods WHERE KSCustomer_ID = @p0 AND WebBarcodeNum = {0} LIMIT 1), '')";

        /// <summary>
        /// 保存平台订单：新订单生成零售单及明细（条码按线上商品对应），已有的只更新平台状态。
        /// orderType 为 null 时取平台给的订单类型。
        /// </summary>
        public int SaveOnlineOrders(KSCustomerEx ksCustomerEx, JToken orders, string orderType)
        {
            foreach (JToken order in orders)
            {
                string eOrderID = (string)order["EOrderID"];
                if (Tool.ExecuteSql("UPDATE KS2_RetailOrder SET EOrderStatus = @p2 WHERE KSCustomer_ID = @p0 AND EOrderID = @p1", ksCustomerEx.KSCustomer_ID, eOrderID, (string)order["Status"]) > 0)
                {
                    continue;
                }
                string retailOrderID = NewRetailOrderID();
                Tool.ExecuteSql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, PlatformID, EOrderID, EOrderStatus, OrderType, StoreID, OriginalStoreID, DownloadTime) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", retailOrderID, ksCustomerEx.KSCustomer_ID, ksCustomerEx.PlatformID, eOrderID, (string)order["Status"],
                    orderType ?? (string)order["OrderType"] ?? "", (string)order["StoreID"] ?? "", (string)order["OriginalStoreID"] ?? "", DateTime.Now);
                foreach (JToken line in order["Lines"])
                {
                    Tool.ExecuteSql("INSERT INTO KS2_RetailOrderGoods (RetailOrderID, EOrderID, EOrderGoodsID, BarCode, Quantity, DiscountPrice) " +
                        "VALUES (@p1, @p2, @p3, " + string.Format(BarCodeOf, "@p4") + ", @p5, @p6)", ksCustomerEx.KSCustomer_ID, retailOrderID, eOrderID,
                        (string)line["EOrderGoodsID"], (string)line["WebBarcodeNum"], (int)line["Quantity"], (decimal?)line["DiscountPrice"] ?? 0);
                }
            }
            return orders.Count();
        }

        private static string NewRetailOrderID()
        {
            return "R" + Torvoza.Core.ConvertService.ConvertToInt(Tool.Scalar("SELECT IFNULL(MAX(rowid), 0) + 1 FROM KS2_RetailOrder")).ToString("D8");
        }

        /// <summary>
        /// 修改待配货订单明细的条码
        /// </summary>
        public int ModifySku(string ksCustomer_ID, string eOrderGoodsID, string webBarcodeNum)
        {
            return Tool.ExecuteSql("UPDATE KS2_RetailOrderGoods SET BarCode = " + string.Format(BarCodeOf, "@p2") + " WHERE EOrderGoodsID = @p1 " +
                "AND RetailOrderID IN (SELECT RetailOrderID FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND Status = 0)", ksCustomer_ID, eOrderGoodsID, webBarcodeNum);
        }

        public DataTable GetAutoPostRetailOrder()
        {
            throw new NotImplementedException();
        }

        public ResultDataTable AutoSortingRetailOrder(DataTable dtRetailOrderID, string userNo)
        {
            throw new NotImplementedException();
        }

        public void UpdateRetailOrderStatusByRetailOrderID(string retailOrderID, int status)
        {
            throw new NotImplementedException();
        }

        public string AutoSortingJITXRetailOrder()
        {
            throw new NotImplementedException();
        }

        public string AutoSortingOwnPickRetailOrder()
        {
            throw new NotImplementedException();
        }

        public void AutoSplitNoBarCodeRetailOrder(string strKSCustomer_ID, DateTime dateBegin, DateTime dateEnd)
        {
            throw new NotImplementedException();
        }

        public DataSet GetNoSplitAndNoMergeOrder(DataTable dtRetailOrderID, int[] platformIDs, string fieldName)
        {
            throw new NotImplementedException();
        }

        public void UpdateUpdateTraceBatchRecordSendStatus(DataTable dtOrder, string fieldName)
        {
            throw new NotImplementedException();
        }

        public DataTable GetBarCodeByDownloadTime(DateTime bTime, DateTime eTime)
        {
            throw new NotImplementedException();
        }

        public DataSet ConfirmWaitDeliveryOrder(string ksCustomer_ID)
        {
            throw new NotImplementedException();
        }

        public void UpdateJitXWaitDeliveryOrder(DataSet dsFeedback)
        {
            throw new NotImplementedException();
        }

        public DataTable GetNeedRestoreRetailOrder()
        {
            throw new NotImplementedException();
        }

        public DataTable GetNeedRestoreRetailOrderByIntentRefund()
        {
            throw new NotImplementedException();
        }

        public DataTable GetAutoRestoreOrder(string strKSCustomer_ID)
        {
            throw new NotImplementedException();
        }

        public void UpdateOrderCloseOperatorStatusByRetailOrderId(string strKSCustomer_ID, DataTable dtRetailOrder)
        {
            throw new NotImplementedException();
        }

        public void InsertRetailOrderRemarkLog(string retailOrderID, string remark, string userNo, int type)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAutoRefuseOrder()
        {
            throw new NotImplementedException();
        }

        public static ApiResult RefuseOrder(DataTable dtRefuse, string userNo, bool isCallApi)
        {
            throw new NotImplementedException();
        }

        public ApiResult CloseRetailOrderByID(string retailOrderID, string userNo)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRelateRetailOrderDataByEOrderGoodsID(DataTable dtOnlineRefund)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRelateRetailOrderDataByEOrderGoodsID(string eOrderGoodsID)
        {
            throw new NotImplementedException();
        }

        public DataTable GetRelateRetailOrderDataByBarcode(DataTable dtOnlineRefund)
        {
            throw new NotImplementedException();
        }

        public DataSet Return_GetReturnData(string retailOrderID, bool isAll)
        {
            throw new NotImplementedException();
        }

        public string ReturnRetailOrder(DataSet dsRetailOrder, string userNo)
        {
            throw new NotImplementedException();
        }
    }
}
