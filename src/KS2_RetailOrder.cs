using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Kingshop.Dal;
using Kingshop.Api;
using Kingshop.Entity;
using Torvoza.Core;
using Kingshop.IApi;
using Torvoza.Kingshop.Commons;
using CommonExtend;
using Kingshop.Api.Central;
using Kingshop.Api.BaiSon;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ConvertService = Torvoza.Core.ConvertService;

namespace Kingshop.Bll
{
    public class KS2_RetailOrder
    {
        #region 下载订单

        public ApiResult Download(KSCustomerEx ksCustomerEx, List<string> eOrderIDList)
        {
            IOrder order = ApiFactory.NewOrder(ksCustomerEx);

            return order.Download(eOrderIDList);
        }

        public ApiResult Download(KSCustomerEx ksCustomerEx, DateTime timeFrom, DateTime timeTo)
        {
            IOrder order = ApiFactory.NewOrder(ksCustomerEx);

            return order.Download(timeFrom, timeTo);
        }

        /// <summary>
        /// 下载待卖家出库订单
        /// </summary>
        /// <param name="ksCustomerEx"></param>
        /// <param name="timeTo"></param>
        /// <returns></returns>
        public ApiResult DownloadWaitSellerStockOutOrders(KSCustomerEx ksCustomerEx, DateTime timeTo)
        {
            IOrder order = ApiFactory.NewOrder(ksCustomerEx);

            return order.DownloadWaitSellerStockOutOrders(timeTo);
        }

        #endregion

        #region 订单分拣
        public DataTable GetAutoPostRetailOrder()
        {
            return new KS2_RetailOrderProcess().GetAutoPostRetailOrder();
        }

        #region 平台订单回传
        public DataTable AutoSortingRetailOrder(DataTable dtRetailOrderID, string userNo)
        {
            var result = new KS2_RetailOrderProcess().AutoSortingRetailOrder(dtRetailOrderID, userNo);
            if (result.Code == -1)
            {
                var splitRetailOrderLst = JsonConvert.DeserializeObject<List<List<KS2_RetailOrderInfo>>>(result.Message);
                result.Message = "";

                if (splitRetailOrderLst != null && splitRetailOrderLst.Count > 0)
                {
                    KS2_RetailOrderProcess orderProcess = new KS2_RetailOrderProcess();
                    foreach (List<KS2_RetailOrderInfo> retailOrders in splitRetailOrderLst)
                    {
                        if (retailOrders != null && retailOrders.Count > 0)
                        {
                            var ksCustomer_ID = retailOrders[0].KSCustomer_ID;
                            var ksCustomerEx = new KS2_Customer().GetKS2Customer(ksCustomer_ID);
                            var client = new Api.Central.ApiClient(ksCustomerEx);
                            var isJuYi = ksCustomerEx.PlatformCode.ToLower() == "juyi";
                            //拆单
                            var request = new UpdateStatusSplitRequest();
                            request.platformChannelNo = retailOrders[0].KSCustomer_ID;
                            request.platformCode = ksCustomerEx.PlatformCode;
                            request.orderId = retailOrders[0].EOrderID;
                            request.splitData = new List<SplitData>();
                            foreach (var retailOrder in retailOrders)
                            {
                                if (ksCustomerEx.PlatformCode.Equals("wangdiantong", StringComparison.InvariantCultureIgnoreCase) &&
                                    retailOrders.Count > 1 && retailOrder == retailOrders.Last()) //满足旺店通非全部分配只用传第一条数据
                                {
                                    break;
                                }
                                var detail = new SplitData();
                                if (isJuYi)
                                {
                                    //巨益可以支持多次拆分，积加需要指定最初的订单进行拆分
                                    detail.retailOrderId = retailOrder.RetailOrderID;
                                }
                                else
                                {
                                    detail.retailOrderId = "";
                                }
                                detail.goodsDetailData = new List<GoodsDetailData>();
                                foreach (var item in retailOrder.KS2_RetailOrderGoods)
                                {
                                    var goodsDetailData = new GoodsDetailData();
                                    goodsDetailData.subOnlineOrderId = item.EOrderGoodsID;
                                    goodsDetailData.sku = item.BarCode;
                                    goodsDetailData.quantity = item.Quantity;
                                    detail.goodsDetailData.Add(goodsDetailData);
                                }
                                request.splitData.Add(detail);
                            }
                            string sendMessage = null;
                            var responseStr = client.SplitForDeliverySend(request, ref sendMessage);
                            var obj = JsonConvert.DeserializeObject(responseStr) as JObject;
                            DataRow[] drs = null;
                            if (result.Result != null && result.Result.Rows.Count > 0)
                            {
                                drs = result.Result.Select("RetailOrderID='" + retailOrders[0].RetailOrderID + "'");
                            }
                            if (drs != null && drs.Length != 0)
                            {
                                string platName = "";
                                switch (ksCustomerEx.PlatformCode.ToLower())
                                {
                                    case "e3":
                                        platName = "百胜";
                                        break;
                                    case "jushuitan":
                                        platName = "聚水潭";
                                        break;
                                    case "juyi":
                                        platName = "巨益";
                                        break;
                                    case "wangdiantong":
                                        platName = "旺店通";
                                        break;
                                }
                                if (obj["code"] != null && obj["code"].ToString() != "0")
                                {
                                    drs[0]["SubMsg"] = "拆单失败，请确认" + platName + "是否拆单成功，如果成功请手动关闭此订单。" + (obj["message"]?.ToString() ?? "");
                                    if (isJuYi)
                                    {
                                        try
                                        {
                                            var restoreRetailOrderMsg = new Torvoza.Kingshop.NewDal.KS2_RetailOrderProcess().Split_RestoreRetailOrder(request.splitData[0].retailOrderId, userNo);

                                            if (restoreRetailOrderMsg.StartsWith("还原成功"))
                                            {
                                                drs[0]["SubMsg"] = platName + "拆单失败，已拆分还原。" + (obj["message"]?.ToString() ?? "") + (string.IsNullOrWhiteSpace(restoreRetailOrderMsg) ? "" : $"  {restoreRetailOrderMsg}");
                                            }
                                        }
                                        catch (SqlMsgException ex)
                                        {
                                            Log.SaveLog("KS2_RetailOrderProcess(Split_RestoreRetailOrder)", ex, ex.sql);
                                            drs[0]["SubMsg"] = "拆单还原失败，如果拆单成功请手动关闭此订单。";
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.SaveLog("KS2_RetailOrderProcess(Split_RestoreRetailOrder)", ex);
                                            drs[0]["SubMsg"] = "拆单还原失败，如果拆单成功请手动关闭此订单。";
                                        }
                                    }

                                }
                                else
                                {
                                    drs[0]["SubMsg"] = "拆单成功，此订单自动关闭，" + platName + "会推送新单。";
                                    orderProcess.UpdateRetailOrderStatusByRetailOrderID(platName == "巨益" ? retailOrders[0].SplitRetailOrderID : retailOrders[0].RetailOrderID, 6);
                                }
                            }
                        }
                    }

                }

            }

            TraceBatchRecord(dtRetailOrderID);

            return result.Result;
        }

        public string AutoSortingJITXRetailOrder()
        {
            return new KS2_RetailOrderProcess().AutoSortingJITXRetailOrder();
        }

        public string AutoSortingOwnPickRetailOrder()
        {
            return new KS2_RetailOrderProcess().AutoSortingOwnPickRetailOrder();
        }
        #endregion

        #endregion

        #region 唯品会自动出库

        public DataTable GetBarCodeByDownloadTime(DateTime bTime, DateTime eTime)
        {
            return new KS2_RetailOrderProcess().GetBarCodeByDownloadTime(bTime, eTime);
        }

        public ApiResult ExecuteOxoOutStock(KSCustomerEx ksCustomer, int OutStockTime)
        {
            OrderVIPOXO order = new OrderVIPOXO(ksCustomer);
            return order.ExecOutStock(OutStockTime);
        }

        #endregion

        #region 生成订单

        #region 淘宝生成订单
        /// <summary>
        /// 奇门全链路同步
        /// </summary>
        /// <param name="ksCustomerEx"></param>
        /// <returns></returns>
        public ApiResult FullLink(KSCustomerEx ksCustomerEx)
        {
            Api.Taobao.Qimen order = new Api.Taobao.Qimen(ksCustomerEx);
            return order.FullLink();
        }

        public ApiResult QimenTradeUserAdd(KSCustomerEx ksCustomerEx)
        {
            Api.Taobao.Qimen order = new Api.Taobao.Qimen(ksCustomerEx);
            return order.QimenTradeUserAdd();
        }

        #endregion

        #region 唯品会生成订单

        /// <summary>
        /// 唯品会下载wms-jitx+订单数据
        /// </summary>
        /// <param name="ksCustomerEx">KS2_Customer表对应实体类   </param>
        /// <param name="timeFrom">起始时间</param>
        /// <param name="timeTo">结束时间</param>
        /// <returns></returns>
        public ApiResult DownJitXOrder(KSCustomerEx ksCustomerEx, DateTime timeFrom, DateTime timeTo)
        {
            Api.VIP.Order order = new Api.VIP.Order(ksCustomerEx);

            return order.DownloadWaitDeliveryOrders(timeFrom, timeTo);
        }

        /// <summary>
        /// 唯品会下载jitx改仓申请
        /// </summary>
        /// <param name="ksCustomerEx">KS2_Customer表对应实体类   </param>
        /// <param name="timeFrom">起始时间</param>
        /// <param name="timeTo">结束时间</param>
        /// <returns></returns>
        public ApiResult DownJitXChangeWarehouseApply(KSCustomerEx ksCustomerEx, DateTime timeFrom, DateTime timeTo)
        {
            Api.VIP.Order order = new Api.VIP.Order(ksCustomerEx);

            return order.DownloadJitXChangeWarehouseApply(timeFrom, timeTo);
        }

        #endregion

        #region 唯品会JIT+生成订单

        /// <summary>
        /// 唯品会JIT+生成订单
        /// </summary>
        /// <param name="ksCustomerEx"></param>
        /// <returns></returns>
        public ApiResult WaitWarehouseConfirm(KSCustomerEx ksCustomerEx)
        {
            ApiResult apiResult = new ApiResult();
            Api.VIP.Order order = new Api.VIP.Order(ksCustomerEx);
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();

            DataSet dsJITX = dal.ConfirmWaitDeliveryOrder(ksCustomerEx.KSCustomer_ID);//获取未反馈给唯品会从仓数据
            if (dsJITX.Tables[0].Rows.Count > 0)
            {
                DataSet FBdeliveryJITX = order.FeedbackJITXWaitResult(dsJITX);
                dal.UpdateJitXWaitDeliveryOrder(FBdeliveryJITX);
            }
            apiResult.Code = 1;
            return apiResult;
        }
        #endregion

        /// <summary>
        /// 获取所有节点信息
        /// </summary>
        public DataSet GetAllRetailOrderKSCustomer_ID(DataTable dtRetailOrderID, DateTime dateBegin, DateTime dateEnd)
        {
            return new KS2_Delivery().GetAllRetailOrderKSCustomer_ID(dtRetailOrderID, dateBegin, dateEnd);
        }
        #endregion

        #region 上传遗漏的极速达日志
        /// <summary>
        /// 上传遗漏的极速达日志
        /// </summary>
        public void UploadJDLog(KSCustomerEx ksCustomerEx)
        {
            Api.Jingdong.JDSafe jd = new Api.Jingdong.JDSafe(ksCustomerEx);

            jd.UploadJDLog();
        }
        #endregion

        #region sdp自动还原
        public void AutoRestoreRetailOrder()
        {
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();
            DataTable dtNeedRestore = dal.GetNeedRestoreRetailOrder();
            RestoreRetailOrder(dal, dtNeedRestore);
        }

        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="dalP"></param>
        /// <param name="dtNeedCancel">数据来源： RetailOrderID,Warehouse_No,ProRemark</param>
        private static void RestoreRetailOrder(KS2_RetailOrderProcess dalP, DataTable dtNeedCancel)
        {
            var isCallCancelWmsCentralApi = CommonExtend.ConvertService.ConvertToBool(new KS2_Options().GetOptionsData("KS_RestoreRetailOrderCallApi"));
            var isCallCancelWmsExchangeApi = CommonExtend.ConvertService.ConvertToBool(new KS2_Options().GetOptionsData("KS_RestoreRetailOrderCallExchangeApi"));
            string userNo = "ToolSYSTEM";
            foreach (DataRow dr in dtNeedCancel.Rows)
            {
                string strRetailOrderID = ConvertService.ConvertToString(dr["RetailOrderID"]);
                if (string.IsNullOrWhiteSpace(strRetailOrderID))
                {
                    continue;
                }
                string strWarehouse_No = ConvertService.ConvertToString(dr["Warehouse_No"]);
                string strProRemark = ConvertService.ConvertToString(dr["ProRemark"]);
                RestoreRetailOrder(dalP, strRetailOrderID, strWarehouse_No, strProRemark, userNo, isCallCancelWmsCentralApi, isCallCancelWmsExchangeApi);
            }
        }

        /// <summary>
        /// 客户端上传第三方平台日志
        /// </summary>
        /// <param name="ksCustomerEx"></param>
        public void UploadSafeLogByPlatformID(KSCustomerEx ksCustomerEx)
        {
            ISafeLog safeLog = ApiFactory.NewSafeLog(ksCustomerEx);
            safeLog.UploadSafeLog(ksCustomerEx.PlatformID);
        }

        public void AutoRestoreRetailOrderByIntentRefund()
        {
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();
            DataTable dtNeedRestore = dal.GetNeedRestoreRetailOrderByIntentRefund();
            RestoreRetailOrder(dal, dtNeedRestore);
        }

        /// <summary>
        /// 根据订单表的状态及货品状态是否高于完结态 判断自动还原
        /// </summary>
        /// <param name="strKSCustomer_ID"></param>
        public void AutoRestoreRetailOrder(string strKSCustomer_ID)
        {
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();
            DataTable dtNeedRestore = dal.GetAutoRestoreOrder(strKSCustomer_ID);

            if (dtNeedRestore == null || dtNeedRestore.Rows.Count <= 0)
            {
                return;
            }
            RestoreRetailOrder(dal, dtNeedRestore);
            //关闭客服端订单
            dal.UpdateOrderCloseOperatorStatusByRetailOrderId(strKSCustomer_ID, dtNeedRestore);
        }

        #endregion

        public DataSet AutoRefuseOrder()
        {
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();
            DataSet ds = dal.GetAutoRefuseOrder();
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                var result = RefuseOrderByCallApi(ds.Tables[0], "ToolSystem");
                var dtErrors = result.Result.Tables["ErrorData"];
                ds.Tables.Add(dtErrors.Copy());
            }
            return ds;
        }

        public ApiResult DownModifySkuNotify(KSCustomerEx item, DateTime dtBegin, DateTime dtEnd)
        {
            return new OrderTaobao(item).DownModifySkuNotify(dtBegin, dtEnd);
        }

        public void AutoSplitNoBarCodeRetailOrder(string strKSCustomer_ID, DateTime dateBegin, DateTime dateEnd)
        {
            KS2_RetailOrderProcess dal = new KS2_RetailOrderProcess();
            dal.AutoSplitNoBarCodeRetailOrder(strKSCustomer_ID, dateBegin, dateEnd);
        }

        public static ResultDataSet RefuseOrderByCallApi(DataTable dtRefuse,string userNo)
        {
            ResultDataSet result = new ResultDataSet();
            DataSet dsRes = new DataSet();//需要传给前端格式数据
            DataTable dtError = new DataTable("ErrorData");
            dtError.Columns.Add("RetailOrderId");
            dtError.Columns.Add("Msg");
            dsRes.Tables.Add(dtError);

            KS2_RetailOrderProcess dalP = new KS2_RetailOrderProcess();

            List<string> cancelFailOrders = new List<string>();
            for (int i = 0; i < dtRefuse.Rows.Count; i++)
            {
                DataRow dr = dtRefuse.Rows[i];

                string orderId = ConvertService.ConvertToString(dr["RetailOrderId"]).Trim();
                string reason = ConvertService.ConvertToString(dr["Reason"]).Trim();
                string memo = ConvertService.ConvertToString(dr["Remark"]).Trim();

                //判断是否允许逆向拆单(true允许  false 不允许)
                var isAllowReverseSplit = ConvertService.ConvertToBool(KS2_Options.GetKSCustomerOptions(orderId, "KS2_ReverseRejection"));

                if (isAllowReverseSplit)
                {
                    var standardOrderProcess = new StandardOrderProcess();
                    var splitRes = standardOrderProcess.RefuseOnlineOrder(orderId, reason, memo, userNo);
                    if (splitRes.Code < 0)
                    {
                        dtError.Rows.Add(orderId, splitRes.Message);

                        dtRefuse.Rows.Remove(dr);
                        i--;
                    }
                    else if (splitRes.Code == 0)
                    {
                        //平台操作成功
                        cancelFailOrders.Add(orderId);
                    }
                }
            }
            dtRefuse.AcceptChanges();

            if (dtRefuse.Rows.Count > 0)
            {
                var result_Refuse = KS2_RetailOrderProcess.RefuseOrder(dtRefuse, userNo, false);
                result.Code = result_Refuse.Code;
                result.Message = result_Refuse.Message;

                //拒单成功还原操作
                if (result_Refuse.Message.Trim().Equals("拒单成功"))
                {
                    //还原自动拆单
                    var isCallCancelWmsCentralApi = CommonExtend.ConvertService.ConvertToBool(new KS2_Options().GetOptionsData("KS_RestoreRetailOrderCallApi"));
                    var isCallCancelWmsExchangeApi = CommonExtend.ConvertService.ConvertToBool(new KS2_Options().GetOptionsData("KS_RestoreRetailOrderCallExchangeApi"));

                    foreach (DataRow dr in dtRefuse.Rows)
                    {
                        string strRetailOrderID = ConvertService.ConvertToString(dr["RetailOrderId"]).Trim();
                        string strWarehouse_No = ConvertService.ConvertToString(dr["Warehouse_No"]).Trim();
                        var restoreRes = RestoreRetailOrder(dalP, strRetailOrderID, strWarehouse_No, string.Empty, userNo, isCallCancelWmsCentralApi, isCallCancelWmsExchangeApi);
                        if (!restoreRes.Trim().Equals("还原成功"))
                        {
                            dtError.Rows.Add(strRetailOrderID, restoreRes);
                        }
                        else
                        {
                            //对确定拒单，平台操作成功订单执行关闭客服端订单和预发货订单
                            if (cancelFailOrders.Contains(strRetailOrderID))
                            {
                                restoreRes = dalP.CloseRetailOrderByID(strRetailOrderID, userNo).Message;
                                if (!string.IsNullOrWhiteSpace(restoreRes))
                                {
                                    dtError.Rows.Add(strRetailOrderID, restoreRes);
                                }
                            }
                        }
                    }
                }
                else
                {
                    dtRefuse.AsEnumerable().Select(x => ConvertService.ConvertToString(x["RetailOrderId"]).Trim()).Distinct().ToList().ForEach(x =>
                    {
                        dtError.Rows.Add(x, result_Refuse.Message);
                    });
                }
            }
            if (dtError.Rows.Count > 0)
            {
                result.Code = -1;
                result.Message = "拒单失败";
            }
            result.Result = dsRes;
            return result;
        }

        public static string RestoreRetailOrder(KS2_RetailOrderProcess dalP, string retailOrderID, string strWarehouse_No, string strProRemark,
            string userNo, bool isCallCancelWmsCentralApi, bool isCallCancelWmsExchangeApi)
        {
            string restoreRes = string.Empty;

            if (!string.IsNullOrWhiteSpace(strProRemark) && (isCallCancelWmsCentralApi || isCallCancelWmsExchangeApi))
            {
                dalP.InsertRetailOrderRemarkLog(retailOrderID, strProRemark, userNo, 1);
            }

            if (isCallCancelWmsCentralApi)
            {
                var central = new StandardOrderProcess();

                restoreRes = central.CallCancelCentral(strWarehouse_No, retailOrderID, userNo);
            }
            if (!string.IsNullOrWhiteSpace(restoreRes))
            {
                return restoreRes;
            }

            if (isCallCancelWmsExchangeApi)
            {
                var exchange = new Api.Exchange.StandardOrderProcess();

                restoreRes = exchange.CallCancelExchange(retailOrderID, userNo);
            }
            if (!string.IsNullOrWhiteSpace(restoreRes))
            {
                return restoreRes;
            }


            BaiSonApiClient baiSon = new BaiSonApiClient();
            return baiSon.RestoreRetailOrder(retailOrderID, userNo, false);
        }

        /// <summary>
        /// 批量回传抖店配货单轨迹
        /// </summary>
        private static void TraceBatchRecord(DataTable dtRetailOrderID)
        {
            if (dtRetailOrderID == null || dtRetailOrderID.Rows.Count == 0)
            {
                return;
            }

            var task = new Task(() =>
            {
                DataSet ds = new KS2_RetailOrderProcess().GetNoSplitAndNoMergeOrder(dtRetailOrderID, new int[] { 36 }, OnlineOrderExtensionFieldName.XiaoDian);

                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    return;
                }

                var groupByPlatformID = ds.Tables[0].AsEnumerable().Where(x => ConvertService.ConvertToInt(x["OperatorStatusID"]) > 0).GroupBy(x => ConvertService.ConvertToInt(x["PlatformID"]));
                foreach (var groupItem in groupByPlatformID)
                {
                    var platformID = groupItem.Key;
                    var xiaoDianOrders = groupItem.GroupBy(x => ConvertService.ConvertToString(x["KSCustomer_ID"]));
                    if (platformID == 36/*抖店*/)
                    {
                        foreach (var dpItem in xiaoDianOrders)
                        {
                            var ksCustomer_ID = dpItem.Key;

                            var dtXiaoDian = dpItem.CopyToDataTable();

                            if (!ConvertService.ConvertToBool(new KS2_Options().GetOptionsData(ksCustomer_ID, "KS2_ClosedOrderTraceService")))
                            {
                                XiaoDianTraceBatchRecord(ksCustomer_ID, dtXiaoDian, ds.Tables[1]);
                            }

                            new KS2_RetailOrderProcess().UpdateTraceBatchRecordSendStatus(dtXiaoDian, OnlineOrderExtensionFieldName.XiaoDian);
                        }
                    }
                }
            });
            task.Start();
        }

        /// <summary>
        /// 抖店订单批量回传配货单轨迹
        /// </summary>
        /// <param name="ksCustomer_ID"></param>
        /// <param name="dtOrder"></param>
        /// <param name="dtOrderGoods"></param>
        private static void XiaoDianTraceBatchRecord(string ksCustomer_ID, DataTable dtOrder, DataTable dtOrderGoods)
        {
            var request = new XiaoDianTraceBatchRecordRequest() { trace_list = new List<XiaoDianTraceBatchRecord>() };
            var customer = new KS2_Customer().GetKS2Customer(ksCustomer_ID);
            //抖店的客户可能会是（抖店-售后 | 抖店-售前）
            customer.PlatformCode = "xiaodian";
            Api.Central.ApiClient api = new Api.Central.ApiClient(customer);
            foreach (DataRow drOrder in dtOrder.Rows)
            {
                var eOrderIDLst = ConvertService.ConvertToString(drOrder["EOrderID"]).Split(',').Distinct().ToList();
                var isMergeOrder = ConvertService.ConvertToBool(drOrder["IsMerge"]);
                var dtOrderGood = dtOrderGoods.AsEnumerable().Where(x => !string.IsNullOrWhiteSpace(ConvertService.ConvertToString(x["EOrderGoodsID"])) &&
                    ConvertService.ConvertToString(x["RetailOrderID"]).Equals(ConvertService.ConvertToString(drOrder["RetailOrderID"]), StringComparison.OrdinalIgnoreCase));
                foreach (var eorderID in eOrderIDLst)
                {
                    var orderGoods = dtOrderGood;
                    if (isMergeOrder)
                    {
                        orderGoods = dtOrderGood.Where(x => ConvertService.ConvertToString(x["EOrderID"]).Equals(eorderID, StringComparison.OrdinalIgnoreCase));
                    }
                    if (orderGoods.Count() <= 0)
                    {
                        continue;
                    }

                    var xiaoDian = new XiaoDianTraceBatchRecord();
                    xiaoDian.order_id = eorderID;
                    xiaoDian.status = XiaoDianTraceRecordStatus.AcceptedAndDelivering;
                    xiaoDian.record_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    xiaoDian.product_list = new List<XiaoDianTraceBatchRecordProduct>();
                    var productGroup = orderGoods.GroupBy(x => ConvertService.ConvertToString(x["EOrderGoodsID"]));
                    foreach (var item in productGroup)
                    {
                        var prod = new XiaoDianTraceBatchRecordProduct();
                        prod.sku_order_id = item.Key;
                        prod.count = item.Sum(x => ConvertService.ConvertToInt(x["Quantity"]));
                        xiaoDian.product_list.Add(prod);
                    }

                    request.trace_list.Add(xiaoDian);

                    if (request.trace_list.Count == 20)
                    {
                        try
                        {
                            api.XiaoDianTraceBatchRecord(request);

                            OrderProcess.UpdateTraceBatchRecordSendStatus(dtOrder, request);
                            new KS2_RetailOrderProcess().UpdateTraceBatchRecordSendStatus(dtOrder, OnlineOrderExtensionFieldName.XiaoDian);
                            request.trace_list.ForEach(x =>
                            {
                                x.status = XiaoDianTraceRecordStatus.Signed;
                                x.record_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            });
                            api.XiaoDianTraceBatchRecord(request);

                            OrderProcess.UpdateTraceBatchRecordSendStatus(dtOrder, request);
                            new KS2_RetailOrderProcess().UpdateTraceBatchRecordSendStatus(dtOrder, OnlineOrderExtensionFieldName.XiaoDianSigned);
                        }
                        catch (Exception ex)
                        {
                            Log.SaveLog("配货-抖店订单批量回传轨迹信息失败", ex.ToString());
                        }
                        request.trace_list.Clear();
                    }
                }
            }

            //最后剩余的直接回传
            if (request.trace_list.Count > 0)
            {
                try
                {
                    api.XiaoDianTraceBatchRecord(request);

                    OrderProcess.UpdateTraceBatchRecordSendStatus(dtOrder, request);
                    new KS2_RetailOrderProcess().UpdateTraceBatchRecordSendStatus(dtOrder, OnlineOrderExtensionFieldName.XiaoDian);
                    request.trace_list.ForEach(x =>
                    {
                        x.status = XiaoDianTraceRecordStatus.Signed;
                        x.record_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    });
                    api.XiaoDianTraceBatchRecord(request);

                    OrderProcess.UpdateTraceBatchRecordSendStatus(dtOrder, request);
                    new KS2_RetailOrderProcess().UpdateTraceBatchRecordSendStatus(dtOrder, OnlineOrderExtensionFieldName.XiaoDianSigned);
                }
                catch (Exception ex)
                {
                    Log.SaveLog("配货-抖店订单批量回传轨迹信息失败", ex.ToString());
                }
                request.trace_list.Clear();
            }
        }
    }
}
