// Stands in for the bank server's transfer calls: fee quotes and creation of transfers (own cards and
// accounts, another client of the bank by card or IBAN, another bank by IBAN, another bank's card),
// the recipient search, purpose texts and preset transfers. A created transfer waits in the client's
// basket (an Operation with statcode "0"); PaymentBasket/basketRegister executes it.
using System;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class PaymentMBController
    {
        public const string OwnMfo = "306500";

        /// <summary>A checked transfer: where the money comes from, where it goes, what it costs.</summary>
        class Transfer
        {
            public Card card;
            public Account src;
            public string srcnumber, srcname, kind;
            public Client dstclient;
            public Account dst;
            public Card dstcard;
            public Deposit dstdeposit;
            public string dstname, dstnumber, dstmfo, info = "";
            public long amount, fee;
        }

        static Transfer Source(Request r, string cardid, string accountid, out string error)
        {
            error = null;
            var c = r.Client;
            var t = new Transfer();
            if (cardid != "")
            {
                t.card = c.cards.FirstOrDefault(x => x.id == cardid);
                if (t.card == null || t.card.statcode != "2" || t.card.debetable != "1") { error = "Карта списания недоступна"; return null; }
                t.src = c.AccountById(t.card.accountid);
                t.srcnumber = t.card.number; t.srcname = t.card.name;
            }
            else
            {
                t.src = c.AccountById(accountid);
                if (t.src != null) { t.srcnumber = t.src.number; t.srcname = t.src.name; }
            }
            if (t.src == null || t.src.closed == "1" || t.src.debetable != "1") { error = "Счёт списания недоступен"; return null; }
            if (!long.TryParse(r["amount"], out t.amount) || t.amount <= 0) { error = "Укажите сумму перевода"; return null; }
            return t;
        }

        internal static bool Luhn(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return sum % 10 == 0;
        }

        /// <summary>"UA" + 2 check digits + 6-digit bank code + 19-digit account, mod 97 = 1.</summary>
        public static bool IbanOk(string iban) =>
            Regex.IsMatch(iban, @"^UA\d{27}$") && BigInteger.Parse(iban.Substring(4) + "3010" + iban.Substring(2, 2)) % 97 == 1;

        static string ShortName(Client c) => c.lastname + " " + c.firstname.Substring(0, 1) + ". " + c.middlename.Substring(0, 1) + ".";

        /// <summary>Finds the card of any client of the bank by its full number.</summary>
        static (Client, Card) BankCard(Request r, string number)
        {
            foreach (var c in r.State.Clients)
                foreach (var k in c.cards)
                    if (k.fullnumber == number) return (c, k);
            return (null, null);
        }

        static (Client, Account) BankAccount(Request r, Func<Account, bool> match)
        {
            foreach (var c in r.State.Clients)
                foreach (var a in c.accounts)
                    if (a.closed != "1" && match(a)) return (c, a);
            return (null, null);
        }

        /// <summary>Credits the client's own or another client's account of the bank found by IBAN; else the bank's own preset account; null + error when this bank has no such account.</summary>
        static bool ToBankIban(Request r, Transfer t, string iban, out string error)
        {
            error = null;
            var (dc, da) = BankAccount(r, a => a.iban == iban);
            if (da != null)
            {
                if (da.creditable != "1") { error = "Счёт получателя недоступен для зачисления"; return false; }
                t.dstclient = dc; t.dst = da; t.dstcard = dc.cards.FirstOrDefault(k => k.accountid == da.id && k.statcode == "2");
                t.dstname = dc.Fio; t.dstnumber = da.iban; t.dstmfo = OwnMfo;
                t.info = "Получатель: " + ShortName(dc);
                return true;
            }
            var p = r.State.IndividualTransfers.FirstOrDefault(x => x.ibanrec == iban);
            if (p == null) { error = "Счёт получателя в банке не найден"; return false; }
            t.dstname = p.namerec; t.dstnumber = p.ibanrec; t.dstmfo = OwnMfo;
            t.info = "Получатель: " + p.namerec;
            return true;
        }

        /// <summary>Fee in the source's minor units: own accounts free, the bank's own accounts free, another client 0.5% (min 5.00), another bank 1% (min 10.00).</summary>
        static long Fee(Transfer t, Client c)
        {
            if (t.dstclient == c || t.dstclient == null && t.dstmfo == OwnMfo) return 0;
            bool other = t.dstmfo != OwnMfo;
            long pct = (t.amount * (other ? 100 : 50) + 9999) / 10000;
            long min = t.src.currnbu == "980" ? (other ? 1000 : 500) : 0;
            return Math.Max(pct, min);
        }

        /// <summary>Checks source, recipient and amount of a TransferPage transfer (types "0"/"4" own, "1" card, "2" IBAN in this bank, "3" another bank).</summary>
        static Transfer CheckTransfer(Request r, out string error)
        {
            var c = r.Client;
            var t = Source(r, r["cardid"], r["accountid"], out error);
            if (t == null) return null;
            if (r["accountself"] != "")
            {
                // DepositAddPage: a top-up of the client's own deposit, its account number in accountself.
                var d = c.deposits.FirstOrDefault(x => x.accnum == r["accountself"] && x.closed != "1");
                if (d == null) { error = "Депозит не найден"; return null; }
                if (d.canadd != "T") { error = "Депозит «" + d.name + "» не пополняется"; return null; }
                if (d.altcurrnbu != t.src.currnbu) { error = "Валюта источника не совпадает с валютой депозита"; return null; }
                if (t.amount < d.amountaddmin || t.amount > d.amountaddmax) { error = "Сумма пополнения должна быть от " + ClientCardController.Money(d.amountaddmin) + " до " + ClientCardController.Money(d.amountaddmax); return null; }
                t.kind = "Пополнение депозита"; t.dstclient = c; t.dstdeposit = d; t.dstname = c.Fio; t.dstnumber = d.accnum; t.dstmfo = OwnMfo;
                return t;
            }
            if (r["cardidrec"] != "" || r["accountidrec"] != "")
            {
                t.kind = "Перевод между своими счетами";
                if (r["cardidrec"] != "")
                {
                    t.dstcard = c.cards.FirstOrDefault(x => x.id == r["cardidrec"] && x.statcode == "2" && x.creditable == "1");
                    t.dst = t.dstcard == null ? null : c.AccountById(t.dstcard.accountid);
                }
                else
                    t.dst = c.accounts.FirstOrDefault(x => x.id == r["accountidrec"] && x.creditable == "1");
                if (t.dst == null || t.dst.closed == "1") { error = "Получатель недоступен для зачисления"; return null; }
                if (t.dst == t.src) { error = "Счёт получателя совпадает со счётом списания"; return null; }
                t.dstclient = c; t.dstname = c.Fio; t.dstnumber = t.dstcard?.number ?? t.dst.number; t.dstmfo = OwnMfo;
            }
            else if (r["cardrec"] != "")
            {
                t.kind = "Перевод на карту";
                string num = r["cardrec"];
                var (dc, k) = BankCard(r, num);
                if (k == null && (!Regex.IsMatch(num, @"^\d{16}$") || !Luhn(num))) { error = "Неверный номер карты получателя"; return null; }
                if (k == null) { error = "Карта получателя не найдена в банке. Для карты другого банка выберите перевод на карту другого банка"; return null; }
                if (k.statcode != "2" || k.creditable != "1") { error = "Карта получателя недоступна для зачисления"; return null; }
                if (k.accountid == t.src.id) { error = "Счёт получателя совпадает со счётом списания"; return null; }
                t.dstclient = dc; t.dstcard = k; t.dst = dc.AccountById(k.accountid);
                t.dstname = dc.Fio; t.dstnumber = k.number; t.dstmfo = OwnMfo;
                t.info = "Получатель: " + ShortName(dc);
            }
            else
            {
                string iban = r["ibanrec"].Replace(" ", "").ToUpperInvariant();
                bool full = r["namerec"] != "" || r["innrec"] != "";
                if (iban == "") { error = "Укажите IBAN получателя"; return null; }
                if (!IbanOk(iban)) { error = "Неверный IBAN получателя"; return null; }
                if (full)
                {
                    t.kind = "Перевод в другой банк";
                    if (r["namerec"].Trim().Length < 3 || r["namerec"].Trim().Length > 38) { error = "Неверное наименование получателя"; return null; }
                    if (!Regex.IsMatch(r["innrec"].Trim(), @"^\d{8,10}$")) { error = "Неверный код получателя (ЕГРПОУ/ИНН)"; return null; }
                    if (r.Has("countryrec") && r["countryrec"] != "" && !r.State.RuleCountries.Any(x => x.code == r["countryrec"])) { error = "Неизвестная страна получателя"; return null; }
                }
                else
                    t.kind = "Перевод на счёт в банке";
                if (iban.Substring(4, 6) == OwnMfo)
                {
                    if (!ToBankIban(r, t, iban, out error)) return null;
                    if (t.dst == t.src) { error = "Счёт получателя совпадает со счётом списания"; return null; }
                    if (full) t.dstname = r["namerec"].Trim();
                }
                else
                {
                    if (!full) { error = "IBAN принадлежит другому банку. Выберите перевод в другой банк"; return null; }
                    t.dstname = r["namerec"].Trim(); t.dstnumber = iban; t.dstmfo = iban.Substring(4, 6);
                }
            }
            if (t.dst != null ? t.dst.currnbu != t.src.currnbu : t.src.currnbu != "980")
            {
                error = t.dst != null ? "Валюта получателя не совпадает с валютой списания. Воспользуйтесь обменом валюты" : "Перевод на этот счёт возможен только в гривне";
                return null;
            }
            t.fee = Fee(t, c);
            return t;
        }

        /// <summary>Puts a checked transfer into the client's basket (statcode "0"), or keeps it as a regular payment.</summary>
        static JObject Create(Request r, Transfer t, string destination, string extinfo, bool sms)
        {
            var op = new Operation
            {
                id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = t.srcnumber, srcname = t.srcname,
                dstinfo = t.dstname + "||" + t.dstnumber + "|MFO " + t.dstmfo + "|" + destination, dstextinfo = extinfo,
                currency = t.src.currnbu, amount = t.amount, fee = t.fee, statcode = "0", stattext = "Ожидает", typepaymentname = t.kind,
                identpayer = t.dstnumber, cardid = t.card?.id ?? "", accountid = t.src.id,
                dstclientid = t.dstclient?.id ?? "", dstaccountid = t.dst?.id ?? "", dstcardid = t.dstcard?.id ?? "", dstdepositid = t.dstdeposit?.id ?? ""
            };
            if (r["isschedule"] == "1")
            {
                string error = Schedule(r, op, sms);
                if (error != null) return J.Error(error);
            }
            else
                r.Client.basket.Add(op);
            return J.Ok(new { requestid = op.id });
        }

        static readonly string[] Weekdays = { "понедельник", "вторник", "среда", "четверг", "пятница", "суббота", "воскресенье" };

        /// <summary>Keeps op as a regular payment (a Schedule, id = op.id = the requestid): checked schedule fields, the next run;
        /// sms = it waits for its code ("schedule", id; PaymentSchedule/scheduleApprove), else it is active at once.
        /// scheduleold (a schedule being edited) is replaced.</summary>
        static string Schedule(Request r, Operation op, bool sms)
        {
            var c = r.Client;
            string kind = r["elschedule"], nday = r["nday"];
            if (kind == "") return "Не выбрана периодичность платежа";
            int n = 0;
            if ((kind == "4" || kind == "9") && !(int.TryParse(nday, out n) && n >= 1 && n <= (kind == "4" ? 7 : 31))) return "Не указан день платежа";
            DateTime until = DateTime.MaxValue;
            if (r["datefinishschedule"] != "" && (!DateTime.TryParseExact(r["datefinishschedule"], "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out until) || until <= DateTime.Today))
                return "Неверная дата окончания регулярного платежа";
            Account a2 = null;
            if (r["cardid2"] != "" || r["accountid2"] != "")
            {
                a2 = r["cardid2"] != "" ? c.AccountById(c.cards.FirstOrDefault(k => k.id == r["cardid2"] && k.statcode == "2")?.accountid) : c.AccountById(r["accountid2"]);
                if (a2 == null || a2.closed == "1") return "Второй источник недоступен";
                if (a2.currnbu != op.currency) return "Валюта второго источника не совпадает с валютой платежа";
            }
            var next = DateTime.Today.AddDays(1);
            if (kind == "4") while ((int)next.DayOfWeek != n % 7) next = next.AddDays(1);
            if (kind == "9") while (next.Day != Math.Min(n, DateTime.DaysInMonth(next.Year, next.Month))) next = next.AddDays(1);
            if (kind == "7") next = new DateTime(next.Year, next.Month, 1).AddMonths(next.Day == 1 ? 0 : 1);
            if (kind == "8") next = new DateTime(next.Year, next.Month, DateTime.DaysInMonth(next.Year, next.Month));
            if (next > until) return "Дата окончания раньше первого платежа";
            string name = r.State.ScheduleTypes.FirstOrDefault(x => x.id == kind)?.name ?? (kind == "4" ? "Еженедельно" : kind == "9" ? "Ежемесячно" : "Регулярно");
            var sch = new Schedule
            {
                id = op.id, date = J.Today, time = J.Now, shid = kind,
                shname = name + (kind == "4" ? ", " + Weekdays[n - 1] : kind == "9" ? ", " + n + " числа" : ""),
                shdow = kind == "4" ? nday : "", shdom = kind == "9" ? nday : "", shuntil = r["datefinishschedule"], shdate = next.ToString("dd.MM.yyyy"),
                shenablecredit = r["schedulelimit"] == "1" ? "1" : "0", shnow = r["isschedulenow"] == "1" ? "1" : "0",
                shscrid2 = r["cardid2"] != "" ? r["cardid2"] : r["accountid2"], shscracc2 = r["cardid2"] != "" ? c.cards.First(k => k.id == r["cardid2"]).number : a2?.number ?? "",
                shscrcurr2 = a2?.currnbu ?? "", op = op
            };
            if (sms)
            {
                sch.statcode = "201"; sch.stattext = "Ожидает подтверждения";
                r.IssueOtp("schedule", sch.id, c.phone, c);
            }
            else
            {
                string error = Activate(r.State, c, sch);
                if (error != null) return error;
            }
            c.schedules.RemoveAll(x => x.id == r["scheduleold"] && r["scheduleold"] != "");
            c.schedules.Add(sch);
            return null;
        }

        /// <summary>A regular payment goes active (statcode "230"); with shnow "1" its payment also runs once now. Null when done, else why not.</summary>
        public static string Activate(BankState s, Client c, Schedule sch)
        {
            if (sch.shnow == "1")
            {
                var run = Newtonsoft.Json.JsonConvert.DeserializeObject<Operation>(Newtonsoft.Json.JsonConvert.SerializeObject(sch.op));
                run.id = s.NewId();
                string error = Execute(s, c, run);
                if (error != null) return error;
            }
            sch.statcode = "230"; sch.stattext = "Активен";
            return null;
        }

        /// <summary>Executes a transfer (a basket item or a run of a regular payment): takes amount + fee from the source account,
        /// credits the recipient (another client's account gets an incoming operation, a deposit a statement line) and records op
        /// in the client's operations as done. Null when done, else why not (nothing changed).</summary>
        public static string Execute(BankState s, Client c, Operation op)
        {
            var src = c.AccountById(op.accountid);
            if (src == null || src.closed == "1") return "Счёт списания недоступен";
            if (src.rest < op.amount + op.fee) return "Недостаточно средств: доступно " + ClientCardController.Money(src.rest) + " " + src.curriso;
            var dc = s.ClientById(op.dstclientid) ?? s.Clients.FirstOrDefault(x => x.AccountById(op.dstaccountid) != null);
            var da = dc?.AccountById(op.dstaccountid);
            var dd = c.deposits.FirstOrDefault(x => x.id == op.dstdepositid && op.dstdepositid != "");
            if (op.dstaccountid != "" && (da == null || da.closed == "1") || op.dstdepositid != "" && (dd == null || dd.closed == "1")) return "Получатель недоступен для зачисления";
            src.rest -= op.amount + op.fee;
            if (da != null)
            {
                da.rest += op.amount;
                dc.operations.Add(new Operation
                {
                    id = s.NewId(), date = J.Today, time = J.Now, srcnumber = op.srcnumber, srcname = c.Fio, dstinfo = op.dstinfo, currency = op.currency,
                    amount = op.amount, fee = 0, statcode = "101", stattext = "Проведена", typepaymentname = op.typepaymentname, identpayer = op.identpayer,
                    cardid = op.dstcardid, accountid = da.id, incoming = "1"
                });
            }
            if (dd != null)
            {
                dd.amount += op.amount;
                dd.opers.Add(new StmtLine { date = J.Today, info = "Пополнение депозита", amount = op.amount });
            }
            op.date = J.Today; op.time = J.Now; op.statcode = "101"; op.stattext = "Проведена";
            c.operations.Add(op);
            return null;
        }

        [Handler("PaymentMB", "getTransferFee")]
        static JObject GetTransferFee(Request r)
        {
            var t = CheckTransfer(r, out string error);
            if (t == null) return J.Error(error);
            return J.Ok(new { t.fee, t.info });
        }

        [Handler("PaymentMB", "createTransferPayment")]
        static JObject CreateTransferPayment(Request r)
        {
            var t = CheckTransfer(r, out string error);
            if (t == null) return J.Error(error);
            string dest = r["destination"].Trim();
            if (t.dstmfo != OwnMfo && dest.Length < 5) return J.Error("Укажите назначение платежа");
            if (dest == "") dest = t.kind;
            var country = r.State.RuleCountries.FirstOrDefault(x => x.code == r["countryrec"] && r["countryrec"] != "");
            // A regular payment is active at once: TransferPage and DepositAddPage skip the code step on purpose (vNotSms / templateChecked "1").
            return Create(r, t, dest, country == null ? "" : "Нерезидент: " + country.name, false);
        }

        /// <summary>Card-to-card: a UAH source, a valid 16-digit card; a card of this bank is credited, any other card's money leaves.</summary>
        static Transfer CheckCard(Request r, Transfer t, out string error)
        {
            error = null;
            string num = r["ls"].Replace(" ", "");
            var (dc, k) = BankCard(r, num);
            if (k == null && (!Regex.IsMatch(num, @"^\d{16}$") || !Luhn(num))) { error = "Неверный номер карты получателя"; return null; }
            if (k != null && (k.statcode != "2" || k.creditable != "1" || k.currnbu != "980")) { error = "Карта получателя недоступна для зачисления"; return null; }
            if (k != null && t.src != null && k.accountid == t.src.id) { error = "Счёт получателя совпадает со счётом списания"; return null; }
            t.kind = "Перевод на карту другого банка";
            t.dstnumber = num.Substring(0, 6) + "******" + num.Substring(12);
            t.dstname = "Карта другого банка"; t.dstmfo = "P2P";
            if (k != null)
            {
                t.kind = "Перевод на карту"; t.dstclient = dc; t.dstcard = k; t.dst = dc.AccountById(k.accountid);
                t.dstname = dc.Fio; t.dstmfo = OwnMfo;
            }
            t.fee = t.dstclient == r.Client ? 0 : Math.Max((t.amount * (k != null ? 50 : 100) + 9999) / 10000, k != null ? 500 : 1500);
            return t;
        }

        [Handler("PaymentMB", "getCardFee")]
        static JObject GetCardFee(Request r)
        {
            if (!long.TryParse(r["amount"], out long amount) || amount <= 0) return J.Error("Укажите сумму перевода");
            var t = CheckCard(r, new Transfer { amount = amount }, out string error);
            if (t == null) return J.Error(error);
            return J.Ok(new
            {
                t.fee,
                message1 = t.dstmfo == OwnMfo ? "Карта нашего банка, получатель: " + ShortName(t.dstclient) : "Карта другого банка, зачисление до 30 минут",
                message2 = "Комиссия " + (t.dstmfo == OwnMfo ? "0.5%, не менее 5.00 UAH" : "1%, не менее 15.00 UAH")
            });
        }

        [Handler("PaymentMB", "createCardPayment")]
        static JObject CreateCardPayment(Request r)
        {
            var t = Source(r, r["cardid"], r["accountid"], out string error);
            if (t == null) return J.Error(error);
            if (t.src.currnbu != "980") return J.Error("Перевод на карту возможен только с гривневой карты или счёта");
            if (CheckCard(r, t, out error) == null) return J.Error(error);
            return Create(r, t, "Перевод с карты на карту", "", false);
        }
    }

    static partial class PaymentController
    {
        [Handler("Payment", "getDestTemplateListMB")]
        static JObject GetDestTemplateListMB(Request r) => J.Ok(new { destination = r.State.DestTemplates });

        [Handler("Payment", "getRequestIndividualTransfer")]
        static JObject GetRequestIndividualTransfer(Request r) => J.Ok(new { trans = r.State.IndividualTransfers });

        /// <summary>By IBAN, account number or tax code: clients of the bank (their first open account in UAH), the bank's own accounts, known recipients at other banks. Not found = all "".</summary>
        [Handler("Payment", "searchReceiver")]
        static JObject SearchReceiver(Request r)
        {
            string iban = r["ibanrec"].Replace(" ", "").ToUpperInvariant(), acc = r["accountrec"].Replace(" ", ""), inn = r["innrec"].Trim();
            Func<string, string, bool> eq = (a, b) => a != "" && a == b;
            foreach (var c in r.State.Clients)
            {
                var a = c.accounts.FirstOrDefault(x => x.closed != "1" && x.creditable == "1" && (eq(iban, x.iban) || eq(acc, x.number) || eq(inn, c.inn) && x.currnbu == "980"));
                if (a != null)
                    return J.Ok(new { namerec = c.Fio, accountrec = a.number, mforec = PaymentMBController.OwnMfo, innrec = c.inn, destination = "Перевод собственных средств", ibanrec = a.iban });
            }
            var p = r.State.IndividualTransfers.FirstOrDefault(x => eq(iban, x.ibanrec) || eq(acc, x.accountrec) || eq(inn, x.innrec));
            if (p != null)
                return J.Ok(new { p.namerec, p.accountrec, p.mforec, p.innrec, destination = p.destination.Replace("{ParamDop1}", "").Replace("{ParamDop2}", "").Replace("{ParamDop3}", ""), p.ibanrec });
            var k = r.State.Receivers.FirstOrDefault(x => eq(iban, x.ibanrec) || eq(acc, x.accountrec) || eq(inn, x.innrec));
            return J.Ok(new { namerec = k?.namerec, accountrec = k?.accountrec, mforec = k?.mforec, innrec = k?.innrec, destination = k?.destination, ibanrec = k?.ibanrec });
        }
    }
}
