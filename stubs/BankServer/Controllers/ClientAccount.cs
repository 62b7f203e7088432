// Stands in for the bank server's ClientAccount controller: the account lists.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientAccountController
    {
        [Handler("ClientAccount", "getClientDataAccount")]
        static JObject GetClientDataAccount(Request r) => J.Ok(new { accounts = r.Client.accounts.Where(x => x.closed != "1").Select(x => AccountJson(r.Client, x)) });

        [Handler("ClientAccount", "getClientDataAccountClosed")]
        static JObject GetClientDataAccountClosed(Request r) => J.Ok(new { accounts = r.Client.accounts.Where(x => x.closed == "1").Select(x => AccountJson(r.Client, x)) });

        /// <summary>An account as the list replies carry it, with the numbers of the cards on it.</summary>
        public static JObject AccountJson(Client c, Account acc)
        {
            var o = (JObject)J.Str(acc);
            bool open = acc.closed != "1";
            o["date"] = o["pcdate"] = open ? J.Today : acc.date;
            o["time"] = o["pctime"] = open ? J.Now : "00:00:00";
            o["pcrest"] = acc.rest.ToString();
            o["cards"] = new JArray(c.cards.Where(k => k.accountid == acc.id).Select(k => k.number));
            return o;
        }
    }
}
