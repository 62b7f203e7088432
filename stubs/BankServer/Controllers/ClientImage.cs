// Stands in for the bank server's ClientImage controller: the package of document photos and forms
// the bank asks for, receiving them (kept against the client, or against a prospect who confirmed
// the phone by SMS: the "Info" variants without a ticket), and showing what was received on the
// next load (a form comes back with the values sent, a photo's instruction says when it arrived).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientImageController
    {
        [Handler("ClientImage", "addInfoClientDocRequest", Sessionless = true)]
        static JObject AddInfoClientDocRequest(Request r)
        {
            if (BankState.PhoneKey(r["phone"]).Length < 9)
                return J.Error("Неверный номер телефона");
            var q = new DocRequest { id = r.State.NewId(), phone = r["phone"] };
            r.State.DocRequests.Add(q);
            r.IssueOtp("docrequest", q.id, q.phone);
            return J.Ok(new { idrequest = q.id });
        }

        [Handler("ClientImage", "approveInfoClientDocRequest", Sessionless = true)]
        static JObject ApproveInfoClientDocRequest(Request r)
        {
            var q = r.State.DocRequests.FirstOrDefault(x => x.id == r["reqid"]);
            if (q == null || !r.CheckOtp("docrequest", q.id, r["otp"]))
                return J.Error("Неверный код подтверждения");
            if (q.infoclientid == "") q.infoclientid = r.State.NewId();
            return J.Ok(new { infoclientid = q.infoclientid });
        }

        [Handler("ClientImage", "getImageDocument")]
        static JObject GetImageDocument(Request r) => Package(r, r.Client.images);

        [Handler("ClientImage", "getImageInfoDocument", Sessionless = true)]
        static JObject GetImageInfoDocument(Request r) => Package(r, Prospect(r)?.images);

        [Handler("ClientImage", "addImageDocument")]
        static JObject AddImageDocument(Request r) => Receive(r, r.Client.images);

        [Handler("ClientImage", "addImageInfoDocument", Sessionless = true)]
        static JObject AddImageInfoDocument(Request r) => Receive(r, Prospect(r)?.images);

        static DocRequest Prospect(Request r) => r["infoclientid"] == "" ? null : r.State.DocRequests.FirstOrDefault(x => x.infoclientid == r["infoclientid"]);

        static JObject Package(Request r, List<ImageDoc> got)
        {
            if (got == null) return J.Error("Заявка не найдена");
            var img = new JArray();
            foreach (var t in r.State.ImagePackage)
            {
                var d = got.FirstOrDefault(x => x.imageid == t.imageid);
                string instruction = t.instruction;
                string formcontent = "";
                if (t.imagetype == "0")
                {
                    if (d != null) instruction += "\nПолучено банком: " + d.date + " " + d.time;
                }
                else
                {
                    var form = (JObject)t.form.DeepClone();
                    var values = FormValues(d?.content);
                    foreach (var f in form["fields"])
                        if (values.TryGetValue((string)f["name"] ?? "", out var v)) f["value"] = v;
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    formcontent = Convert.ToBase64String(Encoding.GetEncoding("windows-1251").GetBytes(form.ToString(Newtonsoft.Json.Formatting.None)));
                }
                img.Add(J.Str(new { t.imageid, t.nameheader, instruction, t.imagetype, t.formtemplate, formcontent }));
            }
            return J.Ok(new { img });
        }

        /// <summary>The app sends a form as base64 of its lines "data name=value", in Windows-1251 as it gets forms.</summary>
        static Dictionary<string, string> FormValues(string content)
        {
            var values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(content)) return values;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            foreach (var line in Encoding.GetEncoding("windows-1251").GetString(Convert.FromBase64String(content)).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("data ") && eq > 5) values[line.Substring(5, eq - 5)] = line.Substring(eq + 1);
            }
            return values;
        }

        static JObject Receive(Request r, List<ImageDoc> got)
        {
            if (got == null) return J.Error("Заявка не найдена");
            var t = r.State.ImagePackage.FirstOrDefault(x => x.imageid == r["imageid"]);
            if (t == null) return J.Error("Неизвестный документ");
            bool photo = t.imagetype == "0";
            string content = string.Concat(r.List(photo ? "imagecontext" : "formcontext"));
            if (content == "")
            {
                if (photo) return J.Error("Фото документа не получено");
                return J.Ok();
            }
            try { Convert.FromBase64String(content); }
            catch (FormatException) { return J.Error("Неверный формат документа"); }
            got.RemoveAll(x => x.imageid == t.imageid);
            got.Add(new ImageDoc { imageid = t.imageid, typedoc = r["typedoc"], nametemplate = r["nametemplate"], content = content, date = J.Today, time = J.Now, clientfio = r["clientfio"], clientinn = r["clientinn"], clientsmscode = r["clientsmscode"] });
            return J.Ok();
        }
    }
}
