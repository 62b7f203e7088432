// Stands in for the bank server's ClientDeposit controller (deposit lists, statement, products,
// opening, one-off top-up and closing confirmed by SMS code, auto-prolongation) and for
// Client/renameDepositData. Opening has no SMS step in the app, so it is done on the call.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientDepositController
    {
        [Handler("ClientDeposit", "getClientDataDeposit")]
        static JObject GetClientDataDeposit(Request r) => J.Ok(new { depos = r.Client.deposits.Where(d => d.closed != "1").Select(DepositJson) });

        [Handler("ClientDeposit", "getClientDataDepositArchive")]
        static JObject GetClientDataDepositArchive(Request r) => J.Ok(new { deposarchive = r.Client.deposits.Where(d => d.closed == "1").Select(DepositJson) });

        /// <summary>A deposit as the list replies carry it (without the stand-in's own fields).</summary>
        static JObject DepositJson(Deposit d)
        {
            var o = (JObject)J.Str(d);
            o.Remove("payout"); o.Remove("opers"); o.Remove("schedule");
            return o;
        }

        [Handler("ClientDeposit", "getDepoStatement")]
        static JObject GetDepoStatement(Request r)
        {
            var d = r.Client.deposits.FirstOrDefault(x => x.id == r["id"]);
            if (d == null) return J.Error("Депозит не найден");
            return J.Ok(new { opers = d.opers.Select(s => new { op = new { s.date }, depo = new { interest = new { s.info } }, pay = new { s.amount } }) });
        }

        [Handler("ClientDeposit", "depoStDate")]
        static JObject DepoStDate(Request r) => J.Ok(new { date = J.Today });

        /// <summary>Products offered in the currency currnbu.</summary>
        [Handler("ClientDeposit", "getDepoTypes")]
        static JObject GetDepoTypes(Request r) => J.Ok(new
        {
            depotypes = r.State.DepoTypes.Where(t => t.currencies.Contains(r["currnbu"])).Select(t =>
            {
                var o = (JObject)J.Str(t);
                o.Remove("currencies");
                return o;
            })
        });

        /// <summary>Opening and top-ups between the client's own accounts are free; the call checks what it quotes for.</summary>
        [Handler("ClientDeposit", "feeDepoRequest")]
        static JObject FeeDepoRequest(Request r)
        {
            if (r["requesttype"] == "0" && r.State.DepoTypes.All(t => t.type != r["depotype"])) return J.Error("Вид депозита не найден");
            if (r["requesttype"] == "1" && OpenDeposit(r.Client, r["depoid"]) == null) return J.Error("Депозит не найден");
            if (SourceAccount(r.Client, r["srctype"], r["srcid"], "") == null) return J.Error("Источник средств не найден");
            if (!long.TryParse(r["depoamount"], out long amount) || amount <= 0) return J.Error("Неверная сумма");
            return J.Ok(new { depofee = 0 });
        }

        [Handler("ClientDeposit", "openDepoRequest")]
        static JObject OpenDepoRequest(Request r)
        {
            if (r["currnbu"] == "-1") return ResendOtp(r, r["depotype"]);
            var c = r.Client;
            var t = r.State.DepoTypes.FirstOrDefault(x => x.type == r["depotype"]);
            if (t == null) return J.Error("Вид депозита не найден");
            if (!t.currencies.Contains(r["currnbu"])) return J.Error("Депозит «" + t.name + "» не открывается в этой валюте");
            var src = SourceAccount(c, r["srctype"], r["srcid"], r["srcnumber"]);
            if (src == null) return J.Error("Источник средств не найден");
            if (src.currnbu != r["currnbu"]) return J.Error("Валюта источника не совпадает с валютой депозита");
            var back = PayoutAccount(c, r["dstnumber"], r["currnbu"]);
            if (back == null || r["dstnumber"] == "") return J.Error("Счёт для возврата депозита не найден");
            if (back.currnbu != r["currnbu"]) return J.Error("Счёт для возврата должен быть в валюте депозита");
            if (!long.TryParse(r["depoamount"], out long amount) || amount < t.amountnewmin || amount > t.amountnewmax)
                return J.Error("Сумма депозита должна быть от " + Money(t.amountnewmin) + " до " + Money(t.amountnewmax));
            if (!DateTime.TryParseExact(r["expdate"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                return J.Error("Неверная дата окончания депозита");
            int days = (end - DateTime.Today).Days + 1;
            if (days < int.Parse(t.daysmin) || days > int.Parse(t.daysmax))
                return J.Error("Срок депозита «" + t.name + "» от " + t.daysmin + " до " + t.daysmax + " дней");
            DepoSchedule sch = null;
            Account src2 = null;
            if (r["elementschedule"] != "")
            {
                if (t.canadd != "T") return J.Error("Депозит «" + t.name + "» не пополняется");
                // No "other source" chosen (cardid2 and account2 ""): the top-ups come from the opening source.
                src2 = r["cardid2"] != "" ? SourceAccount(c, "card", r["cardid2"], "") : r["account2"] != "" ? SourceAccount(c, "account", "", r["account2"]) : src;
                if (src2 == null) return J.Error("Источник регулярного пополнения не найден");
                if (src2.currnbu != r["currnbu"]) return J.Error("Валюта источника пополнения не совпадает с валютой депозита");
                if (!long.TryParse(r["amountadd"], out long add) || add < t.amountaddmin || add > t.amountaddmax)
                    return J.Error("Сумма пополнения должна быть от " + Money(t.amountaddmin) + " до " + Money(t.amountaddmax));
                if ((r["elementschedule"] == "4" || r["elementschedule"] == "9") && r["nday"] == "") return J.Error("Не указан день пополнения");
                sch = new DepoSchedule { elementschedule = r["elementschedule"], nday = r["nday"], amountadd = add, datefinishschedule = r["datefinishschedule"], cardid2 = r["cardid2"], account2 = r["account2"], currency2 = r["currency2"] };
            }
            long addNow = sch != null && r["execthedulenow"] == "1" ? sch.amountadd : 0;
            if (src.rest < amount + (src2 == src ? addNow : 0) || addNow > 0 && src2 != src && src2.rest < addNow)
                return J.Error("Недостаточно средств на источнике");

            string id = r.State.NewId();
            var div = r.State.Divisions.FirstOrDefault();
            var d = new Deposit
            {
                id = id, expdate = end.ToString("dd.MM.yyyy"), docnum = "D-" + id, docdate = J.Today,
                name = r["deponame"] != "" ? r["deponame"] : t.name, curriso = src.curriso, altcurrnbu = src.currnbu,
                intrstrate = t.interestrate, info = t.typeinterest == "0" ? "выплата процентов еженедельно" : t.typeinterest == "1" ? "выплата процентов ежемесячно" : "проценты в конце срока",
                amount = amount, amountaddmin = t.amountaddmin, amountaddmax = t.amountaddmax,
                branchaddress = div?.address ?? "", branchnumber = div == null ? "" : div.id.PadLeft(3, '0'),
                accnum = "2630" + id.PadLeft(10, '0'), destination = "Пополнение депозита D-" + id,
                canadd = t.canadd, canclose = t.cancloseearly == "T" ? "2" : "0", canextend = r["autoextend"] == "T" ? "1" : "0",
                cname = t.name, tname = "Срочный", openrb24 = "1", payout = r["dstnumber"], schedule = sch
            };
            src.rest -= amount;
            d.opers.Add(new StmtLine { date = J.Today, info = "Открытие депозита", amount = amount });
            if (addNow > 0)
            {
                src2.rest -= addNow;
                d.amount += addNow;
                d.opers.Add(new StmtLine { date = J.Today, info = "Регулярное пополнение", amount = addNow });
            }
            c.deposits.Add(d);
            string reqid = r.State.NewId();
            AddRequest(r, reqid, "deposit", "0", "Открытие депозита " + d.docnum, d.name + "|" + Money(d.amount) + " " + d.curriso + "|До " + d.expdate);
            return J.Ok(new { idrequest = reqid, notsms = "1" });
        }

        [Handler("ClientDeposit", "addMoneyDepoRequest")]
        static JObject AddMoneyDepoRequest(Request r)
        {
            if (r["currnbu"] == "-1") return ResendOtp(r, r["depoamount"]);
            var d = OpenDeposit(r.Client, r["depoid"]);
            if (d == null) return J.Error("Депозит не найден");
            if (d.canadd != "T") return J.Error("Депозит не пополняется");
            var src = SourceAccount(r.Client, r["srctype"], r["srcid"], r["srcnumber"]);
            if (src == null) return J.Error("Источник средств не найден");
            if (src.currnbu != d.altcurrnbu) return J.Error("Валюта источника не совпадает с валютой депозита");
            if (!long.TryParse(r["depoamount"], out long amount) || amount <= 0 || amount < d.amountaddmin || amount > d.amountaddmax)
                return J.Error("Сумма пополнения должна быть от " + Money(d.amountaddmin) + " до " + Money(d.amountaddmax));
            if (src.rest < amount) return J.Error("Недостаточно средств на источнике");
            return NewRequest(r, new DepoRequest { kind = "add", depoid = d.id, srctype = r["srctype"], srcid = r["srcid"], srcnumber = r["srcnumber"], amount = amount });
        }

        [Handler("ClientDeposit", "cancelDepoRequest")]
        static JObject CancelDepoRequest(Request r)
        {
            var d = OpenDeposit(r.Client, r["depoid"]);
            if (d == null) return J.Error("Депозит не найден");
            if (d.canclose != "2") return J.Error("Досрочный возврат этого депозита возможен только в отделении банка");
            if (PayoutAccount(r.Client, d.payout, d.altcurrnbu) == null) return J.Error("Счёт для возврата депозита не найден");
            return NewRequest(r, new DepoRequest { kind = "close", depoid = d.id });
        }

        [Handler("ClientDeposit", "approveDepo")]
        static JObject ApproveDepo(Request r)
        {
            var c = r.Client;
            var q = r.State.DepoRequests.FirstOrDefault(x => x.id == r["reqid"] && x.clientid == c.id);
            if (q == null) return J.Error("Заявка не найдена или уже исполнена");
            if (!r.CheckOtp("deposit", q.id, r["otp"])) return J.Error("Неверный код подтверждения");
            r.State.DepoRequests.Remove(q);
            var d = OpenDeposit(c, q.depoid);
            if (d == null) return J.Error("Депозит не найден");
            if (q.kind == "add")
            {
                var src = SourceAccount(c, q.srctype, q.srcid, q.srcnumber);
                if (src == null || src.rest < q.amount) return J.Error("Недостаточно средств на источнике");
                src.rest -= q.amount;
                d.amount += q.amount;
                d.opers.Add(new StmtLine { date = J.Today, info = "Пополнение депозита", amount = q.amount });
                AddRequest(r, q.id, "deposit", "1", "Пополнение депозита " + d.docnum, Money(q.amount) + " " + d.curriso);
            }
            else
            {
                var back = PayoutAccount(c, d.payout, d.altcurrnbu);
                if (back == null) return J.Error("Счёт для возврата депозита не найден");
                back.rest += d.amount;
                d.opers.Add(new StmtLine { date = J.Today, info = "Возврат депозита", amount = -d.amount });
                AddRequest(r, q.id, "deposit", "2", "Возврат депозита " + d.docnum, Money(d.amount) + " " + d.curriso + "|На счёт " + back.number);
                d.amount = 0;
                d.closed = "1"; d.canadd = "F"; d.canclose = "0"; d.canextend = "2";
            }
            return J.Ok();
        }

        [Handler("ClientDeposit", "addDepoExtend")]
        static JObject AddDepoExtend(Request r)
        {
            var d = OpenDeposit(r.Client, r["depoid"]);
            if (d == null) return J.Error("Депозит не найден");
            if (d.canextend != "0" && d.canextend != "1") return J.Error("Автопролонгация этого депозита недоступна");
            if (r["autoaction"] != "0" && r["autoaction"] != "1") return J.Error("Неверный параметр автопролонгации");
            d.canextend = r["autoaction"];
            return J.Ok();
        }

        /// <summary>Stores a top-up or close request and sends its SMS code.</summary>
        static JObject NewRequest(Request r, DepoRequest q)
        {
            q.id = r.State.NewId();
            q.clientid = r.Client.id;
            r.State.DepoRequests.Add(q);
            r.IssueOtp("deposit", q.id, r.Client.phone, r.Client);
            return J.Ok(new { idrequest = q.id, notsms = "0" });
        }

        /// <summary>The "resend SMS" variants (currnbu = -1): a new code for a pending request.</summary>
        static JObject ResendOtp(Request r, string reqid)
        {
            var q = r.State.DepoRequests.FirstOrDefault(x => x.id == reqid && x.clientid == r.Client.id);
            if (q == null) return J.Error("Заявка не найдена или уже исполнена");
            r.IssueOtp("deposit", q.id, r.Client.phone, r.Client);
            return J.Ok();
        }

        /// <summary>Records a carried-out request in the client's requests list (typeid "deposit", "safe" or "guarant").</summary>
        internal static void AddRequest(Request r, string id, string typeid, string typerequestid, string name, string info) =>
            r.Client.requests.Add(new ClientRequest { id = id, typeid = typeid, typerequestid = typerequestid, reqdate = J.Today, reqtime = J.Now, reqname = name, reqinfo = info, statcode = "101", stattext = "Исполнена" });

        static Deposit OpenDeposit(Client c, string id) => c.deposits.FirstOrDefault(x => x.id == id && x.closed != "1");

        /// <summary>The account behind a debit source: a card (by id, or by number when id is "") or an account (by id, or by number).</summary>
        internal static Account SourceAccount(Client c, string type, string id, string number)
        {
            if (type == "card")
            {
                var card = c.cards.FirstOrDefault(k => k.statcode == "2" && k.debetable == "1" && (id != "" ? k.id == id : k.number == number));
                return card == null ? null : c.AccountById(card.accountid);
            }
            if (type == "account")
                return c.accounts.FirstOrDefault(a => a.closed != "1" && a.debetable == "1" && (id != "" ? a.id == id : a.number == number));
            return null;
        }

        /// <summary>A payout target: "card" + card id, an account number, or "" for the first open account in the currency.</summary>
        static Account PayoutAccount(Client c, string target, string currnbu)
        {
            if (target.StartsWith("card"))
            {
                var card = c.cards.FirstOrDefault(k => k.statcode == "2" && "card" + k.id == target);
                return card == null ? null : c.AccountById(card.accountid);
            }
            return c.accounts.FirstOrDefault(a => a.closed != "1" && (target != "" ? a.number == target : a.currnbu == currnbu));
        }

        internal static string Money(long minor) => (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture);
    }

    static partial class ClientController
    {
        [Handler("Client", "renameDepositData")]
        static JObject RenameDepositData(Request r)
        {
            var d = r.Client.deposits.FirstOrDefault(x => x.id == r["depositid"]);
            if (d == null) return J.Error("Депозит не найден");
            if (r["depositname"].Trim() == "") return J.Error("Введите название депозита");
            d.name = r["depositname"].Trim();
            return J.Ok();
        }
    }
}
