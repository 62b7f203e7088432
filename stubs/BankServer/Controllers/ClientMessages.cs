// Stands in for the bank server's ClientMessage controller: the client's inbox (bodies hex-encoded
// UTF-8 in subtext), marking a message read, and the message body as the page's HTML.
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientMessageController
    {
        [Handler("ClientMessage", "getMessages")]
        static JObject GetMessages(Request r)
        {
            var msg = new JArray();
            foreach (var m in r.Client.messages)
                msg.Add(J.Str(new { m.id, m.date, m.time, m.subj, m.type, m.read, m.importance, subtext = Hex(m.text) }));
            return J.Ok(new { msg });
        }

        [Handler("ClientMessage", "readMessage")]
        static JObject ReadMessage(Request r)
        {
            var m = r.Client.messages.FirstOrDefault(x => x.id == r["newsid"]);
            if (m == null) return J.Error("Сообщение не найдено");
            if (m.read == "") m.read = J.Today + " " + J.Now;
            return J.Ok();
        }

        [Handler("ClientMessage", "getMessageFileContent")]
        static JObject GetMessageFileContent(Request r)
        {
            var m = r.Client.messages.FirstOrDefault(x => x.id == r["name"]);
            r.Html = m == null ? "Сообщение не найдено" : m.text;
            return J.Ok();
        }

        static string Hex(string text) => string.Concat(Encoding.UTF8.GetBytes(text ?? "").Select(b => b.ToString("x2")));
    }
}
