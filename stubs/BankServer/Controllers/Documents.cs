// Stands in for the bank server's document prints that the app's PrintPDF page asks for: each
// print… / printSend… method makes its document from the account, card, deposit, safe box, power
// of attorney, certificate, statement, registry, request or payment it is about (Printing.Print).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientAccountController
    {
        /// <summary>Requisites of an account; accountid "*<card id>" means the card's account.</summary>
        [Handler("ClientAccount", "printAccountSprData")]
        [Handler("ClientAccount", "printAccountSendSprData")]
        static JObject PrintAccountSprData(Request r)
        {
            var c = r.Client;
            string id = r["accountid"];
            var card = id.StartsWith("*") ? c.cards.FirstOrDefault(k => k.id == id.Substring(1)) : null;
            var acc = c.AccountById(card != null ? card.accountid : id);
            if (acc == null || acc.closed == "1") return J.Error("Счёт не найден");
            var lines = new List<string>
            {
                "Получатель: " + c.Fio,
                "Код получателя (ИНН): " + c.inn,
                "IBAN: " + acc.iban,
                "Счёт: " + acc.number + " (" + acc.name + ")",
                "Валюта: " + acc.curriso,
                "Банк получателя: МФО 306500"
            };
            if (card != null) lines.Add("Карта: " + card.number + " (" + card.productname + ")");
            return Printing.Print(r, "Реквизиты счёта", lines);
        }

        /// <summary>Certificate of a closed account (accountid) or of a closed card (cardid).</summary>
        [Handler("ClientAccount", "printAccountCloseAgreement")]
        [Handler("ClientAccount", "printSendAccountCloseAgreement")]
        static JObject PrintAccountCloseAgreement(Request r)
        {
            var c = r.Client;
            var card = r["cardid"] != "" ? c.cards.FirstOrDefault(k => k.id == r["cardid"]) : null;
            var acc = c.AccountById(card != null ? card.accountid : r["accountid"]);
            if (acc == null || (r["cardid"] != "" && card == null)) return J.Error("Счёт не найден");
            if (card != null ? card.statcode != "1" : acc.closed != "1")
                return J.Error(card != null ? "Карта не закрыта" : "Счёт не закрыт");
            var lines = new List<string>();
            if (card != null) lines.Add("Карта " + card.number + " (" + card.productname + ") закрыта.");
            lines.Add("Счёт " + acc.number + ", IBAN " + acc.iban + ", валюта " + acc.curriso + (acc.closed == "1" ? ", закрыт " + acc.date + "." : ", открыт."));
            lines.Add("Остаток на счёте: " + Printing.Money(acc.rest, acc.curriso));
            lines.Add("Задолженности перед банком по " + (card != null ? "карте" : "счёту") + " нет.");
            return Printing.Print(r, card != null ? "Справка о закрытии карты" : "Справка о закрытии счёта", lines);
        }
    }

    static partial class ClientCardController
    {
        /// <summary>Credit limit agreement of a card (cardid), or of a listed document / request (recordid).</summary>
        [Handler("ClientCard", "printCreditLimitAgreement")]
        [Handler("ClientCard", "printSendCreditLimitAgreement")]
        static JObject PrintCreditLimitAgreement(Request r)
        {
            var c = r.Client;
            string id = r["cardid"] != "" ? r["cardid"] : r["recordid"];
            var card = c.cards.FirstOrDefault(k => k.id == id);
            var doc = card == null ? c.discover.FirstOrDefault(x => x.id == id) : null;
            if (doc != null)
                return Printing.Print(r, doc.typename, new List<string>
                {
                    "Документ № " + doc.id + " от " + doc.datedoc + " " + doc.timedoc,
                    (doc.cardname != "" ? "Карта: " + doc.cardname + "  " : "") + (doc.accountname != "" ? "Счёт: " + doc.accountname : ""),
                    "Сумма: " + Printing.Money(doc.amountdoc, "UAH")
                });
            if (card == null)
            {
                var req = c.requests.FirstOrDefault(q => q.id == id);
                if (req == null) return J.Error("Документ не найден");
                return Printing.Print(r, "Договор о кредитном лимите", RequestLines(req));
            }
            var acc = c.AccountById(card.accountid);
            return Printing.Print(r, "Договор о кредитном лимите", new List<string>
            {
                "Карта: " + card.number + " (" + card.productname + ")",
                "Счёт: " + card.accountnum + ", IBAN " + card.iban,
                "Кредитный лимит: " + Printing.Money(card.overamount, card.curriso),
                "Дата установления: " + (card.overdate == "" ? "—" : card.overdate),
                "Действует до: " + (card.overfindate == "" ? "—" : card.overfindate),
                "Собственные средства: " + Printing.Money(acc?.rest ?? 0, card.curriso)
            });
        }

        [Handler("ClientCard", "printCardVirtualAgreement")]
        [Handler("ClientCard", "printSendCardVirtualAgreement")]
        static JObject PrintCardVirtualAgreement(Request r)
        {
            var card = r.Client.cards.FirstOrDefault(k => k.id == r["cardid"]);
            if (card == null) return J.Error("Карта не найдена");
            return Printing.Print(r, "Договор об открытии карты № " + card.docnum, new List<string>
            {
                "Договор № " + card.docnum + " от " + card.docdate,
                "Карта: " + card.number + " (" + card.productname + ")",
                "Срок действия: " + card.expdate,
                "Счёт: " + card.accountnum + ", IBAN " + card.iban + ", валюта " + card.curriso
            });
        }

        /// <summary>The lines of a service request's document ("|" in reqinfo starts a new line).</summary>
        public static List<string> RequestLines(ClientRequest q)
        {
            var l = new List<string> { "Заявка № " + q.id + ": " + q.reqname, "Дата: " + q.reqdate + " " + q.reqtime };
            l.AddRange(q.reqinfo.Split('|').Where(s => s != ""));
            l.Add("Состояние: " + q.stattext);
            return l;
        }
    }

    static partial class ClientDepositController
    {
        [Handler("ClientDeposit", "printContractDocDeposit")]
        [Handler("ClientDeposit", "printSendContractDocDeposit")]
        static JObject PrintContractDocDeposit(Request r)
        {
            var d = r.Client.deposits.FirstOrDefault(x => x.id == r["depoid"]);
            if (d == null) return J.Error("Депозит не найден");
            return Printing.Print(r, "Договор банковского вклада № " + d.docnum, new List<string>
            {
                "Договор № " + d.docnum + " от " + d.docdate + ", срок до " + d.expdate,
                "Вклад: " + d.name + " (" + d.cname + ", " + d.tname + ")",
                "Сумма вклада: " + Printing.Money(d.amount, d.curriso),
                "Процентная ставка: " + d.intrstrate + "% годовых, " + d.info,
                "Депозитный счёт: " + d.accnum,
                "Отделение: " + d.branchnumber + ", " + d.branchaddress
            });
        }
    }

    static partial class ClientSafeController
    {
        [Handler("ClientSafe", "printSafeAgreement")]
        [Handler("ClientSafe", "printSendSafeAgreement")]
        static JObject PrintSafeAgreement(Request r)
        {
            var s = r.Client.safes.FirstOrDefault(x => x.id == r["contractid"]);
            if (s == null) return J.Error("Договор не найден");
            return Printing.Print(r, "Договор аренды сейфовой ячейки № " + s.ndoc, new List<string>
            {
                "Договор № " + s.ndoc + " с " + s.datestart + " по " + s.datefinish,
                "Ячейка № " + s.num + " (" + s.info + ")",
                "Отделение: " + s.divisionname + ", " + s.divisionaddress
            });
        }
    }

    static partial class ClientGuarantController
    {
        /// <summary>A power of attorney (a trusted person of a safe box).</summary>
        [Handler("ClientGuarant", "printGuarantAgreement")]
        [Handler("ClientGuarant", "printSendGuarantAgreement")]
        static JObject PrintGuarantAgreement(Request r)
        {
            var g = r.Client.guarants.FirstOrDefault(x => x.id == r["contractid"]);
            if (g == null) return J.Error("Доверенность не найдена");
            var safe = r.Client.safes.FirstOrDefault(s => s.id == g.subjectid);
            return Printing.Print(r, g.typename, new List<string>
            {
                "Доверенное лицо: " + g.lastname + " " + g.firstname + " " + g.middlename,
                "ИНН: " + g.inn + ", документ: " + g.docseria + " " + g.docnumber,
                "Ячейка: " + (safe != null ? "№ " + safe.num + " (" + safe.info + "), договор " + safe.ndoc + ", " + safe.divisionname : g.subjectid),
                "Действует до: " + g.datefinish
            });
        }
    }

    static partial class ClientOperationController
    {
        /// <summary>Registry id[0] for d1..d2: the operations of that payee group (sid, or the recipient's name).</summary>
        [Handler("ClientOperation", "printRegistryData")]
        [Handler("ClientOperation", "printSendRegistryData")]
        static JObject PrintRegistryData(Request r)
        {
            string id = r["id[0]"];
            var ops = InPeriod(r.Client.operations, r["d1"], r["d2"])
                .Where(o => o.sid == id || o.dstinfo.Split("||")[0] == id).ToList();
            if (ops.Count == 0) return J.Error("Реестр не найден");
            var lines = new List<string> { "Получатель: " + ops[0].dstinfo.Split("||")[0], "Период: " + r["d1"] + " - " + r["d2"], "" };
            lines.AddRange(ops.Select(OpLine));
            lines.Add("");
            lines.AddRange(ops.GroupBy(o => o.currency).Select(g => "Итого: " + g.Count() + " оп., " + Printing.Money(g.Sum(o => o.amount), Iso(g.Key))));
            return Printing.Print(r, "Реестр платежей", lines);
        }

        /// <summary>Statement of card[id] or account[id] for date[first]..date[last].</summary>
        [Handler("ClientOperation", "printStatementDoc")]
        [Handler("ClientOperation", "printSendStatementDoc")]
        static JObject PrintStatementDoc(Request r)
        {
            var c = r.Client;
            var card = c.cards.FirstOrDefault(k => r["card[id]"] != "" && k.id == r["card[id]"]);
            var acc = c.AccountById(card != null ? card.accountid : r["account[id]"]);
            if (acc == null || (r["card[id]"] != "" && card == null)) return J.Error("Счёт не найден");
            var ops = InPeriod(c.operations, r["date[first]"], r["date[last]"])
                .Where(o => card != null ? o.cardid == card.id : o.accountid == acc.id).ToList();
            var lines = new List<string>
            {
                (card != null ? "Карта: " + card.number + ", " : "") + "Счёт: " + acc.number + ", IBAN " + acc.iban,
                "Период: " + r["date[first]"] + " - " + r["date[last]"],
                ""
            };
            lines.AddRange(ops.Count == 0 ? new List<string> { "Операций за период нет." } : ops.Select(OpLine).ToList());
            lines.Add("");
            lines.Add("Поступило за период: " + Printing.Money(ops.Where(o => o.incoming == "1").Sum(o => o.amount), acc.curriso));
            lines.Add("Списано за период: " + Printing.Money(ops.Where(o => o.incoming != "1").Sum(o => o.amount + o.fee), acc.curriso));
            lines.Add("Остаток на " + J.Today + ": " + Printing.Money(acc.rest, acc.curriso));
            return Printing.Print(r, "Выписка по " + (card != null ? "карте" : "счёту"), lines);
        }

        static IEnumerable<Operation> InPeriod(IEnumerable<Operation> ops, string d1, string d2) =>
            ops.Where(o => Printing.Date(o.date) >= Printing.Date(d1) && (d2 == "" || Printing.Date(o.date) <= Printing.Date(d2)))
               .OrderBy(o => Printing.Date(o.date));

        public static string Iso(string nbu) => nbu == "980" ? "UAH" : nbu == "840" ? "USD" : nbu == "978" ? "EUR" : nbu;

        public static string OpLine(Operation o)
        {
            var p = o.dstinfo.Split("||");
            return o.date + " " + o.time + "  " + o.srcnumber + " → " + p[0] + (p.Length > 1 ? " (" + p[1].Replace("|", ", ").TrimEnd(' ', ',') + ")" : "")
                + "  " + Printing.Money(o.amount, Iso(o.currency)) + (o.fee != 0 ? ", комиссия " + Printing.Money(o.fee, Iso(o.currency)) : "") + "  " + o.stattext;
        }
    }

    static partial class PaymentBasketController
    {
        /// <summary>The document of a request from the requests archive (any type).</summary>
        [Handler("PaymentBasket", "printCurrencyExchange")]
        [Handler("PaymentBasket", "printSendCurrencyExchange")]
        static JObject PrintCurrencyExchange(Request r)
        {
            var q = r.Client.requests.FirstOrDefault(x => x.id == r["id[0]"]);
            if (q == null) return J.Error("Заявка не найдена");
            if (q.typeprn == "0") return J.Error("По этой заявке документ не формируется");
            return Printing.Print(r, "Заявка: " + q.reqname, ClientCardController.RequestLines(q));
        }

        /// <summary>Receipt of a payment: an operation, a basket payment or a saved payment (id[]).</summary>
        [Handler("PaymentBasket", "printBasketPayment")]
        [Handler("PaymentBasket", "printSendBasketPayment")]
        static JObject PrintBasketPayment(Request r)
        {
            var c = r.Client;
            string id = r.Has("id[]") ? r["id[]"] : r["id[0]"];
            var o = c.operations.Concat(c.basket).FirstOrDefault(x => x.id == id);
            var t = o == null ? c.templates.FirstOrDefault(x => x.id == id) : null;
            if (o == null && t == null) return J.Error("Платёж не найден");
            if (o == null)
                return Printing.Print(r, "Квитанция", new List<string>
                {
                    "Дата: " + t.dateoper,
                    "Платёж: " + t.typepaymentname + ", " + t.namesubworktrend,
                    "Плательщик (лицевой счёт, телефон): " + t.identpayer,
                    "Сумма: " + Printing.Money(t.amountpay, ClientOperationController.Iso(t.currency))
                });
            var p = o.dstinfo.Split("||");
            var rest = p.Length > 1 ? p[1].Split('|') : new string[0];
            var lines = new List<string>
            {
                "Квитанция № " + o.id + " от " + o.date + " " + o.time,
                "Плательщик: " + c.Fio + ", " + o.srcnumber + " (" + o.srcname + ")",
                "Получатель: " + p[0]
            };
            lines.AddRange(rest.Where(s => s != ""));
            lines.Add("Вид платежа: " + o.typepaymentname + (o.identpayer != "" ? ", " + o.identpayer : ""));
            lines.Add("Сумма: " + Printing.Money(o.amount, ClientOperationController.Iso(o.currency)));
            lines.Add("Комиссия: " + Printing.Money(o.fee, ClientOperationController.Iso(o.currency)));
            lines.Add("Состояние: " + o.stattext);
            return Printing.Print(r, "Квитанция", lines);
        }
    }
}
