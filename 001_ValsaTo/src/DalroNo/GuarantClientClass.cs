/*
 * Fetches guarantor records for one subject from the configured server and loads them into an
 * observable collection of deposit items. GuarantLoad posts a form-encoded request, checks that
 * the reply looks like JSON, and maps each entry of the reply's "guarant" array to a new item.
 * Status comes back through out parameters: the server's result, its client error text, a local
 * message when the reply is unusable, and the number of items added.
 */
namespace DalroNo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;

    internal class GuarantClientClass
    {
        public static void GuarantLoad(ObservableCollection<DepositItemClass> GuarantItemCollection, string reqid, string typeid
            , out string vResult, out string vClientError, out string vInternalError
            , out Int32 vCountOper)
        {
            // Every out value starts empty or zero, so each return path leaves them defined.
            vResult = ""; vClientError = ""; vInternalError = "";
            vCountOper = 0;

            // Clearing first means any failure path leaves the collection empty.
            GuarantItemCollection.Clear();

            var requestContent = new FormUrlEncodedContent(new[]
            {
new KeyValuePair<string, string>("appdata[controller]", "ClientGuarant"),
new KeyValuePair<string, string>("appdata[method]", "getClientDataGuarant"),
new KeyValuePair<string, string>("command", "guarant_show"),
new KeyValuePair<string, string>("subjectid",reqid),
new KeyValuePair<string, string>("typeid", typeid),
            });

            // The session ticket is passed in the query string by appending "id=" and the ticket
            // to the configured address.
            var Server = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            var Obj = new Receiver();

            var strResp = Obj.SendAndReceiveDoc("POST", Server,"", requestContent);

            // The reply is accepted only if VerifyJSON passes and the first brace falls within the
            // first three characters.
            if (CommUtilsClass.VerifyJSON(strResp) & (strResp.IndexOf("{") < 3))
            {
                JObject res = JObject.Parse(strResp);
                vResult = (string)(res["result"]);

                if (vResult == "OK")
                {

                    Int32 SizeJson;
                    JArray vJarray=null;
                    // A missing "guarant" key or a non-array value throws here and is treated as
                    // an empty list.
                    try
                    {
                        vJarray=(JArray)(res["guarant"]);
                        SizeJson=vJarray.Count;
                    }
                    catch
                    {
                        vJarray=null;
                        SizeJson=0;
                    }
                    vCountOper=0;
                    GuarantItemCollection.Clear();
                    for (int i=0;i < SizeJson; i++)
                    {
                        JToken rd=vJarray[i];
                        vCountOper=vCountOper+1;
                        string insertReq="0";
                        // The item is flagged "1" in oinrb24 only when requestid is present and
                        // non-empty, otherwise "0".
                        if (((string)(rd["requestid"]) != null) && ((string)(rd["requestid"])!=""))
                        {
                            insertReq="1";
                        }
                        // The list index becomes _currnumber. In cname, null name parts
                        // concatenate as empty, so "A", null, "C" gives "A  C".
                        GuarantItemCollection.Add(new DepositItemClass() { _currnumber=i
                        ,id=((string)(rd["id"]))
                        ,type=((string)(rd["typeid"]))
                        ,name=((string)(rd["typename"]))
                        ,cname=((string)(rd["lastname"]))+" "+((string)(rd["firstname"]))+" "+((string)(rd["middlename"]))
                        ,lastname=((string)(rd["lastname"]))
                        ,firstname=((string)(rd["firstname"]))
                        ,middlename=((string)(rd["middlename"]))
                        ,dest=((string)(rd["inn"]))
                        ,docseria=((string)(rd["docseria"]))
                        ,docnum=((string)(rd["docnumber"]))
                        ,enddate=((string)(rd["datefinish"]))
                        ,idsubject=((string)(rd["subjectid"]))
                        ,info=((string)(rd["info"]))
                        ,numsubject=((string)(rd["subjectnum"]))
                        ,datesubject=((string)(rd["subjectdate"]))
                        ,nameext=((string)(rd["requestid"]))
                        ,oinrb24=insertReq
                        ,amount="0.00"
                        ,isOn=false});
                    }
                }
                else
                {
                    // For any result other than "OK", the server's clienterror text is returned
                    // and the collection stays empty.
                    vClientError = (string)res["clienterror"];
                }
 
                res = null;
            }
            else
            {
                // An unusable reply returns the localized "NoConnection" message.
                vInternalError=LocalesClass.GetMessage("NoConnection");
            }
        }
    }
}
