// Stands in for the bank server's payment calls: mobile top-up (PaymentMB), personal-account
// payments (PaymentLsMB), the service search and payment groups, payment addresses, regions and
// cities, favourite payments (ClientMenuPayment) and the server-driven payment form
// (Payment/startPayment … registerPayment), all over the service catalogue in seed.json. Every
// payment made here lands in the client's basket (PaymentBasket executes it).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    /// <summary>What the payment calls share: sources, fees, new basket payments, execution.</summary>
    public static class Pay
    {
        /// <summary>The debited account of cardid (card id or number) or accountid (account id or number); card is set for a card.</summary>
        public static Account Source(Client c, string cardid, string accountid, out Card card)
        {
            card = cardid == "" ? null : c.cards.FirstOrDefault(k => k.id == cardid || k.number == cardid || k.fullnumber == cardid);
            if (card != null) return card.statcode == "2" ? c.AccountById(card.accountid) : null;
            return accountid == "" ? null : c.accounts.FirstOrDefault(a => (a.id == accountid || a.number == accountid) && a.closed != "1");
        }

        public static long Fee(PayService s, long amount) => Math.Max(s.feemin, amount * s.feepct / 10000);

        /// <summary>An error text when amount is outside the service's limits, else null.</summary>
        public static string CheckAmount(PayService s, long amount) =>
            amount <= 0 || amount < s.amountmin || amount > s.amountmax
                ? "Сумма платежа должна быть от " + Printing.Money(s.amountmin, "UAH") + " до " + Printing.Money(s.amountmax, "UAH") : null;

        public static PayService Service(BankState st, string sid, string eid) =>
            st.PayServices.FirstOrDefault(s => s.sid == sid && (eid == "" || s.eid == eid));

        /// <summary>The mobile operator serving a 10-digit phone (0XXXXXXXXX).</summary>
        public static PayService Operator(BankState st, string phone) =>
            phone.Length == 10 ? st.PayServices.FirstOrDefault(s => s.typepayment == "mobile" && s.prefixes.Contains(phone.Substring(0, 3))) : null;

        public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        /// <summary>10 digits 0XXXXXXXXX from what was typed (+380…, 380…, 0…), or "".</summary>
        public static string Phone(string typed)
        {
            string d = Digits(typed);
            if (d.Length == 12 && d.StartsWith("380")) d = d.Substring(2);
            return d.Length == 10 && d[0] == '0' ? d : "";
        }

        /// <summary>A pending payment of service s from the source, for the payer ident, put in the basket.</summary>
        public static Operation NewPayment(Request r, Card card, Account acc, PayService s, string ident, string purpose, long amount, string type)
        {
            var o = new Operation
            {
                id = r.State.NewId(),
                sid = s.sid,
                eid = s.eid,
                vid = s.vid,
                date = J.Today,
                time = J.Now,
                srcnumber = card != null ? card.number : acc.number,
                srcname = card != null ? card.name : acc.name,
                dstinfo = s.recname + "||" + s.reciban + "|MFO " + s.recmfo + "|" + purpose,
                dstextinfo = s.name,
                currency = "980",
                amount = amount,
                fee = Fee(s, amount),
                statcode = "0",
                stattext = "Ожидает",
                typepaymentname = type,
                identpayer = ident,
                cardid = card?.id ?? "",
                accountid = acc.id,
                addressid = r["addressid"]
            };
            r.Client.basket.Add(o);
            return o;
        }

        /// <summary>Executes a basket payment (a service payment or a transfer): checks its source, then
        /// PaymentMBController.Execute (Transfers.cs) moves the money and records it in the operations;
        /// a service payment also goes to the payments archive. Returns an error text or null.</summary>
        public static string Execute(Request r, Operation o)
        {
            var c = r.Client;
            var acc = c.AccountById(o.accountid);
            var card = o.cardid == "" ? null : c.cards.FirstOrDefault(k => k.id == o.cardid);
            if (acc == null || acc.closed == "1" || acc.debetable != "1" || (card != null && card.statcode != "2"))
                return "Источник платежа недоступен";
            string err = PaymentMBController.Execute(r.State, c, o);
            if (err != null) return err;
            c.basket.Remove(o);
            Remember(r, o);
            return null;
        }

        /// <summary>Records an executed service payment in the payments archive (getPaymentsForPayData).</summary>
        static void Remember(Request r, Operation o)
        {
            var s = Service(r.State, o.sid, o.eid);
            if (s == null) return;
            var pa = s.accounts.FirstOrDefault(x => x.ls == o.identpayer);
            if (pa != null) pa.debt = Math.Max(0, pa.debt - o.amount);
            var c = r.Client;
            var t = c.templates.FirstOrDefault(x => x.serviceid == s.sid && x.elementserviceid == s.eid && x.identpayer == o.identpayer);
            if (t == null)
            {
                var g = r.State.PayGroups.FirstOrDefault(x => x.id == s.worktrendid);
                t = new Template
                {
                    id = r.State.NewId(), namerec = "<b>" + s.name + "</b>" + o.identpayer, countoper = "0",
                    serviceid = s.sid, elementserviceid = s.eid, variantpayid = s.vid, currency = "980",
                    worktrendid = s.worktrendid, nameworktrend = g?.name ?? "", subworktrendid = s.sid, namesubworktrend = s.name,
                    pictureworktrend = g?.emblema ?? "", emblemasubworktrend = s.emblema, typepaymentname = o.typepaymentname,
                    identpayer = o.identpayer, addressid = o.addressid
                };
                c.templates.Insert(0, t);
            }
            t.countoper = (int.Parse(t.countoper == "" ? "0" : t.countoper) + 1).ToString();
            t.amountpay = o.amount;
            t.dateoper = o.date;
            t.operid = o.id;
        }
    }

    static partial class PaymentMBController
    {
        [Handler("PaymentMB", "getMobileFee")]
        static JObject GetMobileFee(Request r)
        {
            string phone = Pay.Phone(r["ls"]);
            if (phone == "") return J.Error("Неверный номер телефона");
            var s = Pay.Operator(r.State, phone);
            if (s == null) return J.Error("Оператор для номера " + phone + " не найден");
            long amount = long.TryParse(r["amount"], out var a) ? a : 0;
            string err = Pay.CheckAmount(s, amount);
            return err != null ? J.Error(err) : J.Ok(new { fee = Pay.Fee(s, amount) });
        }

        [Handler("PaymentMB", "createMobilePayment")]
        static JObject CreateMobilePayment(Request r)
        {
            string phone = Pay.Phone(r["ls"]);
            if (phone == "") return J.Error("Неверный номер телефона");
            var s = Pay.Operator(r.State, phone);
            if (s == null) return J.Error("Оператор для номера " + phone + " не найден");
            return CreatePayment(r, s, phone, "Пополнение мобильного " + phone, "mobile");
        }

        /// <summary>createMobilePayment / createPaymentLs: a basket payment, or with isschedule=1 a regular
        /// payment made active at once (Schedule in Transfers.cs reads the schedule fields).</summary>
        public static JObject CreatePayment(Request r, PayService s, string ident, string purpose, string type)
        {
            var acc = Pay.Source(r.Client, r["cardid"], r["accountid"], out var card);
            if (acc == null) return J.Error("Источник платежа не найден");
            long amount = long.TryParse(r["amount"], out var a) ? a : 0;
            string err = Pay.CheckAmount(s, amount);
            if (err != null) return J.Error(err);
            var o = Pay.NewPayment(r, card, acc, s, ident, purpose, amount, type);
            if (r["isschedule"] != "1")
                return J.Ok(new { requestid = o.id });
            r.Client.basket.Remove(o);
            err = Schedule(r, o, false);
            return err != null ? J.Error(err) : J.Ok(new { requestid = o.id });
        }
    }

    static partial class PaymentLsMBController
    {
        [Handler("PaymentLsMB", "getDataPaymentWelcome")]
        static JObject GetDataPaymentWelcome(Request r)
        {
            var s = Pay.Service(r.State, r["serviceid"], r["elementserviceid"]);
            if (s == null) return J.Error("Услуга не найдена");
            return J.Ok(new { ls_welcome = s.lswelcome, ls_example = s.lsexample, ls_name = s.lsname });
        }

        [Handler("PaymentLsMB", "getDataPaymentLs")]
        static JObject GetDataPaymentLs(Request r)
        {
            var s = Pay.Service(r.State, r["serviceid"], r["elementserviceid"]);
            if (s == null) return J.Error("Услуга не найдена");
            var pa = s.accounts.FirstOrDefault(x => x.ls == r["ls"].Trim());
            if (pa == null) return J.Error(s.lsname + " " + r["ls"].Trim() + " не найден");
            return J.Ok(new
            {
                ls = pa.ls,
                struct_amount = "",
                struct_period = "",
                struct_info = pa.payer + (pa.address != "" ? ", " + pa.address : ""),
                struct_counters = "",
                struct_debt = pa.debt > 0 ? "debt;" + pa.debt : "",
                struct_datedebt = pa.debt > 0 ? J.Today : "",
                struct_receiver = s.recname,
                struct_tagsout = "",
                struct_minmaxamount = s.amountmin + ";" + s.amountmax
            });
        }

        [Handler("PaymentLsMB", "getPaymentLsFee")]
        static JObject GetPaymentLsFee(Request r)
        {
            var s = Pay.Service(r.State, r["serviceid"], r["elementserviceid"]);
            if (s == null) return J.Error("Услуга не найдена");
            var pa = s.accounts.FirstOrDefault(x => x.ls == r["ls"].Trim());
            if (pa == null) return J.Error(s.lsname + " " + r["ls"].Trim() + " не найден");
            long amount = long.TryParse(r["amount"], out var a) ? a : 0;
            string err = Pay.CheckAmount(s, amount);
            if (err != null) return J.Error(err);
            return J.Ok(new { fee = Pay.Fee(s, amount), message1 = s.name + ", " + s.lsname + " " + pa.ls, message2 = pa.payer });
        }

        [Handler("PaymentLsMB", "createPaymentLs")]
        static JObject CreatePaymentLs(Request r)
        {
            var s = Pay.Service(r.State, r["serviceid"], r["elementserviceid"]);
            if (s == null) return J.Error("Услуга не найдена");
            var pa = s.accounts.FirstOrDefault(x => x.ls == r["ls"].Trim());
            if (pa == null) return J.Error(s.lsname + " " + r["ls"].Trim() + " не найден");
            var res = PaymentMBController.CreatePayment(r, s, pa.ls, "Оплата " + s.name + ", " + s.lsname + " " + pa.ls, "paymentLs");
            var o = r.Client.basket.Concat(r.Client.schedules.Select(x => x.op)).FirstOrDefault(x => x.id == (string)res["requestid"]);
            if (o != null) o.content = new List<string> { pa.ls };
            return res;
        }
    }

    static partial class PaymentSearchMBController
    {
        [Handler("PaymentSearchMB", "getPaymentSearch")]
        static JObject GetPaymentSearch(Request r)
        {
            string text = r["text"].Trim();
            string group = r["worktrendid"];
            var found = r.State.PayServices.Where(s =>
                (text == "" || (s.name + " " + s.vname).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                && (group == "" || group == "99999" || s.worktrendid == group)
                && (r["regionid"] == "" || s.regionid == "" || s.regionid == r["regionid"]));
            var results = new JArray(found.Select(s =>
            {
                var g = r.State.PayGroups.FirstOrDefault(x => x.id == s.worktrendid);
                return J.Str(new
                {
                    s.sid, s.eid, s.vid, s.name, s.vname, s.paramname, s.paramvalue,
                    pictureworktrend = g?.emblema ?? "", emblemaworktrend = s.emblema, s.typepayment
                });
            }));
            return J.Ok(new { results });
        }
    }

    static partial class PaymentController
    {
        [Handler("Payment", "getClientPaymentGroupWorktrendData")]
        static JObject GetClientPaymentGroupWorktrendData(Request r) =>
            J.Ok(new { worktrend = new JArray(r.State.PayGroups.Select(g => J.Str(g))) });

        [Handler("Payment", "getClientAddressData")]
        static JObject GetClientAddressData(Request r) =>
            J.Ok(new { address = new JArray(r.Client.addresses.Select(a => J.Str(new { a.id, a.city, a.address, a.lastname, a.firstname, a.middlename, a.regionid, a.cityid }))) });

        [Handler("Payment", "getClientRegionData")]
        static JObject GetClientRegionData(Request r) =>
            J.Ok(new { region = new JArray(r.State.PayRegions.Select(g => J.Str(new { g.id, g.name, g.iscity }))) });

        [Handler("Payment", "getClientCityData")]
        static JObject GetClientCityData(Request r)
        {
            var g = r.State.PayRegions.FirstOrDefault(x => x.id == r["regionid"]);
            if (g == null) return J.Error("Область не найдена");
            return J.Ok(new { city = new JArray(g.cities.Select(x => J.Str(x))) });
        }

        /// <summary>optype "add" adds an address, otherwise addrid's address is changed.</summary>
        [Handler("Payment", "setClientAddressData")]
        static JObject SetClientAddressData(Request r)
        {
            var g = r.State.PayRegions.FirstOrDefault(x => x.id == r["regionid"]);
            var city = g?.cities.FirstOrDefault(x => x.id == r["cityid"]);
            if (city == null) return J.Error("Выберите область и город");
            string street = r["streetname"].Trim();
            if (street.Length < 3) return J.Error("Укажите улицу");
            string addr = street + (r["house"].Trim() != "" ? ", д. " + r["house"].Trim() : "") + (r["block"].Trim() != "" ? ", корп. " + r["block"].Trim() : "")
                + (r["flat"].Trim() != "" ? ", кв. " + r["flat"].Trim() : "");
            var c = r.Client;
            PayAddress a;
            if (r["optype"] == "add")
            {
                if (c.addresses.Any(x => x.cityid == city.id && x.address == addr)) return J.Error("Такой адрес уже есть");
                a = new PayAddress { id = r.State.NewId() };
                c.addresses.Add(a);
            }
            else
            {
                a = c.addresses.FirstOrDefault(x => x.id == r["addrid"]);
                if (a == null) return J.Error("Адрес не найден");
            }
            a.regionid = g.id; a.cityid = city.id; a.city = city.name; a.address = addr;
            a.lastname = r["lname"]; a.firstname = r["fname"]; a.middlename = r["pname"];
            return J.Ok(new { addrid = a.id });
        }

        [Handler("Payment", "deleteClientAddressData")]
        static JObject DeleteClientAddressData(Request r)
        {
            var a = r.Client.addresses.FirstOrDefault(x => x.id == r["addrid"]);
            if (a == null) return J.Error("Адрес не найден");
            r.Client.addresses.Remove(a);
            return J.Ok();
        }

        // ---- the server-driven payment form (Cards/Payments/PaymentClass) ----

        static JObject Field(string tag, string prompt, string value, string type, bool transact, object style = null)
        {
            var f = J.Str(new { tag, type, prompt, value, ispayment = transact ? "1" : "0", istransact = transact ? "1" : "0" });
            f["style"] = J.Str(style ?? new { type });
            return (JObject)f;
        }

        static JArray Step1Fields(PayService s, PaySession p) =>
            new JArray(new[] { Field("SRV", "Получатель", s.name + (s.vname != "" ? ", " + s.vname : ""), "label", false) }
                .Concat(s.fields.Select(f => Field(f.tag, f.prompt, p.values.TryGetValue(f.tag, out var v) ? v : "", f.type, true,
                    new { f.type, f.pragma, f.minlen, f.maxlen }))));

        [Handler("Payment", "startPayment")]
        static JObject StartPayment(Request r)
        {
            var s = r.State.PayServices.FirstOrDefault(x => x.sid == r["sid"] && x.eid == r["eid"]);
            if (s == null) return J.Error("Услуга не найдена");
            bool isCard = r["sessdata[paytype]"] == "card";
            var acc = Pay.Source(r.Client, isCard ? r["sessdata[payid]"] : "", isCard ? "" : r["sessdata[payid]"], out _);
            if (acc == null) return J.Error("Источник платежа не найден");
            var p = new PaySession
            {
                id = Guid.NewGuid().ToString("N"), clientid = r.Client.id, sid = s.sid, eid = s.eid, vid = s.vid,
                srctype = isCard ? "card" : "account", srcid = r["sessdata[payid]"], addressid = r["addressid"]
            };
            // A copy sends the old values back (templateContent[]): the fields in order, then the amount.
            var old = r.List("templateContent");
            for (int i = 0; i < old.Count && i <= s.fields.Count; i++)
                p.values[i < s.fields.Count ? s.fields[i].tag : "amount"] = old[i];
            if (r["paramname"] != "" && s.fields.Any(f => f.tag == r["paramname"]))
                p.values[r["paramname"]] = r["paramvalue"];
            r.State.PaySessions.RemoveAll(x => x.clientid == r.Client.id && x.payid == "" && x.sid == s.sid);
            r.State.PaySessions.Add(p);
            return J.Ok(new { session = p.id, next = p.next, step = p.step, hint = "Данные плательщика", fields = Step1Fields(s, p) });
        }

        /// <summary>The caller's session and its service, or an error reply.</summary>
        static JObject Session(Request r, string id, out PaySession p, out PayService s)
        {
            p = r.State.PaySessions.FirstOrDefault(x => x.id == id && x.clientid == r.Client.id);
            s = p == null ? null : Pay.Service(r.State, p.sid, p.eid);
            return p == null || s == null ? J.Error("Сеанс платежа не найден, начните платёж заново") : null;
        }

        static void TakeFields(Request r, PaySession p)
        {
            int n = int.TryParse(r["PayData[count]"], out var k) ? k : 0;
            for (int i = 0; i < n; i++)
                p.values[r["PayData[field][" + i + "][tag]"]] = r["PayData[field][" + i + "][value]"].Trim();
        }

        [Handler("Payment", "nextStepPayment")]
        static JObject NextStepPayment(Request r)
        {
            var err = Session(r, r["PayData[session]"], out var p, out var s);
            if (err != null) return err;
            if (p.payid != "") return J.Error("Платёж уже зарегистрирован");
            TakeFields(r, p);
            if (r["PayData[step]"] != "1")
                return J.Error("Неизвестный шаг платежа");
            foreach (var f in s.fields)
            {
                string v = p.values.TryGetValue(f.tag, out var x) ? x : "";
                int min = int.TryParse(f.minlen, out var a) ? a : 1, max = int.TryParse(f.maxlen, out var b) ? b : 100;
                if (v.Length < min || v.Length > max || (f.type == "digits" && Pay.Digits(v) != v))
                    return J.Error(f.prompt + ": неверное значение");
            }
            var pa = s.accounts.Count == 0 ? null : s.accounts.FirstOrDefault(x => x.ls == p.values[s.fields[0].tag]);
            if (s.accounts.Count > 0 && pa == null)
                return J.Error(s.fields[0].prompt + " " + p.values[s.fields[0].tag] + " не найден");
            p.step = "2";
            p.next = "fee";
            var fields = new JArray { Field("SRV", "Получатель", s.name, "label", false) };
            foreach (var f in s.fields)
                fields.Add(Field(f.tag, f.prompt, p.values[f.tag], "label", false));
            if (pa != null)
            {
                fields.Add(Field("PAYER", "Плательщик", pa.payer + (pa.address != "" ? ", " + pa.address : ""), "label", false));
                fields.Add(Field("DEBT", "Задолженность на " + J.Today, Printing.Money(pa.debt, "UAH"), "label", false));
            }
            string amount = p.values.TryGetValue("amount", out var am) && am != "" ? am : pa != null && pa.debt > 0 ? pa.debt.ToString() : "";
            fields.Add(Field("amount", "Сумма платежа", amount, "money", true, new { type = "money", min = s.amountmin, max = s.amountmax, currency = "980" }));
            return J.Ok(new { session = p.id, next = p.next, step = p.step, hint = "Сумма платежа", fields });
        }

        [Handler("Payment", "nextStepFeePayment")]
        static JObject NextStepFeePayment(Request r)
        {
            var err = Session(r, r["PayData[session]"], out var p, out var s);
            if (err != null) return err;
            if (p.step != "2") return J.Error("Заполните данные плательщика");
            TakeFields(r, p);
            long amount = long.TryParse(p.values.TryGetValue("amount", out var v) ? v : "", out var a) ? a : 0;
            string bad = Pay.CheckAmount(s, amount);
            if (bad != null) return J.Error(bad);
            p.amount = amount;
            p.fee = Pay.Fee(s, amount);
            p.next = "register";
            return J.Ok(new { currency = "980", amount = p.amount, fee = p.fee, next = p.next });
        }

        /// <summary>The session's payment as a basket payment (not yet added), or an error reply.</summary>
        public static object SessionPayment(Request r, string session)
        {
            var err = Session(r, session, out var p, out var s);
            if (err != null) return err;
            if (p.next != "register" || p.payid != "") return J.Error("Платёж не заполнен");
            var acc = Pay.Source(r.Client, p.srctype == "card" ? p.srcid : "", p.srctype == "card" ? "" : p.srcid, out var card);
            if (acc == null) return J.Error("Источник платежа не найден");
            string ident = p.values[s.fields[0].tag];
            var o = Pay.NewPayment(r, card, acc, s, ident, "Оплата " + s.name + ", " + string.Join(", ", s.fields.Select(f => f.prompt + " " + p.values[f.tag])), p.amount, "payment");
            o.addressid = p.addressid;
            o.content = s.fields.Select(f => p.values[f.tag]).Concat(new[] { p.amount.ToString() }).ToList();
            p.payid = o.id;
            p.next = "";
            return o;
        }

        [Handler("Payment", "registerPayment")]
        static JObject RegisterPayment(Request r)
        {
            var res = SessionPayment(r, r["session"]);
            if (!(res is Operation o)) return (JObject)res;
            return J.Ok(new { payid = o.id, currency = o.currency, amount = o.amount, commission = o.fee, next = "" });
        }
    }

    static partial class ClientMenuPaymentController
    {
        [Handler("ClientMenuPayment", "getMenuPayments")]
        static JObject GetMenuPayments(Request r) =>
            J.Ok(new { payments = new JArray(r.Client.menupayments.Select(m => J.Str(m))) });

        /// <summary>payment is a JSON object written by hand; the app doubles embedded quotes.</summary>
        static MenuPayment Parse(Request r)
        {
            JObject j;
            try { j = JObject.Parse(r["payment"]); } catch { j = null; }
            if (j == null) return null;
            return new MenuPayment
            {
                sid = (string)j["sid"] ?? "", eid = (string)j["eid"] ?? "", vid = (string)j["vid"] ?? "", name = (string)j["name"] ?? "",
                paramname = (string)j["paramname"] ?? "", paramvalue = (string)j["paramvalue"] ?? ""
            };
        }

        [Handler("ClientMenuPayment", "addPaymenttoMenu")]
        static JObject AddPaymenttoMenu(Request r)
        {
            var m = Parse(r);
            if (m == null || Pay.Service(r.State, m.sid, m.eid) == null) return J.Error("Услуга не найдена");
            if (!r.Client.menupayments.Any(x => x.sid == m.sid && x.eid == m.eid && x.vid == m.vid && x.paramvalue == m.paramvalue))
                r.Client.menupayments.Add(m);
            return J.Ok();
        }

        [Handler("ClientMenuPayment", "removePaymentFromMenu")]
        static JObject RemovePaymentFromMenu(Request r)
        {
            var m = Parse(r);
            if (m == null || r.Client.menupayments.RemoveAll(x => x.sid == m.sid && x.eid == m.eid && x.vid == m.vid && x.paramvalue == m.paramvalue) == 0)
                return J.Error("Платёж не найден в меню");
            return J.Ok();
        }
    }
}
