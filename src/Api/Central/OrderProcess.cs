using System;
using System.Data;

namespace Kingshop.Api.Central
{
    public class OrderProcess
    {
        public static void UpdateTraceBatchRecordSendStatus(DataTable dtOrder, XiaoDianTraceBatchRecordRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
