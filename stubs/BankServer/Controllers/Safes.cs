// Stands in for the bank server's ClientSafe controller (safe-box leases, prolonging a lease for a
// fee, documents for review) and ClientGuarant (powers of attorney for a safe box).
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientSafeController
    {
        /// <summary>Lease price per day, minor units (UAH).</summary>
        const long SafeDayFee = 500;
        const string SafeFeeAccount = "29090000000001";

        [Handler("ClientSafe", "getClientDataSafe")]
        static JObject GetClientDataSafe(Request r) => J.Ok(new { safes = r.Client.safes });

        /// <summary>Quotes prolonging lease iddog to datefinish: a pending request with the fee.</summary>
        [Handler("ClientSafe", "getFeeSafe")]
        static JObject GetFeeSafe(Request r)
        {
            var c = r.Client;
            var s = c.safes.FirstOrDefault(x => x.id == r["iddog"]);
            if (s == null) return J.Error("Договор аренды сейфа не найден");
            var src = ClientDepositController.SourceAccount(c, r["typesourcefee"], r["idsourcefee"], "");
            if (src == null) return J.Error("Источник оплаты не найден");
            if (src.currnbu != "980") return J.Error("Аренда сейфа оплачивается в гривне");
            if (!DateTime.TryParseExact(r["datefinish"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                return J.Error("Неверная дата окончания");
            var from = DateTime.ParseExact(s.datefinish, "dd.MM.yyyy", CultureInfo.InvariantCulture);
            if (from < DateTime.Today) from = DateTime.Today;
            if (end <= from) return J.Error("Новая дата окончания аренды должна быть позже " + from.ToString("dd.MM.yyyy"));
            var q = new SafeRequest { id = r.State.NewId(), clientid = c.id, safeid = s.id, datefinish = r["datefinish"], accountfee = SafeFeeAccount, srctype = r["typesourcefee"], srcid = r["idsourcefee"], fee = SafeDayFee * (end - from).Days };
            r.State.SafeRequests.RemoveAll(x => x.clientid == c.id && x.safeid == s.id);
            r.State.SafeRequests.Add(q);
            return J.Ok(new { reqid = q.id, accountfee = q.accountfee, reqfee = q.fee });
        }

        /// <summary>Carries out the quoted prolongation: charges the fee and moves the lease end.</summary>
        [Handler("ClientSafe", "openSafeRequest")]
        static JObject OpenSafeRequest(Request r)
        {
            var c = r.Client;
            var q = r.State.SafeRequests.FirstOrDefault(x => x.id == r["reqid"] && x.clientid == c.id && x.safeid == r["iddog"]);
            if (q == null) return J.Error("Сначала рассчитайте стоимость продления");
            if (q.datefinish != r["datefinish"] || q.fee.ToString() != r["reqfee"] || q.accountfee != r["reqaccfee"])
                return J.Error("Условия продления изменились, рассчитайте стоимость заново");
            var src = ClientDepositController.SourceAccount(c, r["srctype"], r["srcid"], r["srcnumber"]);
            if (src == null) return J.Error("Источник оплаты не найден");
            if (src.currnbu != "980") return J.Error("Аренда сейфа оплачивается в гривне");
            if (src.rest < q.fee) return J.Error("Недостаточно средств для оплаты аренды");
            src.rest -= q.fee;
            var s = c.safes.First(x => x.id == q.safeid);
            s.datefinish = q.datefinish;
            s.expdateguarant = q.datefinish;   // powers of attorney for the box run to the lease end
            r.State.SafeRequests.Remove(q);
            ClientDepositController.AddRequest(r, q.id, "safe", "0", "Продление аренды сейфа №" + s.num, "Договор " + s.ndoc + "|До " + s.datefinish + "|Оплата " + ClientDepositController.Money(q.fee) + " UAH");
            return J.Ok();
        }

        [Handler("ClientSafe", "getClientDataDiscover")]
        static JObject GetClientDataDiscover(Request r) => J.Ok(new { discover = r.Client.discover });
    }

    static partial class ClientGuarantController
    {
        [Handler("ClientGuarant", "getClientDataGuarant")]
        static JObject GetClientDataGuarant(Request r)
        {
            var s = r.Client.safes.FirstOrDefault(x => x.id == r["subjectid"]);
            if (r["typeid"] != "9" || s == null) return J.Error("Договор аренды сейфа не найден");
            return J.Ok(new
            {
                guarant = r.Client.guarants.Where(g => g.subjectid == s.id).Select(g =>
                {
                    var o = (JObject)J.Str(g);
                    o["subjectnum"] = s.num;
                    o["subjectdate"] = s.datestart;
                    return o;
                })
            });
        }

        /// <summary>Registers a trusted person for safe box subjectid and charges the getFeeOther tariff 9; no SMS step.</summary>
        [Handler("ClientGuarant", "openGuarantRequest")]
        static JObject OpenGuarantRequest(Request r)
        {
            var c = r.Client;
            var s = c.safes.FirstOrDefault(x => x.id == r["subjectid"]);
            if (r["typerequest"] != "9" || s == null) return J.Error("Договор аренды сейфа не найден");
            if (r["lastname"].Trim() == "" || r["firstname"].Trim() == "" || r["middlename"].Trim() == "")
                return J.Error("Укажите фамилию, имя и отчество доверенного лица");
            string inn = r["inn"].Trim();
            if (inn == "" && r["docseria"].Trim() == "" && r["docnumber"].Trim() == "")
                return J.Error("Укажите ИНН или документ доверенного лица");
            if (inn != "" && (inn.Length != 10 || !inn.All(char.IsDigit)))
                return J.Error("ИНН должен состоять из 10 цифр");
            string err = ClientCardController.ChargeFee(r, "9", r["srctype"], r["srcid"]);
            if (err != null) return J.Error(err);
            var g = new Guarant
            {
                id = r.State.NewId(), lastname = r["lastname"].Trim(), firstname = r["firstname"].Trim(), middlename = r["middlename"].Trim(),
                inn = inn, docseria = r["docseria"].Trim(), docnumber = r["docnumber"].Trim(), datefinish = s.datefinish, subjectid = s.id,
                info = "Доступ к сейфу №" + s.num, requestid = r.State.NewId()
            };
            c.guarants.Add(g);
            ClientDepositController.AddRequest(r, g.requestid, "guarant", "9", "Доверенность на сейф №" + s.num, g.lastname + " " + g.firstname + " " + g.middlename + "|До " + g.datefinish);
            return J.Ok(new { idrequest = g.requestid, notsms = "1" });
        }
    }
}
