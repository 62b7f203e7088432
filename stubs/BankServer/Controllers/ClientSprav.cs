// Stands in for the bank server's ClientSprav controller: bank certificates about an account's
// balance: the list of ordered ones, ordering one (its fee paid from the chosen source), and
// printing a certificate or the sample.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientSpravController
    {
        /// <summary>The fee for a certificate in UAH kopecks: the getFeeOther tariff "10".</summary>
        static long SpravFee(Request r) => r.State.CardServiceFees.TryGetValue("10", out long fee) ? fee : 5000;

        [Handler("ClientSprav", "showSpravRequests")]
        static JObject ShowSpravRequests(Request r) =>
            J.Ok(new { requests = r.Client.spravs.OrderByDescending(s => Printing.Date(s.date)).ThenByDescending(s => s.time).Select(s => J.Str(s)) });

        /// <summary>Orders a certificate about accountid, the account of cardid, or (neither given) all open accounts.</summary>
        [Handler("ClientSprav", "openSpravRequest")]
        static JObject OpenSpravRequest(Request r)
        {
            var c = r.Client;
            var card = r["cardid"] != "" ? c.cards.FirstOrDefault(k => k.id == r["cardid"] && k.statcode != "1") : null;
            var acc = c.AccountById(card != null ? card.accountid : r["accountid"]);
            if ((r["cardid"] != "" && card == null) || (r["accountid"] != "" && acc == null) || (acc != null && acc.closed == "1"))
                return J.Error("Счёт не найден");
            var src = r["srctype"] == "card" ? c.AccountById(c.cards.FirstOrDefault(k => k.id == r["srcid"] && k.statcode == "2")?.accountid)
                : r["srctype"] == "account" ? c.accounts.FirstOrDefault(a => a.id == r["srcid"] && a.closed != "1") : null;
            if (src == null) return J.Error("Не выбран источник оплаты комиссии");
            if (src.currnbu != "980") return J.Error("Комиссия оплачивается с гривневой карты или счёта");
            long fee = SpravFee(r);
            if (src.rest < fee) return J.Error("Недостаточно средств для оплаты комиссии");
            src.rest -= fee;
            var s = new Sprav
            {
                opId = r.State.NewId(),
                opname = "Справка о наличии счёта и остатке",
                date = J.Today,
                time = J.Now,
                info = acc != null ? "Счёт " + acc.number + " (" + acc.curriso + ")" : "Все открытые счета",
                cardid = card?.id ?? "",
                accountid = acc?.id ?? "",
                fee = fee
            };
            c.spravs.Add(s);
            c.operations.Add(new Operation
            {
                id = r.State.NewId(), date = s.date, time = s.time, srcnumber = r["srcnumber"], srcname = src.name,
                dstinfo = "Комиссия банка||" + s.opname + "|MFO 306500|Справка № " + s.opId, currency = "980",
                amount = fee, fee = 0, statcode = "101", stattext = "Проведена", typepaymentname = "Комиссия",
                cardid = r["srctype"] == "card" ? r["srcid"] : "", accountid = src.id
            });
            return J.Ok(new { idrequest = s.opId, notsms = "1" });
        }

        /// <summary>An ordered certificate (contractid), with the balances as of now.</summary>
        [Handler("ClientSprav", "printSpravAgreement")]
        [Handler("ClientSprav", "printSendSpravAgreement")]
        static JObject PrintSpravAgreement(Request r)
        {
            var s = r.Client.spravs.FirstOrDefault(x => x.opId == r["contractid"]);
            if (s == null) return J.Error("Справка не найдена");
            if (s.statcode != "101") return J.Error("Справка ещё не готова");
            var lines = new List<string> { "Справка № " + s.opId + " от " + s.date, "" };
            lines.AddRange(SpravLines(r.Client, s.accountid));
            return Printing.Print(r, s.opname, lines);
        }

        /// <summary>The sample of a certificate (tepmlate=template), made from the client's own accounts.</summary>
        [Handler("ClientSprav", "printSpravAgreementTemplate")]
        [Handler("ClientSprav", "printSendSpravAgreementTemplate")]
        static JObject PrintSpravAgreementTemplate(Request r)
        {
            var lines = new List<string> { "ОБРАЗЕЦ (справка выдаётся после оплаты комиссии " + Printing.Money(SpravFee(r), "UAH") + ")", "" };
            lines.AddRange(SpravLines(r.Client, ""));
            return Printing.Print(r, "Справка о наличии счёта и остатке (образец)", lines);
        }

        static IEnumerable<string> SpravLines(Client c, string accountid)
        {
            yield return "Настоящим банк подтверждает, что " + c.Fio + " (ИНН " + c.inn + ") по состоянию на " + J.Today + " имеет в банке:";
            foreach (var a in c.accounts.Where(a => accountid == "" ? a.closed != "1" : a.id == accountid))
                yield return "счёт " + a.number + ", IBAN " + a.iban + ", " + (a.closed == "1" ? "закрыт " + a.date : "остаток " + Printing.Money(a.rest, a.curriso));
        }
    }
}
