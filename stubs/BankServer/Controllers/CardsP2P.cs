// Stands in for the bank server's card-to-card top-up calls (PaymentSchedule/verifyCardForP2P,
// Payment/getMerchantTranserFromCard, Payment/StartPaymentCreateP2P, PaymentSchedule/createPaymentP2P)
// and for the acquirer's payment page that the app shows in a WebView (GET /ib2/?appdata[controller]=Acquirer):
// the page takes the other bank's card, credits the client's card and links to the app's return address.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class PaymentScheduleController
    {
        [Handler("PaymentSchedule", "verifyCardForP2P")]
        static JObject VerifyCardForP2P(Request r)
        {
            var card = r.Client.cards.FirstOrDefault(x => x.id == r["cardid"] && r["cardid"] != "");
            if (card == null || card.statcode != "2" || card.creditable != "1") return J.Error("Карта недоступна для пополнения");
            if (card.currnbu != "980") return J.Error("Пополнение с карты другого банка возможно только на гривневую карту");
            return J.Ok(new { desc = "Пополнение карты " + card.number });
        }

        /// <summary>Registers the acquirer transaction (idagregator) for the client's card; the page then takes the payment.</summary>
        [Handler("PaymentSchedule", "createPaymentP2P")]
        static JObject CreatePaymentP2P(Request r)
        {
            var card = r.Client.cards.FirstOrDefault(x => x.id == r["cardid"] && x.statcode == "2" && x.currnbu == "980");
            if (card == null) return J.Error("Карта недоступна для пополнения");
            var t = r.State.P2PTransfers.FirstOrDefault(x => x.id == r["idagregator"] && x.clientid == r.Client.id);
            if (t == null || t.amount.ToString() != r["amountpay"]) return J.Error("Транзакция не найдена");
            if (t.status != "created") return J.Error("Транзакция уже зарегистрирована");
            if (r["statusid"] != t.status) return J.Error("Неверный статус транзакции");
            t.cardid = card.id;
            t.status = "registered";
            return J.Ok();
        }
    }

    static partial class PaymentController
    {
        [Handler("Payment", "getMerchantTranserFromCard")]
        static JObject GetMerchantTranserFromCard(Request r)
        {
            if (r.Session.p2pkey == "") r.Session.p2pkey = Guid.NewGuid().ToString("N");
            return J.Ok(new { merchantid = "P2P" + r.Client.id, merchantkey = r.Session.p2pkey });
        }

        [Handler("Payment", "StartPaymentCreateP2P")]
        static JObject StartPaymentCreateP2P(Request r)
        {
            if (r["merchantid"] != "P2P" + r.Client.id || r.Session.p2pkey == "" || r["merchantkey"] != r.Session.p2pkey)
                return J.Error("Неверные данные мерчанта");
            if (!long.TryParse(r["amount"], out long amount) || amount < 100) return J.Error("Сумма должна быть не меньше 1.00 UAH");
            if (r["url_ok"].Trim() == "" || r["url_bad"].Trim() == "") return J.Error("Не указаны адреса возврата");
            var t = new P2PTransfer { id = Guid.NewGuid().ToString("N"), clientid = r.Client.id, amount = amount, desc = r["desc"], url_ok = r["url_ok"].Trim(), url_bad = r["url_bad"].Trim() };
            r.State.P2PTransfers.Add(t);
            return J.Ok(new { t.id, t.status, url_pay = r.Server.BaseAddress + "/ib2/?appdata%5Bcontroller%5D=Acquirer&appdata%5Bmethod%5D=page&tx=" + t.id });
        }
    }

    /// <summary>The acquirer's web pages (r.Html), reached without a ticket.</summary>
    static partial class AcquirerController
    {
        static string H(string s) => WebUtility.HtmlEncode(s ?? "");

        static string Page(string title, string body) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + H(title) + "</title></head><body><h3>" + H(title) + "</h3>" + body + "</body></html>";

        static string Form(P2PTransfer t, string error) => Page("Оплата картой",
            "<p>" + H(t.desc) + "</p><p>Сумма: " + ClientCardController.Money(t.amount) + " UAH</p>"
            + (error != "" ? "<p style=\"color:red\">" + H(error) + "</p>" : "")
            + "<form method=\"get\" action=\"/ib2/\">"
            + "<input type=\"hidden\" name=\"appdata[controller]\" value=\"Acquirer\"><input type=\"hidden\" name=\"appdata[method]\" value=\"pay\">"
            + "<input type=\"hidden\" name=\"tx\" value=\"" + H(t.id) + "\">"
            + "<p>Номер карты <input name=\"pan\" inputmode=\"numeric\" placeholder=\"0000 0000 0000 0000\"></p>"
            + "<p>Срок действия <input name=\"exp\" placeholder=\"MM/YY\"> CVV <input name=\"cvv\" type=\"password\" placeholder=\"123\"></p>"
            + "<p><button type=\"submit\">Оплатить</button></p></form>"
            + "<p><a href=\"" + H(t.url_bad) + "\">Отменить</a></p>");

        static string Done(P2PTransfer t) => Page("Платёж выполнен",
            "<p>" + H(t.desc) + ": " + ClientCardController.Money(t.amount) + " UAH с карты " + H(t.sender) + "</p>"
            + "<p><a href=\"" + H(t.url_ok) + "\">Вернуться в приложение</a></p>");

        static string Fail(string text) => Page("Ошибка", "<p>" + H(text) + "</p>");

        [Handler("Acquirer", "page", Sessionless = true)]
        static JObject PayPage(Request r)
        {
            var t = r.State.P2PTransfers.FirstOrDefault(x => x.id == r["tx"] && r["tx"] != "");
            r.Html = t == null ? Fail("Транзакция не найдена") : t.status == "paid" ? Done(t) : Form(t, "");
            return J.Ok();
        }

        /// <summary>Checks the other bank's card, credits the client's card (its account) and records the incoming operation.</summary>
        [Handler("Acquirer", "pay", Sessionless = true)]
        static JObject Pay(Request r)
        {
            // This stub accepts any 16-digit number that passes the Luhn check, with an unexpired
            // MM/YY date and any three-digit CVV, and takes no money from that card before
            // crediting the client's account; a real acquirer authorises the charge with the
            // issuing bank, which can decline it.
            var t = r.State.P2PTransfers.FirstOrDefault(x => x.id == r["tx"] && r["tx"] != "");
            if (t == null) { r.Html = Fail("Транзакция не найдена"); return J.Ok(); }
            if (t.status == "paid") { r.Html = Done(t); return J.Ok(); }
            string pan = Regex.Replace(r["pan"], @"[\s-]", "");
            string error = "";
            if (t.status != "registered") error = "Платёж не зарегистрирован банком получателя";
            else if (!Regex.IsMatch(pan, @"^\d{16}$") || !PaymentMBController.Luhn(pan)) error = "Неверный номер карты";
            else if (!DateTime.TryParseExact(r["exp"].Trim(), "MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var exp) || exp.AddMonths(1) <= DateTime.Today)
                error = "Неверный срок действия карты";
            else if (!Regex.IsMatch(r["cvv"].Trim(), @"^\d{3}$")) error = "Неверный CVV";
            var c = r.State.ClientById(t.clientid);
            var card = c?.cards.FirstOrDefault(x => x.id == t.cardid && x.statcode == "2");
            var acc = card == null ? null : c.AccountById(card.accountid);
            if (error == "" && acc == null) error = "Карта получателя недоступна";
            if (error != "") { r.Html = Form(t, error); return J.Ok(); }
            acc.rest += t.amount;
            t.sender = pan.Substring(0, 6) + "******" + pan.Substring(12);
            t.status = "paid";
            c.operations.Add(new Operation
            {
                id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = t.sender, srcname = "Карта другого банка",
                dstinfo = c.Fio + "||" + card.number + "|MFO 306500|" + t.desc, currency = card.currnbu, amount = t.amount, fee = 0,
                statcode = "101", stattext = "Проведена", typepaymentname = "Пополнение с карты другого банка", cardid = card.id, accountid = acc.id, incoming = "1"
            });
            r.Html = Done(t);
            return J.Ok();
        }
    }
}
