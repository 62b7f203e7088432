/*
 * Describes one card rule and its display strings, and can ask the server to remove the rule.
 * RequestDeletion posts the rule's id, name and card id, and returns the operation id and notsms
 * value through out parameters. Mark and Unmark only flip the _ismarked flag.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;

using ValsaTo;
using DalroNo;
using Cards.Utils;
using System.Collections.Generic;

namespace Cards.Data
{
    public class CardRuleClass
    {
        public bool _ismarked { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string datefirst { get; set; }
        public string datelast { get; set; }
        
        public string cardid { get; set; }

        // ---
        public int _currnum { get; set; } = -1;
        /// <summary>
        /// Inserts id into the localized RuleNum template as its first argument.
        /// </summary>
        public string id_formattedstr { get { return String.Format(LocalesClass.GetMessage("RuleNum"), id); } }
        /// <summary>
        /// Inserts datefirst and datelast into the localized IntervalFromTo template as its two
        /// arguments.
        /// </summary>
        public string dates_formattedstr { get { return String.Format(LocalesClass.GetMessage("IntervalFromTo"), datefirst, datelast); } }

        /// <summary>
        /// Plain concatenation with no localization: name A, datefirst X and datelast Y give "A
        /// X-Y".
        /// </summary>
        public string name_formattedstr { get { return name + " " + datefirst + "-" + datelast; } }

        //---------------------
        public void RequestDeletion(out string vId, out string vNotSms)
        {
            // Errors return these defaults, an empty id and notsms "0".
            vId = "";
            vNotSms = "0";

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "removeCardRule"),
                    new KeyValuePair<string, string>("id", id),
                    new KeyValuePair<string, string>("name", name),
                    new KeyValuePair<string, string>("cardid", this.cardid),
                    new KeyValuePair<string, string>("versionsms", "1")
                });


            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;

            JObject jsonObject = JObject.Parse(resp0);
            //--Check error
            string errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            // On success the id comes from the reply's opid key, not idrequest. notsms is set to
            // "1" without reading the reply.
            vId = (string)jsonObject["opid"];
            vNotSms = "1";
        }



        //--------------------------------------
        public void Unmark()
        {
            _ismarked = false;
        }

        //--------------------------------------
        public void Mark()
        {
            _ismarked = true;
        }


    }
}
