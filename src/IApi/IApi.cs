/*
 * Declares platform operation contracts for goods, stock, orders, refunds, refund status, shipment
 * cancellation and safe logs. Every member except UploadSafeLog returns an ApiResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Kingshop.Entity;

namespace Kingshop.IApi
{
    public interface IGoods
    {
        ApiResult Download(DataTable dtBarcode);
    }

    public interface IStock
    {
        ApiResult Upload(DataTable dtBarcode);
        ApiResult FullUpload();
    }

    public interface IOrder
    {
        /// <summary>
        /// Orders are fetched either by platform order IDs or by a time window.
        /// </summary>
        ApiResult Download(List<string> eOrderIDList);
        ApiResult Download(DateTime timeFrom, DateTime timeTo);
        ApiResult DownloadWaitSellerStockOutOrders(DateTime timeTo);
    }

    public interface ISafeLog
    {
        void UploadSafeLog(int platformID);
    }

    public interface IRefund
    {
        ApiResult Download();
    }

    public interface IRefundStatus
    {
        ApiResult DownloadRefundStatus();
    }

    public interface ISendGoodsCancel
    {
        ApiResult Cancel();
    }
}
