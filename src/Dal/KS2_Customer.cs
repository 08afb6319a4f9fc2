/*
 * Loads one shop's platform ID and code into a KSCustomerEx. The shop must exist, because Rows[0]
 * throws on an empty result.
 */
using Kingshop.Entity;
using Torvoza.Core;

namespace Kingshop.Dal
{
    public class KS2_Customer
    {
        public KSCustomerEx GetKS2Customer(string ksCustomer_ID)
        {
            var dr = Tool.Query("SELECT PlatformID, PlatformCode FROM KS2_Customer WHERE KSCustomer_ID = @p0", ksCustomer_ID).Rows[0];
            return new KSCustomerEx { KSCustomer_ID = ksCustomer_ID, PlatformID = ConvertService.ConvertToInt(dr["PlatformID"]), PlatformCode = ConvertService.ConvertToString(dr["PlatformCode"]) };
        }
    }
}
