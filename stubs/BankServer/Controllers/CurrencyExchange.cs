// Stands in for the bank server's currency exchange (Payment/getCurrencyExchangeRateNew,
// Payment/registerCurrencyExchange): buying, selling and converting between the client's own cards and
// accounts at the bank's published rates (www/dataonline.json, the file /currency/dataonline.json serves).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class PaymentController
    {
        /// <summary>A quote: rec = floor(send * num / den), send = ceil(rec * den / num); rate is the price shown.</summary>
        class Quote
        {
            public long num, den;
            public string rate, name, typerequestid;
            public long Rec(long send) => (long)((System.Numerics.BigInteger)send * num / den);
            public long Send(long rec) => (long)(((System.Numerics.BigInteger)rec * den + num - 1) / num);
        }

        /// <summary>The published rates: "buy"/"cell" per iso ("USD", or "EUR/USD" for a cross rate), UAH in kopecks per unit (cross in thousandths).</summary>
        static JArray Rates()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "www", "dataonline.json");
            if (!File.Exists(file)) file = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "www", "dataonline.json");
            return (JArray)JObject.Parse(File.ReadAllText(file))["rates"];
        }

        static Quote GetQuote(Account src, Account dst)
        {
            var rates = Rates();
            JToken Rate(string iso) => rates.FirstOrDefault(x => (string)x["iso"] == iso);
            if (src.currnbu == "980" || dst.currnbu == "980")
            {
                bool buy = src.currnbu == "980";
                var x = Rate(buy ? dst.curriso : src.curriso);
                if (x == null) return null;
                long v = long.Parse((string)x[buy ? "cell" : "buy"]);
                return new Quote
                {
                    num = buy ? 100 : v, den = buy ? v : 100, rate = (v / 100m).ToString("0.00", CultureInfo.InvariantCulture),
                    name = buy ? "Покупка валюты" : "Продажа валюты", typerequestid = buy ? "20" : "21"
                };
            }
            // A cross rate "BASE/QUOTE": the client buying BASE pays "cell" QUOTE per unit, selling BASE gets "buy".
            var c = Rate(dst.curriso + "/" + src.curriso);
            bool buyBase = c != null;
            c = c ?? Rate(src.curriso + "/" + dst.curriso);
            if (c == null) return null;
            long w = long.Parse((string)c[buyBase ? "cell" : "buy"]);
            return new Quote
            {
                num = buyBase ? 1000 : w, den = buyBase ? w : 1000, rate = (w / 1000m).ToString("0.000", CultureInfo.InvariantCulture),
                name = "Конвертация валюты", typerequestid = "22"
            };
        }

        /// <summary>The client's own open card account or account (type "card"/"account" and id).</summary>
        static Account Own(Request r, string type, string id, bool credit, out string number)
        {
            number = "";
            var c = r.Client;
            if (type == "card")
            {
                var k = c.cards.FirstOrDefault(x => x.id == id && x.statcode == "2" && (credit ? x.creditable : x.debetable) == "1");
                number = "карту " + k?.number;
                return k == null ? null : c.AccountById(k.accountid);
            }
            var a = c.AccountById(id);
            number = "счёт " + a?.number;
            return a != null && a.closed != "1" && (credit ? a.creditable : a.debetable) == "1" ? a : null;
        }

        static string Amount(long minor) => (minor / 100m).ToString("#,0.00", CultureInfo.InvariantCulture).Replace(",", " ").Replace(".", ",");

        [Handler("Payment", "getCurrencyExchangeRateNew")]
        static JObject GetCurrencyExchangeRateNew(Request r)
        {
            var src = Own(r, r["srctype"], r["srcid"], false, out _);
            var dst = Own(r, r["dsttype"], r["dstid"], true, out _);
            if (src == null) return J.Error("Счёт списания недоступен");
            if (dst == null) return J.Error("Счёт зачисления недоступен");
            if (src.currnbu == dst.currnbu) return J.Error("Выберите счета в разных валютах");
            var q = GetQuote(src, dst);
            if (q == null) return J.Error("Обмен " + src.curriso + " на " + dst.curriso + " не проводится");
            if (!long.TryParse(r["amount"], out long amount) || amount <= 0) return J.Error("Укажите сумму");
            // The amount is in currencyamount; "" = the page's main field: the foreign currency (euro when converting).
            string cur = r["currencyamount"] != "" ? r["currencyamount"]
                : src.currnbu == "980" ? dst.currnbu : dst.currnbu == "980" ? src.currnbu : src.currnbu == "978" ? src.currnbu : dst.currnbu;
            if (cur != src.currnbu && cur != dst.currnbu) return J.Error("Неверная валюта суммы");
            long send = cur == src.currnbu ? amount : q.Send(amount);
            long rec = cur == src.currnbu ? q.Rec(amount) : amount;
            if (rec <= 0) return J.Error("Сумма слишком мала для обмена");
            if (send > src.rest) return J.Error("Недостаточно средств: доступно " + Amount(src.rest) + " " + src.curriso);
            return J.Ok(new { amountsend = send, amountrec = rec, amountfee = 0, q.rate });
        }

        /// <summary>Executes a quoted exchange at once (no SMS in this client): both amounts move, both accounts get an operation, the request goes to the requests archive.</summary>
        [Handler("Payment", "registerCurrencyExchange")]
        static JObject RegisterCurrencyExchange(Request r)
        {
            var c = r.Client;
            var src = Own(r, r["srctype"], r["srcid"], false, out string srcnum);
            var dst = Own(r, r["dsttype"], r["dstid"], true, out string dstnum);
            if (src == null) return J.Error("Счёт списания недоступен");
            if (dst == null) return J.Error("Счёт зачисления недоступен");
            if (src.currnbu == dst.currnbu) return J.Error("Выберите счета в разных валютах");
            var q = GetQuote(src, dst);
            if (q == null) return J.Error("Обмен " + src.curriso + " на " + dst.curriso + " не проводится");
            if (!long.TryParse(r["amt"], out long send) || !long.TryParse(r["amtrec"], out long rec) || send <= 0 || rec <= 0) return J.Error("Получите курс обмена");
            if (r["rate"] != q.rate || rec != q.Rec(send) && send != q.Send(rec)) return J.Error("Курс изменился. Получите курс заново");
            if (send > src.rest) return J.Error("Недостаточно средств: доступно " + Amount(src.rest) + " " + src.curriso);
            src.rest -= send;
            dst.rest += rec;
            var foreign = src.currnbu == "980" ? dst : src;
            string what = (q.typerequestid == "20" ? "Покупка " + Amount(rec) : "Продажа " + Amount(send)) + " " + foreign.curriso;
            if (q.typerequestid == "22") what = "Конвертация " + Amount(send) + " " + src.curriso + " в " + Amount(rec) + " " + dst.curriso;
            what += " по курсу " + q.rate.Replace(".", ",");
            string srccard = r["srctype"] == "card" ? r["srcid"] : "", dstcard = r["dsttype"] == "card" ? r["dstid"] : "";
            var req = new ClientRequest
            {
                id = r.State.NewId(), typeid = "exchange", typerequestid = q.typerequestid, reqdate = J.Today, reqtime = J.Now, reqname = q.name,
                reqinfo = what + "|Списано " + Amount(send) + " " + src.curriso + (r["srctype"] == "card" ? " с карты " : " со счёта ") + srcnum.Substring(srcnum.IndexOf(' ') + 1) + "|Зачислено " + Amount(rec) + " " + dst.curriso + " на " + dstnum,
                statcode = "101", stattext = "Исполнена", typeprn = "1", cardid = srccard
            };
            c.requests.Add(req);
            c.operations.Add(new Operation
            {
                id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = srcnum.Substring(srcnum.IndexOf(' ') + 1), srcname = q.name,
                dstinfo = c.Fio + "||" + dstnum.Substring(dstnum.IndexOf(' ') + 1) + "|MFO " + PaymentMBController.OwnMfo + "|" + what,
                currency = src.currnbu, amount = send, fee = 0, statcode = "101", stattext = "Проведена", typepaymentname = q.name, cardid = srccard, accountid = src.id
            });
            c.operations.Add(new Operation
            {
                id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = srcnum.Substring(srcnum.IndexOf(' ') + 1), srcname = q.name,
                dstinfo = c.Fio + "||" + dstnum.Substring(dstnum.IndexOf(' ') + 1) + "|MFO " + PaymentMBController.OwnMfo + "|" + what,
                currency = dst.currnbu, amount = rec, fee = 0, statcode = "101", stattext = "Проведена", typepaymentname = q.name, cardid = dstcard, accountid = dst.id, incoming = "1"
            });
            return J.Ok(new { idrequest = req.id, notsms = "1" });
        }
    }
}
