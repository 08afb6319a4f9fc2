/*
 * Shared transport for every service client. The body becomes JSON with the shop id added, is
 * posted to the configured base URL plus the method name, and the answer is parsed and judged by
 * its code. Call and CallItems give subclasses Code 1 with a handler's count on success, and Code
 * 0 with the service message on failure.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using Kingshop.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingshop.Api
{
    /// <summary>
    /// 各平台、中台、交换及百胜接口的公共调用：JSON 以 POST 发到 {KS_ApiUrl}/{method}，
    /// 应答为 {"code":0|n,"message":"...","data":...}，code 为 0 表示成功。
    /// KS_ApiUrl 为系统选项。
    /// </summary>
    public class PlatformClient
    {
        private static readonly HttpClient _http = new HttpClient();
        protected readonly KSCustomerEx ksCustomerEx;

        public PlatformClient(KSCustomerEx ksCustomerEx)
        {
            this.ksCustomerEx = ksCustomerEx;
        }

        public static string PostText(string method, string body)
        {
            string url = new Dal.KS2_Options().GetOptionsData("KS_ApiUrl").TrimEnd('/') + "/" + method;
            using (var response = _http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result)
            {
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// 请求带上店铺 "shop"
        /// </summary>
        protected JObject Post(string method, object body)
        {
            JObject request = JObject.FromObject(body);
            // This overwrites any "shop" already in the body; with no customer it is sent as JSON
            // null.
            request["shop"] = ksCustomerEx?.KSCustomer_ID;
            return JObject.Parse(PostText(method, request.ToString(Formatting.None)));
        }

        public static bool IsSuccess(JObject answer)
        {
            // A numeric 0 and the string "0" both pass; a missing code reads as null and fails.
            return (string)answer["code"] == "0";
        }

        /// <summary>
        /// 成功时为空，失败时为平台消息
        /// </summary>
        protected static string ErrorMessage(JObject answer)
        {
            return IsSuccess(answer) ? "" : (string)answer["message"];
        }

        /// <summary>
        /// 成功时交给 handle 处理 data，返回 Code 1 及其处理条数；失败返回 Code 0 及平台消息
        /// </summary>
        protected ApiResult Call(string method, object body, Func<JToken, int> handle)
        {
            JObject answer = Post(method, body);
            if (!IsSuccess(answer))
            {
                return new ApiResult { Code = 0, Message = (string)answer["message"] };
            }
            return new ApiResult { Code = 1, Message = handle(answer["data"]).ToString() };
        }

        /// <summary>
        /// 逐条应答的调用：平台对每条的结果（键, IsSuccess, Msg）中接受的交给 accept；返回 Code 1 及处理的条数，失败返回 Code 0 及平台消息
        /// </summary>
        protected ApiResult CallItems(string method, DataTable items, Func<DataRow, int> accept)
        {
            // accept receives the answer rows, not the request rows, so the answer must carry the
            // key column that accept reads. A row counts only if its IsSuccess is true and accept
            // changed at least one row.
            return Call(method, new { items }, data => data.ToObject<DataTable>().AsEnumerable().Count(dr => (bool)dr["IsSuccess"] && accept(dr) > 0));
        }
    }
}
