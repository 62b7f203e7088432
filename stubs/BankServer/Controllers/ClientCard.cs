// Stands in for the bank server's ClientCard controller: the card lists (balances come from each
// card's account).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientCardController
    {
        [Handler("ClientCard", "getClientDataCard")]
        static JObject GetClientDataCard(Request r) => J.Ok(new { cards = r.Client.cards.Where(x => x.statcode != "1").Select(x => CardJson(r.Client, x)) });

        [Handler("ClientCard", "getClientDataCardClosed")]
        static JObject GetClientDataCardClosed(Request r) => J.Ok(new { cards = r.Client.cards.Where(x => x.statcode == "1").Select(x => CardJson(r.Client, x)) });

        /// <summary>A card as the list replies carry it: its own fields plus the balance of its account, as of now.</summary>
        public static JObject CardJson(Client c, Card card)
        {
            var o = (JObject)J.Str(card);
            long rest = c.AccountById(card.accountid)?.rest ?? 0;
            o["rest"] = rest.ToString();
            o["pcrest"] = rest.ToString();
            o["availamount"] = (rest - card.amounthold).ToString();
            o["availonline"] = (rest - card.amounthold).ToString();
            o["date"] = o["pcdate"] = o["availdate"] = J.Today;
            o["time"] = o["pctime"] = o["availtime"] = J.Now;
            return o;
        }
    }
}
