// Stands in for the bank server's ClientOperation/getClientRequestAllData: the archive of the
// client's service requests of one kind (typeid), newest first.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientOperationController
    {
        [Handler("ClientOperation", "getClientRequestAllData")]
        static JObject GetClientRequestAllData(Request r) =>
            J.Ok(new
            {
                opers = r.Client.requests
                    .Where(q => (r["typeid"] == "" || q.typeid == r["typeid"])
                        && (r["datestart"] == "" || Printing.Date(q.reqdate) >= Printing.Date(r["datestart"]))
                        && (r["datefinish"] == "" || Printing.Date(q.reqdate) <= Printing.Date(r["datefinish"])))
                    .OrderByDescending(q => Printing.Date(q.reqdate)).ThenByDescending(q => q.reqtime)
                    .Select(q => J.Str(q))
            });
    }
}
