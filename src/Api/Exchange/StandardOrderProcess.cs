using System;

namespace Kingshop.Api.Exchange
{
    public class StandardOrderProcess
    {
        public string CallCancelExchange(string retailOrderID, string userNo)
        {
            throw new NotImplementedException();
        }
    }
}
