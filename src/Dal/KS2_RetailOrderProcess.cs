using System;
using System.Data;
using Kingshop.Entity;

namespace Kingshop.Dal
{
    /// <summary>
    /// 零售单处理。Status：0 待配货，1 已配货，2 已发货，6 关闭
    /// </summary>
    public class KS2_RetailOrderProcess
    {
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
