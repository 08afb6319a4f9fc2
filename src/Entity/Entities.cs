/*
 * Plain data carriers passed between the data layer and the platform APIs: shop identity, result
 * envelopes around a DataTable or DataSet, option keys, and the split-proposal shape that Sorting
 * serializes to JSON.
 */
using System.Collections.Generic;
using System.Data;

namespace Kingshop.Entity
{
    /// <summary>
    /// KS2_Customer表对应实体类
    /// </summary>
    public class KSCustomerEx
    {
        public string KSCustomer_ID { get; set; }
        public int PlatformID { get; set; }
        public string PlatformCode { get; set; }
    }

    /// <summary>
    /// Code：1 成功，0 或以下失败
    /// </summary>
    public class ApiResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class ResultDataSet : ApiResult
    {
        public DataSet Result { get; set; }
    }

    /// <summary>
    /// 配货结果：Result 每单一行（RetailOrderID, SubMsg）
    /// </summary>
    public class ResultDataTable : ApiResult
    {
        public DataTable Result { get; set; }
    }

    /// <summary>
    /// Each member name is stored through ToString as KS2_Options.Name, so renaming a member
    /// changes the stored key.
    /// </summary>
    public enum EOptionsKey
    {
        /// <summary>
        /// 开启品牌特卖
        /// </summary>
        OpenAGFunc
    }

    /// <summary>
    /// One instance is built for each warehouse part of a proposed split, with SplitRetailOrderID
    /// set to the order being split.
    /// </summary>
    public class KS2_RetailOrderInfo
    {
        public string KSCustomer_ID { get; set; }
        public string EOrderID { get; set; }
        public string RetailOrderID { get; set; }
        public string SplitRetailOrderID { get; set; }
        public List<KS2_RetailOrderGoodsInfo> KS2_RetailOrderGoods { get; set; }
    }

    public class KS2_RetailOrderGoodsInfo
    {
        public string EOrderGoodsID { get; set; }
        public string BarCode { get; set; }
        public int Quantity { get; set; }
    }
}
