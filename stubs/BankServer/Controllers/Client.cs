// Stands in for the bank server's Client controller: pre-login lookup by phone, profile, payment
// sources, "become a client" requests.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientController
    {
        [Handler("Client", "getClientPhoneData", Sessionless = true)]
        static JObject GetClientPhoneData(Request r)
        {
            var found = r["infoid"] != ""
                ? r.State.Clients.Where(x => x.id == r["infoid"]).ToList()
                : r.State.ClientsByPhone(r["phone"]);
            if (found.Count > 1 && r["login"] != "")
                found = found.Where(x => string.Equals(x.login, r["login"].Trim(), System.StringComparison.OrdinalIgnoreCase)).ToList();
            var c = found.Count == 1 ? found[0] : null;
            return J.Ok(new
            {
                countuser = found.Count,
                clid = c?.id,
                statuscode = c?.statuscode,
                username = c?.login,
                isactivate = c?.isactivate,
                fio = c?.Fio
            });
        }

        [Handler("Client", "getClientData")]
        static JObject GetClientData(Request r)
        {
            var c = r.Client;
            return J.Ok(new { client = new object[] { c.lastname, c.firstname, c.middlename, c.phone, c.autolimit, c.debtamount, c.inn, "", c.ismanydevices, c.smscode, c.dateident } });
        }

        /// <summary>typesource "0"/"4": debit sources, "3": own recipients. Active cards, then open accounts without a card.</summary>
        [Handler("Client", "getPaymentSource")]
        static JObject GetPaymentSource(Request r)
        {
            var c = r.Client;
            string flag = r["typesource"] == "3" ? "creditable" : "debetable";
            var sources = new JArray();
            foreach (var card in c.cards.Where(x => x.statcode == "2"))
            {
                var acc = c.AccountById(card.accountid);
                if ((flag == "creditable" ? card.creditable : card.debetable) != "1") continue;
                sources.Add(J.Str(new
                {
                    typesource = "card",
                    idsource = card.id,
                    numbersource = card.number,
                    fullnumber = card.fullnumber,
                    currency = card.currnbu,
                    currencyiso = card.curriso,
                    deviceid = card.deviceid,
                    rest = acc?.rest ?? 0,
                    namesource = card.name,
                    namesourcefull = card.productname,
                    isadditional = card.additional,
                    namecard = card.productname.Split(", ")[0],
                    dateexp = card.expdate,
                    iban = card.iban
                }));
            }
            foreach (var acc in c.accounts.Where(x => x.closed != "1" && !c.cards.Any(k => k.accountid == x.id)))
            {
                if ((flag == "creditable" ? acc.creditable : acc.debetable) != "1") continue;
                sources.Add(J.Str(new
                {
                    typesource = "account",
                    idsource = acc.id,
                    numbersource = acc.number,
                    fullnumber = "",
                    currency = acc.currnbu,
                    currencyiso = acc.curriso,
                    deviceid = acc.deviceid,
                    rest = acc.rest,
                    namesource = acc.name,
                    namesourcefull = acc.name + " " + acc.number,
                    isadditional = "0",
                    namecard = "",
                    dateexp = "",
                    iban = acc.iban
                }));
            }
            return J.Ok(new { sources });
        }

        [Handler("Client", "addInfoClientRequest", Sessionless = true)]
        static JObject AddInfoClientRequest(Request r)
        {
            if (BankState.PhoneKey(r["phone"]).Length < 9 || r["lastname"].Trim() == "" || r["firstname"].Trim() == "")
                return J.Error("Заполните телефон, фамилию и имя");
            var q = new InfoRequest { id = r.State.NewId(), phone = r["phone"], lastname = r["lastname"].Trim(), firstname = r["firstname"].Trim(), middlename = r["middlename"].Trim() };
            r.State.InfoRequests.Add(q);
            r.IssueOtp("inforequest", q.id, q.phone);
            return J.Ok(new { idrequest = q.id });
        }

        [Handler("Client", "approveInfoClientRequest", Sessionless = true)]
        static JObject ApproveInfoClientRequest(Request r)
        {
            var q = r.State.InfoRequests.FirstOrDefault(x => x.id == r["reqid"]);
            if (q == null || !r.CheckOtp("inforequest", q.id, r["otp"]))
                return J.Error("Неверный код подтверждения");
            q.approved = "1";
            return J.Ok();
        }
    }
}
