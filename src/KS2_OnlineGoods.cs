/*
 * Downloads online goods for one customer through an IGoods implementation obtained from
 * ApiFactory for that customer, passing the barcode table through and returning its ApiResult
 * unchanged.
 */
using System;
using Kingshop.Entity;
using Kingshop.IApi;
using Kingshop.Api;
using System.Data;
using CommonExtend;

namespace Kingshop.Bll
{
    public class KS2_OnlineGoods
    {
        public ApiResult OnlineGoodsDownload(KSCustomerEx ksCustomerEx, DataTable dtBarcode)
        {
            // The same GUID goes into the start and end log entries, so the two lines of one
            // download can be paired.
            string guid = Guid.NewGuid().ToString(); Log.SaveLog("下载线上商品-" + guid + "-开始", ksCustomerEx.KSCustomer_ID);
            IGoods igoods = ApiFactory.NewGoods(ksCustomerEx);
            ApiResult apiResult = igoods.Download(dtBarcode);
            Log.SaveLog("下载线上商品-" + guid + "-结束", ksCustomerEx.KSCustomer_ID);
            return apiResult;
        }
    }
}
