// Stands in for the bank server's ClientCard controller, cards section: card order, reference lists,
// fee quotes and the service requests (virtual card, reissue, account, CVV/PIN by SMS, unblock) that
// charge the fee from the chosen source, blocking, credit limit, security rules, spending limits,
// SMS-info phones and interest on the balance.
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientCardController
    {
        static Card FindCard(Request r, string id) => r.Client.cards.FirstOrDefault(c => c.id == id && id != "");

        static bool TryDate(string s, out DateTime d) => DateTime.TryParseExact(s, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);

        /// <summary>A request as the requests archive lists it (typeid "card", "rule" or "sms").</summary>
        public static ClientRequest AddRequest(Request r, string typeid, string typerequestid, string name, string info, string cardid, bool done = true)
        {
            var q = new ClientRequest
            {
                typeprn = "0",
                id = r.State.NewId(), typeid = typeid, typerequestid = typerequestid, reqdate = J.Today, reqtime = J.Now,
                reqname = name, reqinfo = info, cardid = cardid,
                statcode = done ? "101" : "0", stattext = done ? "Исполнена" : "Принята к рассмотрению"
            };
            r.Client.requests.Add(q);
            return q;
        }

        static readonly string[] ServiceNames = { "Выпуск виртуальной карты", "Отправка CVV по SMS", "Отправка PIN по SMS", "Разблокировка карты",
            "Открытие счёта", "Перевыпуск карты", "Закрытие карты", "Гарантийное письмо (депозит)", "Гарантийное письмо (счёт)",
            "Гарантийное письмо (ячейка)", "Справка банка" };

        static string ServiceName(string typefee) => int.TryParse(typefee, out int t) && t >= 0 && t < ServiceNames.Length ? ServiceNames[t] : "Услуга банка";

        /// <summary>The fee of a service in the given currency's minor units (tariffs are in UAH, converted at the currency's rate, rounded up).</summary>
        static long FeeIn(Request r, string typefee, string currnbu)
        {
            r.State.CardServiceFees.TryGetValue(typefee, out long uah);
            long rate = r.State.CardCurrencies.FirstOrDefault(c => c.nbu == currnbu)?.rate ?? 100;
            return (uah * 100 + rate - 1) / rate;
        }

        public static string Money(long minor) => (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>Takes the fee of service typefee from the source (srctype "card"/"account", srcid) and records it as an operation; null when done, else the error text.</summary>
        public static string ChargeFee(Request r, string typefee, string srctype, string srcid)
        {
            var c = r.Client;
            Card card = null;
            Account acc = null;
            if (srctype == "card")
            {
                card = c.cards.FirstOrDefault(x => x.id == srcid && x.statcode == "2" && x.debetable == "1");
                acc = card == null ? null : c.AccountById(card.accountid);
            }
            else if (srctype == "account")
                acc = c.accounts.FirstOrDefault(x => x.id == srcid && x.closed != "1" && x.debetable == "1");
            if (acc == null)
                return "Источник оплаты комиссии не найден";
            long fee = FeeIn(r, typefee, acc.currnbu);
            if (fee > acc.rest)
                return "Недостаточно средств для оплаты комиссии";
            if (fee == 0)
                return null;
            acc.rest -= fee;
            c.operations.Add(new Operation
            {
                id = r.State.NewId(), date = J.Today, time = J.Now, srcnumber = card?.number ?? acc.number, srcname = card?.name ?? acc.name,
                dstinfo = "Банк||Комиссия|MFO 306500|Комиссия: " + ServiceName(typefee), currency = acc.currnbu, amount = fee, fee = 0,
                statcode = "101", stattext = "Проведена", typepaymentname = "Комиссия банка", cardid = card?.id ?? "", accountid = acc.id
            });
            return null;
        }

        [Handler("ClientCard", "setCardPlan")]
        static JObject SetCardPlan(Request r)
        {
            var plan = new System.Collections.Generic.List<Card>();
            for (int i = 1; r.Has("id[" + i + "]"); i++)
            {
                var card = FindCard(r, r["id[" + i + "]"]);
                if (card == null || plan.Contains(card)) return J.Error("Карта не найдена");
                plan.Add(card);
            }
            if (plan.Count == 0) return J.Error("Не указан порядок карт");
            // The planned cards take the places they held, in the new order; the others stay put.
            var slots = r.Client.cards.Select((x, i) => plan.Contains(x) ? i : -1).Where(i => i >= 0).ToList();
            for (int k = 0; k < slots.Count; k++) r.Client.cards[slots[k]] = plan[k];
            return J.Ok();
        }

        [Handler("ClientCard", "getCurrList")]
        static JObject GetCurrList(Request r) => J.Ok(new { currency = r.State.CardCurrencies.Where(x => x.card == "1").Select(x => new { id = x.nbu, text = x.iso + " " + x.name }) });

        [Handler("ClientCard", "cardLockReasons")]
        static JObject CardLockReasons(Request r) => J.Ok(new { reasons = r.State.CardLockReasons });

        [Handler("ClientCard", "getRuleCountry")]
        static JObject GetRuleCountry(Request r) => J.Ok(new { countrys = r.State.RuleCountries });

        [Handler("ClientCard", "getRuleCurrency")]
        static JObject GetRuleCurrency(Request r) => J.Ok(new { currencys = r.State.CardCurrencies.Where(x => x.nbu != "980").Select(x => new { code = x.iso, name = x.iso + " " + x.name }) });

        /// <summary>The quote in the fee source's currency (UAH when no source is chosen yet).</summary>
        [Handler("ClientCard", "getFeeOther")]
        static JObject GetFeeOther(Request r)
        {
            if (!r.State.CardServiceFees.ContainsKey(r["typefee"])) return J.Error("Неизвестный тип услуги");
            string nbu = "980";
            if (r["typesourcefee"] == "card")
                nbu = FindCard(r, r["idsourcefee"])?.currnbu;
            else if (r["typesourcefee"] == "account")
                nbu = r.Client.AccountById(r["idsourcefee"])?.currnbu;
            if (nbu == null) return J.Error("Источник оплаты комиссии не найден");
            string iso = r.State.CardCurrencies.FirstOrDefault(x => x.nbu == nbu)?.iso ?? nbu;
            return J.Ok(new { amountfee = Money(FeeIn(r, r["typefee"], nbu)) + " " + iso });
        }

        /// <summary>typerequest 0 virtual card, 1 CVV by SMS, 2 PIN by SMS, 3 unblock, 4 new account, 5 reissue; the fee is typerequest's tariff.</summary>
        [Handler("ClientCard", "openVirtualCardRequest")]
        static JObject OpenVirtualCardRequest(Request r)
        {
            var c = r.Client;
            string type = r["typerequest"];
            Card card = null;
            CardCurrency curr = null;
            Division div = null;
            if (type == "1" || type == "2" || type == "3" || type == "5")
            {
                card = FindCard(r, r["cardid"]);
                if (card == null || card.statcode == "1") return J.Error("Карта не найдена");
            }
            switch (type)
            {
                case "0":
                case "4":
                    curr = r.State.CardCurrencies.FirstOrDefault(x => x.nbu == r["currency"] && (type == "4" || x.card == "1"));
                    if (curr == null) return J.Error("Выберите валюту");
                    break;
                case "1":
                    if (card.isvirtual != "1" || card.ishavecvv != "1") return J.Error("Данные недоступны");
                    break;
                case "2":
                    if (card.isvirtual == "1") return J.Error("Для виртуальной карты PIN не выдаётся");
                    break;
                case "3":
                    if (card.statcode != "0") return J.Error("Карта не заблокирована");
                    if (card.mbwork != "1") return J.Error("Разблокировка этой карты возможна только в отделении");
                    break;
                case "5":
                    if (card.isvirtual == "1") return J.Error("Виртуальная карта не перевыпускается");
                    div = r.State.Divisions.FirstOrDefault(x => x.id == r["divisionid"]);
                    if (div == null) return J.Error("Выберите отделение");
                    break;
                default:
                    return J.Error("Неизвестный тип заявки");
            }
            string err = ChargeFee(r, type, r["srctype"], r["srcid"]);
            if (err != null) return J.Error(err);

            string info = "";
            switch (type)
            {
                case "0":
                case "4":
                    var acc = NewAccount(r, curr, type == "0" ? "Карточный счёт " + curr.iso : "Текущий счёт " + curr.iso);
                    info = "Счёт " + acc.number + " (" + curr.iso + ")";
                    if (type == "0")
                    {
                        string holder = c.cards.Where(x => x.additional != "1").Select(x => x.productname.Split(", ")[0]).FirstOrDefault() ?? (c.firstname + " " + c.lastname);
                        string id = r.State.NewId();
                        string full = "414949" + id.PadLeft(10, '0');
                        c.cards.Add(new Card
                        {
                            id = id, number = full.Substring(0, 6) + "******" + full.Substring(12), fullnumber = full, accountid = acc.id, accountnum = acc.number,
                            curriso = curr.iso, currnbu = curr.nbu, expdate = DateTime.Now.AddYears(3).ToString("MM/yyyy"), name = "Виртуальная " + curr.iso,
                            docnum = "K-" + id, docdate = J.Today, productname = holder + ", Visa Virtual, Debit", deviceid = "PC" + id, iban = acc.iban,
                            productid = "7", isvirtual = "1", ishavecvv = "1", stattext = "Активна", openrb24 = "1"
                        });
                        info = "Карта " + full.Substring(0, 6) + "******" + full.Substring(12) + ", " + info;
                    }
                    break;
                // In this stub a CVV or PIN request is only recorded in the requests archive and
                // its fee charged: no SMS is sent and the reply carries no card data, whereas the
                // bank's real service delivers the CVV or PIN by SMS to the client's phone.
                case "1":
                case "2":
                    info = "Карта " + card.number + ", SMS на номер " + c.phone;
                    break;
                case "3":
                    card.statcode = "2";
                    card.stattext = "Активна";
                    info = "Карта " + card.number;
                    break;
                case "5":
                    info = "Карта " + card.number + ", получение: " + div.address + " (" + div.name + ")";
                    break;
            }
            var q = AddRequest(r, "card", type, ServiceName(type), info, card?.id ?? "", type != "5");
            return J.Ok(new { idrequest = q.id, notsms = "1" });
        }

        static Account NewAccount(Request r, CardCurrency curr, string name)
        {
            string id = r.State.NewId();
            string number = (name.StartsWith("Карточный") ? "2625" : "2620") + id.PadLeft(10, '0');
            string bban = "306500" + "00000" + number;
            // IBAN check digits: mod 97 of BBAN + "UA00" with letters as numbers (U=30, A=10).
            int check = 98 - (int)(BigInteger.Parse(bban + "301000") % 97);
            var acc = new Account { id = id, number = number, iban = "UA" + check.ToString("00") + bban, curriso = curr.iso, currnbu = curr.nbu, name = name, rest = 0, deviceid = "PC" + id };
            r.Client.accounts.Add(acc);
            return acc;
        }

        [Handler("ClientCard", "blockClientCard")]
        static JObject BlockClientCard(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null || card.statcode == "1") return J.Error("Карта не найдена");
            if (card.statcode != "2") return J.Error("Карта уже заблокирована");
            var reason = r.State.CardLockReasons.FirstOrDefault(x => x.id == r["reason"] && r["reason"] != "");
            if (reason == null) return J.Error("Укажите причину блокировки");
            card.statcode = "0";
            card.stattext = "Заблокирована: " + reason.text;
            AddRequest(r, "card", "7", "Блокировка карты", "Карта " + card.number + ", причина: " + reason.text, card.id);
            return J.Ok();
        }

        [Handler("ClientCard", "addCardCreditLimit")]
        static JObject AddCardCreditLimit(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null) return J.Error("Карта не найдена");
            if (card.statcode != "2" || (card.iszp != "1" && card.iszp != "2") || card.additional == "1")
                return J.Error("Операция недоступна для этой карты");
            if (r.Client.requests.Any(x => x.cardid == card.id && x.typerequestid == "8" && x.statcode == "0"))
                return J.Error("Заявка на кредитный лимит по этой карте уже подана");
            var q = AddRequest(r, "card", "8", "Кредитный лимит", "Карта " + card.number, card.id, false);
            return J.Ok(new { opid = q.id, notsms = "1" });
        }

        [Handler("ClientCard", "getCardRules")]
        static JObject GetCardRules(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null) return J.Error("Карта не найдена");
            return J.Ok(new { rules = r.Client.cardrules.Where(x => x.cardid == card.id).Select(x => new { x.id, x.name, x.datefirst, x.datelast }) });
        }

        /// <summary>A country code makes a country rule, else a currency code a currency rule, else an internet rule.</summary>
        [Handler("ClientCard", "addCardRule")]
        static JObject AddCardRule(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null || card.statcode == "1") return J.Error("Карта не найдена");
            if (!TryDate(r["d1"], out var d1) || !TryDate(r["d2"], out var d2)) return J.Error("Укажите даты действия правила");
            if (d1 > d2) return J.Error("Дата начала позже даты окончания");
            if (d2 < DateTime.Today) return J.Error("Период действия правила уже прошёл");
            string name;
            if (r["countrycode"] != "")
            {
                var country = r.State.RuleCountries.FirstOrDefault(x => x.code == r["countrycode"]);
                if (country == null) return J.Error("Страна не найдена");
                name = "Операции в стране: " + country.name;
            }
            else if (r["currcode"] != "")
            {
                var curr = r.State.CardCurrencies.FirstOrDefault(x => x.iso == r["currcode"]);
                if (curr == null) return J.Error("Валюта не найдена");
                name = "Операции в валюте: " + curr.iso;
            }
            else
                name = "Операции в интернете";
            var rule = new CardRule { id = r.State.NewId(), cardid = card.id, name = name, datefirst = r["d1"], datelast = r["d2"] };
            r.Client.cardrules.Add(rule);
            AddRequest(r, "rule", "1", "Новое правило", "Карта " + card.number + "|" + name + " " + rule.datefirst + "-" + rule.datelast, card.id);
            return J.Ok(new { opid = rule.id, notsms = "1" });
        }

        [Handler("ClientCard", "removeCardRule")]
        static JObject RemoveCardRule(Request r)
        {
            var rule = r.Client.cardrules.FirstOrDefault(x => x.id == r["id"] && (r["cardid"] == "" || x.cardid == r["cardid"]));
            if (rule == null) return J.Error("Правило не найдено");
            r.Client.cardrules.Remove(rule);
            var q = AddRequest(r, "rule", "2", "Удаление правила", "Правило № " + rule.id + "|" + rule.name, rule.cardid);
            return J.Ok(new { opid = q.id, notsms = "1" });
        }

        /// <summary>Sets or replaces the card's limits; all amounts 0 removes them.</summary>
        [Handler("ClientCard", "setCardLimit")]
        static JObject SetCardLimit(Request r)
        {
            var card = FindCard(r, r["card[id]"]);
            if (card == null || card.statcode == "1") return J.Error("Карта не найдена");
            if (!TryDate(r["date[first]"], out var d1) || !TryDate(r["date[last]"], out var d2)) return J.Error("Укажите даты действия лимитов");
            if (d1 > d2) return J.Error("Дата начала позже даты окончания");
            if (r["period"] != "day" && r["period"] != "month") return J.Error("Укажите период лимита");
            if (!long.TryParse(r["cash[amount]"], out long ca) || !long.TryParse(r["cash[count]"], out long cc)
                || !long.TryParse(r["purchase[amount]"], out long pa) || !long.TryParse(r["purchase[count]"], out long pc)
                || ca < 0 || pa < 0 || cc < 0 || pc < 0)
                return J.Error("Неверно заданы лимиты");
            if (cc > 100 || pc > 100) return J.Error("Количество операций не может быть больше 100");
            if ((ca == 0 && cc > 0) || (pa == 0 && pc > 0)) return J.Error("Укажите сумму лимита");
            card.limitcashamount = ca; card.limitcashcount = cc;
            card.limitposamount = pa; card.limitposcount = pc;
            card.limitexists = ca > 0 || pa > 0 ? "1" : "0";
            card.limitperiod = card.limitexists == "1" ? (r["period"] == "day" ? "В день" : "В месяц") : "0";
            card.limitfinish = card.limitexists == "1" ? r["date[last]"] : "";
            var q = AddRequest(r, "rule", "3", "Лимиты по карте", "Карта " + card.number + "|" + (card.limitexists == "1"
                ? "наличные " + Money(ca) + " (" + cc + "), покупки " + Money(pa) + " (" + pc + "), " + card.limitperiod.ToLower() + ", " + r["date[first]"] + "-" + r["date[last]"]
                : "лимиты сняты"), card.id);
            return J.Ok(new { lid = q.id });
        }

        [Handler("ClientCard", "getSmsCard")]
        static JObject GetSmsCard(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null) return J.Error("Карта не найдена");
            return J.Ok(new { rules = r.Client.cardsms.Where(x => x.cardid == card.id).Select(x => new { x.id, x.name, x.datefirst, x.datelast }) });
        }

        /// <summary>smsinfo 7 adds phonedest to the card's SMS phones, 8 removes it.</summary>
        [Handler("ClientCard", "addCardSms")]
        static JObject AddCardSms(Request r)
        {
            var card = FindCard(r, r["id"]);
            if (card == null || card.statcode == "1") return J.Error("Карта не найдена");
            string phone = r["phonedest"].Trim();
            var have = r.Client.cardsms.FirstOrDefault(x => x.cardid == card.id && x.name == phone);
            ClientRequest q;
            if (r["smsinfo"] == "7")
            {
                if (!Regex.IsMatch(phone, @"^0\d{9}$")) return J.Error("Неверный номер телефона");
                if (have != null) return J.Error("Этот номер уже получает SMS по карте");
                // Until the end of the card's expiry month (MM/yyyy).
                string last = DateTime.TryParseExact(card.expdate, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var exp)
                    ? exp.AddMonths(1).AddDays(-1).ToString("dd.MM.yyyy") : "";
                r.Client.cardsms.Add(new CardRule { id = r.State.NewId(), cardid = card.id, name = phone, datefirst = J.Today, datelast = last });
                q = AddRequest(r, "sms", "7", "Подключение SMS-информирования", "Карта " + card.number + "|номер " + phone, card.id);
            }
            else if (r["smsinfo"] == "8")
            {
                if (have == null) return J.Error("Номер не найден");
                r.Client.cardsms.Remove(have);
                q = AddRequest(r, "sms", "8", "Отключение SMS-информирования", "Карта " + card.number + "|номер " + phone, card.id);
            }
            else
                return J.Error("Неизвестный тип заявки");
            return J.Ok(new { opid = q.id, notsms = "1" });
        }

        /// <summary>Switches on interest on the balance of the card's account (or of the cards on the account).</summary>
        [Handler("ClientCard", "setAccountProcRest")]
        static JObject SetAccountProcRest(Request r)
        {
            var cards = r["cardid"] != ""
                ? r.Client.cards.Where(x => x.id == r["cardid"]).ToList()
                : r.Client.cards.Where(x => x.accountid == r["accountid"] && r["accountid"] != "").ToList();
            if (cards.Count == 0) return J.Error("Карта не найдена");
            if (!cards.Any(x => x.mustproc == "1")) return J.Error("Начисление процентов на остаток уже подключено или недоступно");
            string rate = cards[0].currnbu == "980" ? "7" : "1";
            foreach (var card in r.Client.cards.Where(x => x.accountid == cards[0].accountid))
            {
                card.mustproc = "0";
                card.procrest = rate;
            }
            AddRequest(r, "card", "9", "Проценты на остаток", "Карта " + cards[0].number + ", до " + rate + " %", cards[0].id);
            return J.Ok();
        }
    }
}
