/*
 * Two string constants, each equal to its own name, so code names these columns through them.
 */
namespace Torvoza.Kingshop.Commons
{
    /// <summary>
    /// 线上订单扩展标志列（KS2_RetailOrder 的列名）
    /// </summary>
    public class OnlineOrderExtensionFieldName
    {
        public const string XiaoDian = "XiaoDian";
        public const string XiaoDianSigned = "XiaoDianSigned";
    }
}
