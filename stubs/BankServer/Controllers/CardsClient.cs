// Stands in for the bank server's Client controller, cards section: renaming a card or account and
// the list of all currencies.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientController
    {
        /// <summary>card[id]/card[name] or account[id]/account[name]; later lists return the alias as name.</summary>
        [Handler("Client", "renameClientData")]
        static JObject RenameClientData(Request r)
        {
            bool isCard = r.Has("card[id]");
            string name = (isCard ? r["card[name]"] : r["account[name]"]).Trim();
            if (name == "") return J.Error("Укажите название");
            if (name.Length > 38) return J.Error("Название длиннее 38 символов");
            if (isCard)
            {
                var card = r.Client.cards.FirstOrDefault(x => x.id == r["card[id]"]);
                if (card == null) return J.Error("Карта не найдена");
                card.name = name;
            }
            else
            {
                var acc = r.Client.AccountById(r["account[id]"]);
                if (acc == null) return J.Error("Счёт не найден");
                acc.name = name;
            }
            return J.Ok();
        }

        [Handler("Client", "getCurrData")]
        static JObject GetCurrData(Request r) => J.Ok(new { curr = r.State.CardCurrencies.Select(x => new { x.nbu, x.iso, x.name }) });
    }
}
