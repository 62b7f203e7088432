// Stands in for the bank server's basket (PaymentBasket, PaymentBasketMB), regular payments
// (PaymentSchedule, ClientOperationMB/getSchedsData), operations history and registries
// (ClientOperationMB, ClientOperation), copies and repeats of old payments (Payment/createPayTemplate,
// registerPaymentOnce), debts (getClientDebtData, registerPaymentDebt) and the profile store the
// statistics page keeps its filter in (Client/accessClientProfileMB).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class PaymentBasketController
    {
        /// <summary>id[0..] (DalroNo) or a single id[] (Cards payment form).</summary>
        static List<string> Ids(Request r) => r.Has("id[]") ? new List<string> { r["id[]"] } : r.List("id");

        [Handler("PaymentBasketMB", "getBasketData")]
        static JObject GetBasketData(Request r) =>
            J.Ok(new { opers = new JArray(r.Client.basket.Select(ClientOperationMBController.OpJson)) });

        /// <summary>DalroNo (id[n]): executes the payments now. The Cards form (id[]): sends the OTP that basketApprove wants.</summary>
        [Handler("PaymentBasket", "basketRegister")]
        static JObject BasketRegister(Request r)
        {
            var ids = Ids(r);
            var ops = ids.Select(id => r.Client.basket.FirstOrDefault(o => o.id == id)).ToList();
            if (ops.Count == 0 || ops.Any(o => o == null)) return J.Error("Платёж не найден в корзине");
            if (r.Has("id[]"))
            {
                foreach (var o in ops) { o.statcode = "-100"; o.stattext = "Ожидает подтверждения"; }
                r.IssueOtp("basket", string.Join(",", ids), r.Client.phone, r.Client);
                return J.Ok(new { count = ops.Count, countapp = 0 });
            }
            var errors = ops.Select(o => Pay.Execute(r, o)).Where(e => e != null).ToList();
            int done = ops.Count - errors.Count;
            if (done == 0) return J.Error(errors[0]);
            return J.Ok(new { count = done, countapp = done });
        }

        [Handler("PaymentBasket", "basketApprove")]
        static JObject BasketApprove(Request r)
        {
            var ids = Ids(r);
            var ops = ids.Select(id => r.Client.basket.FirstOrDefault(o => o.id == id)).ToList();
            if (ops.Count == 0 || ops.Any(o => o == null)) return J.Error("Платёж не найден в корзине");
            if (!r.CheckOtp("basket", string.Join(",", ids), r["otp"])) return J.Error("Неверный код подтверждения");
            var errors = ops.Select(o => Pay.Execute(r, o)).Where(e => e != null).ToList();
            if (errors.Count == ops.Count) return J.Error(errors[0]);
            return J.Ok(new { count = ops.Count - errors.Count });
        }

        /// <summary>Removes pending payments; an executed one is refused (results[] lists the failures).</summary>
        [Handler("PaymentBasket", "deleteBasketPayment")]
        static JObject DeleteBasketPayment(Request r)
        {
            var results = new JArray();
            foreach (var id in Ids(r))
            {
                var o = r.Client.basket.FirstOrDefault(x => x.id == id);
                if (o != null) { r.Client.basket.Remove(o); continue; }
                results.Add(J.Str(new { id, error = "1", clienterror = r.Client.operations.Any(x => x.id == id) ? "Проведённый платёж удалить нельзя" : "Платёж не найден" }));
            }
            return J.Ok(new { results });
        }
    }

    static partial class PaymentScheduleController
    {
        [Handler("PaymentSchedule", "scheduleTypes")]
        static JObject ScheduleTypes(Request r) =>
            J.Ok(new { scheds = new JArray(r.State.ScheduleTypes.Select(t => J.Str(t))) });

        static DateTime NextRun(Schedule s, DateTime from)
        {
            var d = from.Date.AddDays(1);
            if (s.shid == "4") { while (((int)d.DayOfWeek + 6) % 7 + 1 != int.Parse(s.shdow)) d = d.AddDays(1); return d; }
            if (s.shid == "9") { int dom = int.Parse(s.shdom); while (d.Day != Math.Min(dom, DateTime.DaysInMonth(d.Year, d.Month))) d = d.AddDays(1); return d; }
            if (s.shid == "7") return new DateTime(d.Year, d.Month, 1).AddMonths(d.Day == 1 ? 0 : 1);
            if (s.shid == "8") return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));
            return d;
        }

        /// <summary>The payment form's regular payment (scheduleRegister keys): op (not in the basket) kept as
        /// Schedule id = op.id, replacing old, made active at once (PaymentMBController.Activate runs it now when now = "1").
        /// Returns the schedule id, or a JObject error.</summary>
        static object AddSchedule(Request r, Operation op, string kind, string nday, string until, string enablecredit, string old, string src2, string now)
        {
            var c = r.Client;
            var type = r.State.ScheduleTypes.FirstOrDefault(t => t.id == kind);
            if (type == null) return J.Error("Выберите периодичность платежа");
            int day = int.TryParse(nday, out var n) ? n : 0;
            if (kind == "4" && (day < 1 || day > 7) || kind == "9" && (day < 1 || day > 31)) return J.Error("Неверный день платежа");
            var end = Printing.Date(until);
            if (end <= DateTime.Today) return J.Error("Дата окончания должна быть позже сегодняшней");
            Schedule prev = old == "" ? null : c.schedules.FirstOrDefault(x => x.id == old);
            if (old != "" && prev == null) return J.Error("Регулярный платёж не найден");
            var alt = src2 == "" ? null : Pay.Source(c, src2, src2, out _);
            var altcard = src2 == "" ? null : c.cards.FirstOrDefault(k => k.id == src2);
            if (src2 != "" && alt == null) return J.Error("Второй источник не найден");
            var s = new Schedule
            {
                id = op.id, date = J.Today, time = J.Now, shid = kind, shname = type.name,
                shdow = kind == "4" ? day.ToString() : "", shdom = kind == "9" ? day.ToString() : "", shuntil = end.ToString("dd.MM.yyyy"),
                shenablecredit = enablecredit == "1" ? "1" : "0", shnow = now == "1" ? "1" : "0",
                shscrid2 = src2, shscracc2 = altcard != null ? altcard.number : alt?.number ?? "", shscrcurr2 = alt?.currnbu ?? "",
                op = op
            };
            s.shdate = NextRun(s, DateTime.Today).ToString("dd.MM.yyyy");
            string err = PaymentMBController.Activate(r.State, c, s);
            if (err != null) return J.Error(err);
            if (prev != null) c.schedules.Remove(prev);
            c.schedules.Add(s);
            return s.id;
        }

        /// <summary>A new pending payment with op's recipient, amount and source.</summary>
        public static Operation Copy(Request r, Operation op) => new Operation
        {
            id = r.State.NewId(), sid = op.sid, eid = op.eid, vid = op.vid, date = J.Today, time = J.Now, srcnumber = op.srcnumber, srcname = op.srcname,
            dstextinfo = op.dstextinfo, dstinfo = op.dstinfo, currency = op.currency, amount = op.amount, fee = op.fee, statcode = "0", stattext = "Ожидает",
            typepaymentname = op.typepaymentname, identpayer = op.identpayer, cardid = op.cardid, accountid = op.accountid,
            content = op.content.ToList(), dstaccountid = op.dstaccountid, addressid = op.addressid
        };

        /// <summary>The payment form's session as a regular payment (instead of registerPayment).</summary>
        [Handler("PaymentSchedule", "scheduleRegister")]
        static JObject ScheduleRegister(Request r)
        {
            var res = PaymentController.SessionPayment(r, r["session"]);
            if (!(res is Operation o)) return (JObject)res;
            r.Client.basket.Remove(o);
            var sch = AddSchedule(r, o, r["sch"], r["sch"] == "4" ? r["dow"] : r["dom"], r["until"], r["enablecredit"], r["old"], r["alt[id]"], r["now"]);
            if (!(sch is string id))
            {
                var p = r.State.PaySessions.First(x => x.id == r["session"]);
                p.payid = ""; p.next = "register";
                return (JObject)sch;
            }
            return J.Ok(new { templateid = id, notsms = "1" });
        }

        /// <summary>Confirms a regular payment waiting for its code (templateid, or payid = the requestid of
        /// createTransferPayment, which sent the code); PaymentMBController.Activate makes it active.</summary>
        [Handler("PaymentSchedule", "scheduleApprove")]
        static JObject ScheduleApprove(Request r)
        {
            string id = r["templateid"] != "" ? r["templateid"] : r["payid"];
            var s = r.Client.schedules.FirstOrDefault(x => x.id == id);
            if (s == null) return J.Error("Регулярный платёж не найден");
            if (s.statcode == "230") return J.Error("Регулярный платёж уже подтверждён");
            if (!r.CheckOtp("schedule", id, r["otp"])) return J.Error("Неверный код подтверждения");
            string err = PaymentMBController.Activate(r.State, r.Client, s);
            return err != null ? J.Error(err) : J.Ok();
        }

        /// <summary>schedactions: D delete, R start, A stop.</summary>
        [Handler("PaymentSchedule", "controlScheds")]
        static JObject ControlScheds(Request r)
        {
            var s = r.Client.schedules.FirstOrDefault(x => x.id == r["templateid"]);
            if (s == null) return J.Error("Регулярный платёж не найден");
            switch (r["schedactions"])
            {
                case "D": r.Client.schedules.Remove(s); break;
                case "R" when s.statcode == "201": return J.Error("Регулярный платёж ещё не подтверждён кодом");
                case "R": s.statcode = "230"; s.stattext = "Активен"; s.shdate = NextRun(s, DateTime.Today).ToString("dd.MM.yyyy"); break;
                case "A": s.statcode = "-300"; s.stattext = "Приостановлен"; break;
                default: return J.Error("Неизвестное действие");
            }
            return J.Ok();
        }

        [Handler("PaymentSchedule", "showTemplate")]
        static JObject ShowTemplate(Request r)
        {
            var s = r.Client.schedules.FirstOrDefault(x => x.id == r["templateid"]);
            if (s == null) return J.Error("Регулярный платёж не найден");
            var c = r.Client;
            var card = c.cards.FirstOrDefault(k => k.id == s.op.cardid);
            var acc = c.AccountById(s.op.accountid);
            var altcard = c.cards.FirstOrDefault(k => k.id == s.shscrid2);
            var reply = PaymentController.TemplateReply(r, s.op);
            var t = (JObject)reply["templatedata"];
            foreach (var p in (JObject)J.Str(new
            {
                schedid = s.shid, scheddow = s.shdow, scheddom = s.shdom, scheduntil = s.shuntil, schedenablecredit = s.shenablecredit,
                srctype = card != null ? "card" : "account", srcid = card != null ? card.id : acc?.id, srcnumber = s.op.srcnumber, srccurrency = acc?.currnbu,
                alttype = s.shscrid2 == "" ? "" : altcard != null ? "card" : "account", altid = s.shscrid2, altnumber = s.shscracc2, altcurrency = s.shscrcurr2
            }))
                t[p.Key] = p.Value;
            return reply;
        }
    }

    static partial class PaymentController
    {
        /// <summary>createPayTemplate / showTemplate reply for an operation: a service payment ("payment":
        /// sid, eid, vid, pname, content) or a transfer (owncard, ownacc, foreigncard, foreignacc, foreignbank).</summary>
        public static JObject TemplateReply(Request r, Operation o)
        {
            var c = r.Client;
            var s = Pay.Service(r.State, o.sid, o.eid);
            var p = o.dstinfo.Split("||");
            var parts = (p.Length > 1 ? p[1] : "").Split('|');
            string number = parts[0], mfo = parts.Length > 1 && parts[1].StartsWith("MFO ") ? parts[1].Substring(4) : "", dest = parts.Length > 2 ? parts[parts.Length - 1] : "";
            string type;
            var own = o.dstaccountid != "" ? c.AccountById(o.dstaccountid)
                : c.AccountById(c.cards.FirstOrDefault(k => k.number == number)?.accountid) ?? c.accounts.FirstOrDefault(a => a.number == number || a.iban == number);
            if (s != null) type = "payment";
            else if (own != null) type = c.cards.Any(k => k.accountid == own.id && k.statcode == "2") ? "owncard" : "ownacc";
            else if (mfo == "306500") type = Pay.Digits(number).Length == 16 ? "foreigncard" : "foreignacc";
            else type = "foreignbank";
            var acc = c.AccountById(o.accountid);
            var dstcard = own == null ? null : c.cards.FirstOrDefault(k => k.accountid == own.id && k.statcode == "2");
            var data = J.Str(new
            {
                type = type == "payment" ? "" : type == "owncard" || type == "ownacc" ? "0" : type == "foreigncard" ? "1" : type == "foreignacc" ? "2" : "3",
                amount = o.amount, srccurrency = acc?.currnbu ?? o.currency, dstcurrency = own?.currnbu ?? o.currency,
                number = dstcard != null ? dstcard.number : own != null ? own.number : number.StartsWith("UA") ? "" : number,
                bank = mfo, code = "", name = p[0], destination = dest, iban = number.StartsWith("UA") ? number : own?.iban ?? "",
                addressid = o.addressid,
                sid = o.sid, eid = o.eid, vid = s?.vid ?? o.vid, pname = s?.name ?? ""
            });
            var content = o.content.Count > 0 ? o.content : s == null ? new List<string>() : s.fields.Count == 1 ? new List<string> { o.identpayer, o.amount.ToString() } : new List<string> { o.identpayer };
            data["content"] = new JArray(content);
            return J.Ok(new { paymenttype = type, templatedata = data });
        }

        /// <summary>An operation, a basket payment, or a payments-archive row (its last operation).</summary>
        static Operation OldPayment(Request r, string id)
        {
            var c = r.Client;
            var o = c.operations.Concat(c.basket).FirstOrDefault(x => x.id == id);
            if (o != null) return o;
            var t = c.templates.FirstOrDefault(x => x.id == id);
            if (t == null) return null;
            o = c.operations.FirstOrDefault(x => x.id == t.operid)
                ?? c.operations.FirstOrDefault(x => x.sid == t.serviceid && x.eid == t.elementserviceid && x.identpayer == t.identpayer);
            if (o != null) return o;
            var s = Pay.Service(r.State, t.serviceid, t.elementserviceid);
            if (s == null) return null;
            return new Operation
            {
                sid = s.sid, eid = s.eid, vid = s.vid, dstinfo = s.recname + "||" + s.reciban + "|MFO " + s.recmfo + "|Оплата " + s.name + " " + t.identpayer,
                dstextinfo = s.name, currency = t.currency, amount = t.amountpay, typepaymentname = t.typepaymentname, identpayer = t.identpayer, addressid = t.addressid
            };
        }

        [Handler("Payment", "createPayTemplate")]
        static JObject CreatePayTemplate(Request r)
        {
            var o = OldPayment(r, r["opid"]);
            if (o == null) return J.Error("Платёж не найден");
            return TemplateReply(r, o);
        }

        /// <summary>Repeats an old payment from the given source and amount: a new payment in the basket.</summary>
        [Handler("Payment", "registerPaymentOnce")]
        static JObject RegisterPaymentOnce(Request r)
        {
            var old = OldPayment(r, r["operid"]);
            if (old == null) return J.Error("Платёж не найден");
            if (old.incoming == "1") return J.Error("Поступление повторить нельзя");
            var acc = Pay.Source(r.Client, r["cardid"], r["account"], out var card);
            if (acc == null) return J.Error("Источник платежа не найден");
            long amount = long.TryParse(r["amount"], out var a) ? a : 0;
            if (amount <= 0) return J.Error("Укажите сумму платежа");
            var o = PaymentScheduleController.Copy(r, old);
            var s = Pay.Service(r.State, o.sid, o.eid);
            if (s != null && Pay.CheckAmount(s, amount) is string bad) return J.Error(bad);
            o.amount = amount;
            o.fee = s != null ? Pay.Fee(s, amount) : old.amount == 0 ? 0 : old.fee * amount / old.amount;
            o.cardid = card?.id ?? "";
            o.accountid = acc.id;
            o.srcnumber = card != null ? card.number : acc.number;
            o.srcname = card != null ? card.name : acc.name;
            o.currency = acc.currnbu;
            if (o.content.Count > 0 && s != null && o.content.Count == s.fields.Count + 1) o.content[o.content.Count - 1] = amount.ToString();
            r.Client.basket.Add(o);
            return J.Ok(new { requestid = o.id });
        }

        /// <summary>Pays the selected debts from the source now; results[] lists the ones that failed.</summary>
        [Handler("Payment", "registerPaymentDebt")]
        static JObject RegisterPaymentDebt(Request r)
        {
            var c = r.Client;
            var acc = Pay.Source(c, r["cardid"], r["account"], out var card);
            if (acc == null) return J.Error("Источник платежа не найден");
            var results = new JArray();
            foreach (var id in r.List("id"))
            {
                var d = c.debts.FirstOrDefault(x => x.id == id);
                if (d == null) { results.Add(J.Str(new { id, error = "1", clienterror = "Задолженность не найдена" })); continue; }
                if (d.currnbu != acc.currnbu) { results.Add(J.Str(new { id, error = "1", clienterror = "Валюта источника не совпадает с валютой долга " + d.curriso })); continue; }
                var o = new Operation
                {
                    id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = card != null ? card.number : acc.number, srcname = card != null ? card.name : acc.name,
                    dstinfo = d.debtname + "||" + d.accountrec + "|MFO 306500|Погашение задолженности, дог. " + d.docnum + " от " + d.docdate,
                    dstextinfo = d.debtname, currency = d.currnbu, amount = d.amount, statcode = "0", stattext = "Ожидает", typepaymentname = "debt",
                    cardid = card?.id ?? "", accountid = acc.id
                };
                c.basket.Add(o);
                string err = Pay.Execute(r, o);
                if (err != null) { c.basket.Remove(o); results.Add(J.Str(new { id, error = "1", clienterror = err })); continue; }
                c.debts.Remove(d);
            }
            return J.Ok(new { results });
        }
    }

    static partial class ClientOperationMBController
    {
        public static JToken OpJson(Operation o) => J.Str(new
        {
            o.id, o.sid, o.eid, o.date, o.time, o.srcnumber, o.srcname, o.dstextinfo, o.dstinfo, o.currency, o.amount, o.fee,
            o.statcode, o.stattext, o.typepaymentname, o.identpayer
        });

        /// <summary>The operations of cardid (id or number) or accountnum; all when both are empty.</summary>
        static IEnumerable<Operation> Filter(Request r, IEnumerable<Operation> ops)
        {
            var c = r.Client;
            if (r["cardid"] != "")
            {
                var card = c.cards.FirstOrDefault(k => k.id == r["cardid"] || k.number == r["cardid"]);
                return card == null ? Enumerable.Empty<Operation>() : ops.Where(o => o.cardid == card.id);
            }
            if (r["accountnum"] != "")
            {
                var acc = c.accounts.FirstOrDefault(a => a.number == r["accountnum"] || a.id == r["accountnum"]);
                return acc == null ? Enumerable.Empty<Operation>() : ops.Where(o => o.accountid == acc.id);
            }
            return ops;
        }

        static IEnumerable<Operation> Period(IEnumerable<Operation> ops, string d1, string d2) =>
            ops.Where(o => Printing.Date(o.date) >= Printing.Date(d1) && (d2 == "" || Printing.Date(o.date) <= Printing.Date(d2)))
               .OrderByDescending(o => Printing.Date(o.date)).ThenByDescending(o => o.time);

        /// <summary>Pending basket payments and the operations of the last 30 days.</summary>
        [Handler("ClientOperationMB", "getCurrentOperationData")]
        static JObject GetCurrentOperationData(Request r)
        {
            var recent = Period(r.Client.operations, DateTime.Today.AddDays(-30).ToString("dd.MM.yyyy"), "");
            return J.Ok(new { opers = new JArray(Filter(r, r.Client.basket.Concat(recent)).Select(OpJson)) });
        }

        [Handler("ClientOperationMB", "getArchiveOperationData")]
        static JObject GetArchiveOperationData(Request r)
        {
            if (Printing.Date(r["d1"]) == DateTime.MinValue || Printing.Date(r["d2"]) < Printing.Date(r["d1"])) return J.Error("Неверный период");
            return J.Ok(new { opers = new JArray(Filter(r, Period(r.Client.operations, r["d1"], r["d2"])).Select(OpJson)) });
        }

        /// <summary>Registry group of an operation: its service id, else the recipient name (as printRegistryData takes id[0]).</summary>
        public static string RegId(Operation o) => o.sid != "" ? o.sid : o.dstinfo.Split("||")[0];

        /// <summary>Executed outgoing operations of d1..d2 by registry group: regid, dstinfo (group name), opcount, amount in UAH minor units.</summary>
        public static JObject Registries(Request r)
        {
            var groups = Period(r.Client.operations, r["d1"], r["d2"])
                .Where(o => o.incoming != "1" && (o.statcode == "100" || o.statcode == "101" || o.statcode == "230"))
                .GroupBy(RegId)
                .Select(g => J.Str(new
                {
                    regid = g.Key,
                    dstinfo = Pay.Service(r.State, g.First().sid, g.First().eid)?.name ?? g.First().dstinfo.Split("||")[0],
                    opcount = g.Count(),
                    amount = g.Sum(o => o.currency == "980" ? o.amount : o.amount * (r.State.CardCurrencies.FirstOrDefault(x => x.nbu == o.currency)?.rate ?? 100) / 100)
                }));
            return J.Ok(new { opers = new JArray(groups) });
        }

        [Handler("ClientOperationMB", "registryArchiveData")]
        static JObject RegistryArchiveData(Request r) => Registries(r);

        [Handler("ClientOperationMB", "viewRegistryData")]
        static JObject ViewRegistryData(Request r)
        {
            var ids = r.List("id");
            if (ids.Count == 0) return J.Error("Не выбран ни один реестр");
            var ops = Period(r.Client.operations, r["d1"], r["d2"]).Where(o => o.incoming != "1" && ids.Contains(RegId(o)));
            return J.Ok(new { opers = new JArray(ops.Select(OpJson)) });
        }

        /// <summary>Payments archive rows; with addressid, those of that address and those tied to none.</summary>
        [Handler("ClientOperationMB", "getPaymentsForPayData")]
        static JObject GetPaymentsForPayData(Request r)
        {
            var rows = r.Client.templates.Where(t => t.addressid == "" || t.addressid == r["addressid"] || r["addressid"] == "").Select(t =>
            {
                var j = (JObject)J.Str(t);
                j.Remove("addressid"); j.Remove("operid");
                j["isschedule"] = r.Client.schedules.Any(s => s.op.sid == t.serviceid && s.op.identpayer == t.identpayer) ? "1" : "0";
                return j;
            });
            return J.Ok(new { payments = new JArray(rows) });
        }

        [Handler("ClientOperationMB", "getSchedsData")]
        static JObject GetSchedsData(Request r)
        {
            var c = r.Client;
            var rows = c.schedules.Select(s =>
            {
                var acc = c.AccountById(s.op.accountid);
                return J.Str(new
                {
                    s.id, s.date, s.time, candel = "1", s.op.srcnumber, s.op.srcname, s.op.dstinfo, s.op.currency, srccurr = acc?.curriso ?? "",
                    srcrest = acc?.rest ?? 0, s.op.amount, s.op.fee, s.statcode, s.stattext, s.shreason, s.op.typepaymentname, s.op.identpayer,
                    s.shid, s.shname, s.shdow, s.shdom, s.shuntil, s.shdate, s.shtime, shnday = s.shid == "4" ? s.shdow : s.shdom,
                    s.shactions, s.shenablecredit, s.shscrid2, s.shscracc2, s.shscrcurr2, s.op.sid, s.op.eid
                });
            });
            return J.Ok(new { opers = new JArray(rows) });
        }
    }

    static partial class ClientOperationController
    {
        /// <summary>The statistics pie chart: the same groups as the registries.</summary>
        [Handler("ClientOperation", "registryArchiveData")]
        static JObject RegistryArchiveData(Request r) => ClientOperationMBController.Registries(r);

        [Handler("ClientOperation", "getClientDebtData")]
        static JObject GetClientDebtData(Request r) =>
            J.Ok(new { payments = new JArray(r.Client.debts.Select(d => J.Str(d))) });
    }

    static partial class ClientController
    {
        /// <summary>op=set stores val under key; op=get answers it under the key's own name.</summary>
        [Handler("Client", "accessClientProfileMB")]
        static JObject AccessClientProfileMB(Request r)
        {
            string key = r["key"];
            if (key == "") return J.Error("Не указан ключ");
            if (r["op"] == "set") { r.Client.profile[key] = r["val"]; return J.Ok(); }
            var o = J.Ok();
            o[key] = r.Client.profile.TryGetValue(key, out var v) ? v : "";
            return o;
        }
    }
}
