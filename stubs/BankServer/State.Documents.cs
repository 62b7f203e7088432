// Stands in for the bank's back-office records of accounts and documents: service requests (the
// requests archive), ordered certificates, and the documents prepared for printing (each kept
// under an unguessable name that is its own access token for GET /ib2/printjpg|print/<name>).
using System;
using System.Collections.Generic;

namespace BankServer
{
    public partial class BankState
    {
        /// <summary>Prepared documents by name; not part of the seed.</summary>
        public Dictionary<string, Document> Documents = new Dictionary<string, Document>();

        /// <summary>Keeps a document made now from the state and returns it (its name is the token).</summary>
        public Document AddDocument(Client c, string title, List<string> lines)
        {
            var d = new Document { name = Guid.NewGuid().ToString("N"), clientid = c.id, title = title, lines = lines, date = J.Today + " " + J.Now };
            Documents[d.name] = d;
            return d;
        }
    }

    public partial class Client
    {
        /// <summary>Service requests (ClientOperation/getClientRequestAllData); typeid is the list they show in.</summary>
        public List<ClientRequest> requests = new List<ClientRequest>();
        /// <summary>Ordered bank certificates (ClientSprav/showSpravRequests).</summary>
        public List<Sprav> spravs = new List<Sprav>();
    }

    /// <summary>A service request; typeid "card", "rule", "sms", "exchange", "safe", "deposit" or "guarant".</summary>
    public partial class ClientRequest
    {
        public string id, typeid, typerequestid, reqdate, reqtime, reqname, reqinfo = "", statcode = "0", stattext = "", typeprn = "1";
    }

    /// <summary>An ordered certificate about an account (or the account of a card); "101" = ready.</summary>
    public partial class Sprav
    {
        public string opId, optype = "10", opname, date, time, info = "", statcode = "101";
        public string cardid = "", accountid = "";
        public long fee;
    }

    /// <summary>A prepared document: a title and text lines, rendered on request as JPEG or PDF.</summary>
    public partial class Document
    {
        public string name, clientid, title, date;
        public List<string> lines = new List<string>();
    }

    public partial class Mail
    {
        /// <summary>The sent document's title (document is its name).</summary>
        public string title;
    }
}
