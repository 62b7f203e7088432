// Stands in for the bank server's ClientMessage controller: the unread count.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientMessageController
    {
        [Handler("ClientMessage", "getMsgCount")]
        static JObject GetMsgCount(Request r) => J.Ok(new { unreadcount = r.Client.messages.Count(m => m.read == "") });
    }
}
