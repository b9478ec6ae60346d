/*
 * Response body of the shop AP-recovery request: coin balances, ap and last_ap_date.
 */
using App.Model;

namespace App.Service
{
    public class ResponseShopRecoverAp : CommonResponse
    {
        public int coin;
        public int free_coin;
        public int pay_coin;
        public int ap;
        public System.DateTime last_ap_date;
    }
}
