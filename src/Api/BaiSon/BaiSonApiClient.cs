/*
 * Restores a retail order locally: it reads the order's Status, refuses with a message when that
 * status is present but not 1, and otherwise returns whatever text Split_RestoreRetailOrder gives
 * back.
 */
using Torvoza.Core;

namespace Kingshop.Api.BaiSon
{
    public class BaiSonApiClient
    {
        /// <summary>
        /// 本地还原：已配货的零售单回到待配货，库存退回仓库
        /// </summary>
        public string RestoreRetailOrder(string retailOrderID, string userNo, bool isCallApi)
        {
            object status = Dal.Tool.Scalar("SELECT Status FROM KS2_RetailOrder WHERE RetailOrderID = @p0", retailOrderID);
            if (status != null && ConvertService.ConvertToInt(status) != 1)
            {
                return "零售单" + retailOrderID + "不是已配货状态，不能还原";
            }
            return new Torvoza.Kingshop.NewDal.KS2_RetailOrderProcess().Split_RestoreRetailOrder(retailOrderID, userNo);
        }
    }
}
