/*
 * Pushes stock to the customer's online platform through an IStock obtained from ApiFactory,
 * either for the given barcode table or as a full upload. Each run writes a start and end log
 * entry sharing one GUID. Old stock log records are purged separately through the KS2_StockLog
 * data layer.
 */
using System;
using Kingshop.Entity;
using Kingshop.IApi;
using Kingshop.Api;
using System.Data;
using Kingshop.Dal;
using CommonExtend;


namespace Kingshop.Bll
{
    public class KS2_StockSync
    {
        public ApiResult StockSync(KSCustomerEx ksCustomerEx, DataTable dtBarcode)
        {
            // The suffixes "1" and "2" mark the start and end of one run. An exception from Upload
            // propagates without the second entry being written.
            string guid = Guid.NewGuid().ToString(); Log.SaveLog(guid + "1", ksCustomerEx.KSCustomer_ID);
            IStock iStock = ApiFactory.NewIStock(ksCustomerEx);

            ApiResult apiResult = iStock.Upload(dtBarcode);
            Log.SaveLog(guid + "2", ksCustomerEx.KSCustomer_ID);
            return apiResult;
        }

        public ApiResult FullStockSync(KSCustomerEx ksCustomerEx)
        {
            // The prefix sets full-sync log entries apart from partial ones.
            string guid = "FullStockSync:" + Guid.NewGuid().ToString();
            Log.SaveLog(guid + "开始", ksCustomerEx.KSCustomer_ID);

            var iStock = ApiFactory.NewIStock(ksCustomerEx);

            var apiResult = iStock.FullUpload();

            Log.SaveLog(guid + "结束", ksCustomerEx.KSCustomer_ID);

            return apiResult;

        }

        public void ClearOldStockLog(int days)
        {
            KS2_StockLog dal = new KS2_StockLog();
            // The days count is passed on unchanged, and KS2_StockLog decides which records count
            // as old.
            dal.ClearOldStockLog(days);
        }

    }
}
