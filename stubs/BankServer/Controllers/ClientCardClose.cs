// Stands in for the bank server's ClientCard/closeCardAccountRequest: closes an account (or a card
// with its account and the account's other cards), moves the remaining balance the way the user
// chose, and records the request in the requests archive.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientCardController
    {
        /// <summary>typedoprequest: "0" no balance, "1" own card/account (rectype, recid), "2" another bank
        /// (recname, recinn, reciban), "3" an account in this bank (recfiban), "4" a card in this bank (recfcard).</summary>
        [Handler("ClientCard", "closeCardAccountRequest")]
        static JObject CloseCardAccountRequest(Request r)
        {
            var c = r.Client;
            var card = r["cardid"] != "" ? c.cards.FirstOrDefault(k => k.id == r["cardid"]) : null;
            if (r["cardid"] != "" && (card == null || card.statcode == "1")) return J.Error("Карта не найдена или уже закрыта");
            var acc = c.AccountById(card != null ? card.accountid : r["accountid"]);
            if (acc == null || acc.closed == "1") return J.Error("Счёт не найден или уже закрыт");
            if (acc.hasover == "1" || c.cards.Any(k => k.accountid == acc.id && k.overamount > 0))
                return J.Error("Счёт с кредитным лимитом закрыть нельзя");

            Account to = null;
            string toName = c.Fio, toNumber = "", toMfo = "MFO 306500";
            string route = r["typedoprequest"];
            if (acc.rest != 0 && route == "0") return J.Error("Укажите, куда перевести остаток");
            if (acc.rest != 0 && acc.currnbu != "980" && route != "1") return J.Error("Остаток в валюте можно перевести только на свой счёт");
            if (acc.rest != 0)
                switch (route)
                {
                    case "1":
                        to = r["rectype"] == "card" ? c.AccountById(c.cards.FirstOrDefault(k => k.id == r["recid"] && k.statcode == "2")?.accountid)
                            : r["rectype"] == "account" ? c.AccountById(r["recid"]) : null;
                        if (to == null || to.closed == "1") return J.Error("Не выбран счёт для перевода остатка");
                        toNumber = to.number;
                        break;
                    case "2":
                        if (r["recname"].Trim().Length < 3 || r["recname"].Trim().Length > 38) return J.Error("Неверное наименование получателя");
                        if (r["recinn"].Length < 8 || r["recinn"].Length > 10 || !r["recinn"].All(char.IsDigit)) return J.Error("Неверный код получателя");
                        if (r["reciban"].Length != 29 || !r["reciban"].StartsWith("UA")) return J.Error("Неверный IBAN получателя");
                        toName = r["recname"].Trim(); toNumber = r["reciban"]; toMfo = "MFO " + r["reciban"].Substring(4, 6);
                        break;
                    case "3":
                        to = r.State.Clients.SelectMany(x => x.accounts).FirstOrDefault(a => a.iban == r["recfiban"] && a.closed != "1");
                        if (to == null) return J.Error("Счёт получателя в банке не найден");
                        toName = r.State.Clients.First(x => x.accounts.Contains(to)).Fio; toNumber = to.iban;
                        break;
                    case "4":
                        var k2 = r.State.Clients.SelectMany(x => x.cards).FirstOrDefault(k => k.fullnumber == r["recfcard"] && k.statcode == "2");
                        var owner = k2 == null ? null : r.State.Clients.First(x => x.cards.Contains(k2));
                        to = owner?.AccountById(k2.accountid);
                        if (to == null) return J.Error("Карта получателя в банке не найдена");
                        toName = owner.Fio; toNumber = k2.number;
                        break;
                    default:
                        return J.Error("Укажите, куда перевести остаток");
                }
            if (to == acc) return J.Error("Нельзя перевести остаток на закрываемый счёт");
            if (to != null && to.currnbu != acc.currnbu) return J.Error("Валюта счёта получателя отличается от валюты остатка");

            long rest = acc.rest;
            string srcNumber = card != null ? card.number : acc.number;
            if (rest != 0)
            {
                if (to != null) to.rest += rest;
                acc.rest = 0;
                c.operations.Add(new Operation
                {
                    id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = srcNumber, srcname = card != null ? card.name : acc.name,
                    dstinfo = toName + "||" + toNumber + "|" + toMfo + "|Перевод остатка при закрытии счёта " + acc.number,
                    currency = acc.currnbu, amount = rest, fee = 0, statcode = "101", stattext = "Проведена", typepaymentname = "Перевод",
                    cardid = card?.id ?? "", accountid = acc.id
                });
            }
            acc.closed = "1"; acc.date = J.Today; acc.closerb24 = "1";
            foreach (var k in c.cards.Where(k => k.accountid == acc.id))
            {
                k.statcode = "1"; k.stattext = "Закрыта"; k.closerb24 = "1"; k.mbwork = "0";
            }
            c.requests.Add(new ClientRequest
            {
                id = r.State.NewId(), typeid = "card", typerequestid = "6", reqdate = J.Today, reqtime = J.Now,
                reqname = card != null ? "Закрытие карты " + card.number : "Закрытие счёта " + acc.number,
                reqinfo = "Счёт " + acc.number + " (" + acc.curriso + ") закрыт" + (rest != 0 ? "|Остаток " + Printing.Money(rest, acc.curriso) + " переведён: " + toName + ", " + toNumber : ""),
                statcode = "101", stattext = "Выполнена"
            });
            return J.Ok(new { idrequest = c.requests.Last().id });
        }
    }
}
