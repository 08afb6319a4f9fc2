using Kingshop.Api.Jingdong;

namespace Kingshop.Bll
{
    /// <summary>
    /// 系统配置
    /// </summary>
    public class KS2_Options
    {
        /// <summary>
        /// One data-access instance per business object; every method below forwards to it
        /// unchanged, adding no validation or caching.
        /// </summary>
        readonly Kingshop.Dal.KS2_Options _dalKS2_Options = new Dal.KS2_Options();

        /// <summary>
        /// 获取选项配置
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns></returns>
        public string GetOptions(string ksCustomer_ID, Entity.EOptionsKey key)
        {
            return _dalKS2_Options.GetOptions(ksCustomer_ID, key);
        }

        /// <summary>
        /// 保存选项配置
        /// </summary>
        /// <param name="key">配置项</param>
        /// <param name="ksCustomer_ID"></param>
        /// <returns></returns>
        public int SaveOptions(string ksCustomer_ID, Entity.EOptionsKey key, string data)
        {
            return _dalKS2_Options.SaveOptions(ksCustomer_ID, key, data);
        }

        /// <summary>
        /// 系统后台使用
        /// 不支持分商户
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int SaveSystemOptions(string key, string data)
        {
            // Takes a raw string key rather than EOptionsKey and no merchant ID, so the value is
            // not scoped to any one merchant.
            return _dalKS2_Options.SaveSystemOptions(key, data);
        }

        /// <summary>
        /// 获取选项配置布尔值
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns></returns>
        /// <param name="ksCustomer_ID"></param>
        /// <returns></returns>
        public bool IsOptionsTrue(string ksCustomer_ID, Entity.EOptionsKey key)
        {
            // Passes false as the default, so a merchant with no stored value for this key reads
            // as off.
            return _dalKS2_Options.IsOptionsTrue(ksCustomer_ID, key, false);
        }
        /// <summary>
        /// 获取选项配置布尔值
        /// </summary>
        /// <param name="ksCustomer_ID">商户ID</param>
        /// <param name="key">配置项</param>
        /// <param name="defaultValue">默认值  当没有任何配置项时该值生效</param>
        /// <returns></returns>
        public bool IsOptionsTrue(string ksCustomer_ID, Entity.EOptionsKey key, bool defaultValue)
        {
            return _dalKS2_Options.IsOptionsTrue(ksCustomer_ID, key, defaultValue);
        }

        /// <summary>
        /// 获取选项数据
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        public string GetOptionsData(string optionName)
        {
            // Looks up by name only, without a merchant ID.
            return _dalKS2_Options.GetOptionsData(optionName);
        }

        /// <summary>
        /// 获取店铺的选项数据
        /// </summary>
        public string GetOptionsData(string ksCustomer_ID, string optionName)
        {
            return _dalKS2_Options.GetOptionsData(ksCustomer_ID, optionName);
        }

        /// <summary>
        /// 获取零售单所属店铺的选项数据
        /// </summary>
        public static string GetKSCustomerOptions(string retailOrderID, string optionName)
        {
            return new Dal.KS2_Options().GetKSCustomerOptions(retailOrderID, optionName);
        }

        /// <summary>
        /// 通过京东云服务获取配置
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        public string GetJdOptions(string optionName)
        {
            ApiEncryptClient apiEncryptClient = new ApiEncryptClient();
            // The name is concatenated into the JSON body without escaping, so a quote or
            // backslash in optionName changes the request shape; callers must pass plain names.
            return apiEncryptClient.DoPostByJCloudService(@"{""name"":""" + optionName + @"""}", "GetOption");
        }
    }
}
