// Stands in for the bank server's ClientCredit controller: current and closed loans, loan statement.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientCreditController
    {
        [Handler("ClientCredit", "getClientDataCredit")]
        static JObject GetClientDataCredit(Request r) => J.Ok(new { creds = r.Client.loans.Where(l => l.closed != "1").Select(LoanJson) });

        [Handler("ClientCredit", "getClientDataCreditArchive")]
        static JObject GetClientDataCreditArchive(Request r) => J.Ok(new { credsarchive = r.Client.loans.Where(l => l.closed == "1").Select(LoanJson) });

        static JObject LoanJson(Loan l)
        {
            var o = (JObject)J.Str(l);
            o.Remove("opers");
            return o;
        }

        [Handler("ClientCredit", "getCredStatement")]
        static JObject GetCredStatement(Request r)
        {
            var l = r.Client.loans.FirstOrDefault(x => x.id == r["id"]);
            if (l == null) return J.Error("Кредит не найден");
            return J.Ok(new { opers = l.opers.Select(s => new { op = new { s.date }, cred = new { s.info, interest = new JObject() }, pay = new { s.amount } }) });
        }
    }
}
