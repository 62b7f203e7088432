// Stands in for the bank server's ClientOperation controller, statements: the statement of a card or
// account built from the client's operations (balance after each one worked back from the current
// balance), and the document details of one statement line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientOperationController
    {
        static DateTime OpTime(Operation o)
        {
            DateTime.TryParseExact(o.date + " " + o.time, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t);
            return t;
        }

        /// <summary>Signed change of the account: incoming +amount, outgoing -(amount + fee).</summary>
        static long Delta(Operation o) => o.incoming == "1" ? o.amount : -(o.amount + o.fee);

        static string Iso(Request r, string nbu) => r.State.CardCurrencies.FirstOrDefault(x => x.nbu == nbu)?.iso ?? nbu;

        /// <summary>dstinfo "Name||Account|MFO 300001|Purpose" split into its parts (missing parts "").</summary>
        static string[] DstParts(Operation o)
        {
            var p = (o.dstinfo ?? "").Split('|').ToList();
            while (p.Count < 5) p.Add("");
            return p.ToArray();
        }

        [Handler("ClientOperation", "showStatementDoc")]
        static JObject ShowStatementDoc(Request r)
        {
            var c = r.Client;
            Card card = null;
            Account acc;
            if (r["card[id]"] != "")
            {
                card = c.cards.FirstOrDefault(x => x.id == r["card[id]"]);
                if (card == null) return J.Error("Карта не найдена");
                acc = c.AccountById(card.accountid);
            }
            else
                acc = c.AccountById(r["account[id]"]);
            if (acc == null) return J.Error("Счёт не найден");
            if (!DateTime.TryParseExact(r["date[first]"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1)
                || !DateTime.TryParseExact(r["date[last]"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2))
                return J.Error("Укажите период выписки");
            if (d1 > d2) return J.Error("Дата начала позже даты окончания");

            // Newest first; the balance after each operation is the current one less the later changes.
            var ops = c.operations.Where(o => o.accountid == acc.id).Select((o, i) => (o, i)).OrderByDescending(x => OpTime(x.o)).ThenByDescending(x => x.i).Select(x => x.o).ToList();
            long rest = acc.rest;
            var rows = new List<(Operation Op, long After)>();
            foreach (var o in ops)
            {
                rows.Add((o, rest));
                rest -= Delta(o);
            }
            var shown = rows.Where(x => OpTime(x.Op).Date >= d1 && OpTime(x.Op).Date <= d2 && (card == null || x.Op.cardid == card.id)).ToList();
            var opers = new JArray();
            foreach (var (o, after) in shown)
            {
                var k = c.cards.FirstOrDefault(x => x.id == o.cardid && o.cardid != "");
                long delta = Delta(o);
                string dst = DstParts(o)[0] + (DstParts(o)[4] != "" ? ": " + DstParts(o)[4] : "");
                opers.Add(J.Str(new
                {
                    op = new { o.id, date = o.date + " " + o.time, dst = dst != "" ? dst : o.typepaymentname },
                    pay = new { amount = o.currency == acc.currnbu ? delta : (o.incoming == "1" ? o.amount : -o.amount), currency = o.currency == acc.currnbu ? "" : Iso(r, o.currency) },
                    card = new { number = k?.number ?? "", productname = k?.productname ?? "" },
                    account = new { o.date, amount = delta, rest = after }
                }));
            }
            long credit = shown.Where(x => Delta(x.Op) > 0).Sum(x => Delta(x.Op));
            long debet = -shown.Where(x => Delta(x.Op) < 0).Sum(x => Delta(x.Op));
            // saldo is shown as the period's difference ("Разница"): credits less debits.
            return J.Ok(new { opers, credit, debet, saldo = credit - debet });
        }

        [Handler("ClientOperation", "getDocData")]
        static JObject GetDocData(Request r)
        {
            var c = r.Client;
            var o = c.operations.FirstOrDefault(x => x.id == r["docid"] && r["docid"] != "");
            if (o == null) return J.Error("Документ не найден");
            var acc = c.AccountById(o.accountid);
            var p = DstParts(o);
            var own = new { name = c.Fio, code = c.inn, bank = "306500", bankname = "", number = acc?.iban ?? o.srcnumber, currency = Iso(r, acc?.currnbu ?? o.currency) };
            var other = new { name = p[0], code = "", bank = p[3].Replace("MFO", "").Trim(), bankname = "", number = p[2], currency = Iso(r, o.currency) };
            var src = o.incoming == "1" ? new { name = o.srcname, code = "", bank = "", bankname = "", number = o.srcnumber, currency = Iso(r, o.currency) } : own;
            var dst = o.incoming == "1" ? own : other;
            return J.Ok(new { opers = new { op = new { docnum = o.id, o.date }, src, dst } });
        }
    }
}
