using Newtonsoft.Json.Linq;

namespace Kingshop.Api.Jingdong
{
    /// <summary>
    /// 京东云服务
    /// </summary>
    public class ApiEncryptClient
    {
        /// <summary>
        /// 把 body 发给云服务的 method，返回应答的 data；失败返回空串
        /// </summary>
        public string DoPostByJCloudService(string body, string method)
        {
            JObject answer = JObject.Parse(PlatformClient.PostText(method, body));
            return PlatformClient.IsSuccess(answer) ? (string)answer["data"] : "";
        }
    }
}
