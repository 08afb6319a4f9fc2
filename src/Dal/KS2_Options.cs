/*
 * Reads and writes option values in KS2_Options, keyed by shop ID and option name, where the empty
 * shop ID holds system-wide options. The typed calls turn an EOptionsKey into its member name, and
 * every read and write goes through the private GetData and Save helpers over Tool.
 */
using Kingshop.Entity;
using Torvoza.Core;

namespace Kingshop.Dal
{
    /// <summary>
    /// 选项配置，KSCustomer_ID 为 '' 的是系统选项
    /// </summary>
    public class KS2_Options
    {
        public string GetOptions(string ksCustomer_ID, EOptionsKey key)
        {
            return GetOptionsData(ksCustomer_ID, key.ToString());
        }

        public int SaveOptions(string ksCustomer_ID, EOptionsKey key, string data)
        {
            return Save(ksCustomer_ID, key.ToString(), data);
        }

        public int SaveSystemOptions(string key, string data)
        {
            return Save("", key, data);
        }

        /// <summary>
        /// When no row exists the result is defaultValue. Any stored row, even one with empty Data,
        /// is passed to ConvertToBool.
        /// </summary>
        public bool IsOptionsTrue(string ksCustomer_ID, EOptionsKey key, bool defaultValue)
        {
            object data = GetData(ksCustomer_ID, key.ToString());
            return data == null ? defaultValue : ConvertService.ConvertToBool(data);
        }

        public string GetOptionsData(string optionName)
        {
            return GetOptionsData("", optionName);
        }

        public string GetOptionsData(string ksCustomer_ID, string optionName)
        {
            return ConvertService.ConvertToString(GetData(ksCustomer_ID, optionName));
        }

        /// <summary>
        /// 存的数据，没有时为 null
        /// </summary>
        private object GetData(string ksCustomer_ID, string name)
        {
            return Tool.Scalar("SELECT Data FROM KS2_Options WHERE KSCustomer_ID=@p0 AND Name=@p1", ksCustomer_ID, name);
        }

        /// <summary>
        /// 零售单所属店铺的选项
        /// </summary>
        public string GetKSCustomerOptions(string retailOrderID, string optionName)
        {
            // The shop is found through the retail order, so an unknown order ID reads as no
            // option.
            return ConvertService.ConvertToString(Tool.Scalar("SELECT o.Data FROM KS2_Options o JOIN KS2_RetailOrder r ON r.KSCustomer_ID=o.KSCustomer_ID WHERE r.RetailOrderID=@p0 AND o.Name=@p1", retailOrderID, optionName));
        }

        private int Save(string ksCustomer_ID, string name, string data)
        {
            // INSERT OR REPLACE overwrites an existing row only when a primary key or unique
            // constraint conflicts; otherwise it adds a row. The affected row count is returned.
            return Tool.ExecuteSql("INSERT OR REPLACE INTO KS2_Options (KSCustomer_ID, Name, Data) VALUES (@p0, @p1, @p2)", ksCustomer_ID, name, data);
        }
    }
}
