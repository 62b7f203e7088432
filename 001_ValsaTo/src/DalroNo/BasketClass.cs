/*
 * Works with a server-side basket of payments. It loads the basket into OperationItemClass items,
 * registers or approves selected items, deletes them and asks how many there are. Every method
 * POSTs a form that names a controller and method to ConfigClass.ServerAddress with
 * ConfigClass.ticket and sends it through Receiver. Each reports through out strings: "result"
 * goes to vResult, "clienterror" to vClientError, and the "NoConnection" text to vInternalError
 * when the reply fails CommUtilsClass.VerifyJSON. Selection lives in each item's isOn flag.
 * BasketLoad sets every flag to false, and BasketExec, BasketApprove and deleteCurrentOperation
 * read the flags to build indexed id fields plus a count.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NordaLia;
using ValsaTo;

namespace DalroNo
{
    class BasketClass
    {
        public BasketClass()
        {
        }

        /// <summary>
        /// Replaces basketItemCollection with the reply's "opers" entries and returns their number
        /// as text in vCount. vCount is "0" for an OK reply without a usable array and stays empty
        /// when the reply is not OK or not JSON. Unlike the other basket calls, it uses the
        /// "PaymentBasketMB" controller.
        /// </summary>
        public static void BasketLoad(ObservableCollection<OperationItemClass> basketItemCollection,  out string vCount, out string vTotalInfo, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vTotalInfo = "";
            vCount = "";

            var kv = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("appdata[controller]", "PaymentBasketMB"),
                    new KeyValuePair<string, string>("appdata[method]", "getBasketData"),
                };

            var c = new FormUrlEncodedContent(kv);
            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", c);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                // The raw "result" is exposed so the caller can tell a server refusal from a
                // connection failure.
                vResult = (string)vInMs["result"];

                if (vResult == "OK")
                {
                    vCount = "0";

                    basketItemCollection.Clear();
                    int count = 0;
                    JArray jsonOperationsArray = null;

                    try
                    {
                        jsonOperationsArray = (JArray)vInMs["opers"];
                        count = jsonOperationsArray.Count;
                        // This is set only after Count succeeds, so a failed cast leaves it at
                        // "0".
                        vCount = count.ToString();
                    }
                    catch
                    {
                        jsonOperationsArray = null;
                        count = 0;
                    }


                    for (int i = 0; i < count; i++)
                    {
                        JToken jsonOperation = jsonOperationsArray[i];
                        // The "dstinfo" text is split into a destination and a multi-line extended
                        // text. A null value here would make IndexOf throw.
                        string _destinationext = (string)jsonOperation["dstinfo"];
                        string _destination = "";
                        // Text before the first "||" becomes the destination and is removed from
                        // the extended text; a "||" at position 0 is ignored.
                        int oc = _destinationext.IndexOf("||");
                        if (oc > 0)
                        {
                            _destination = _destinationext.Substring(0, oc);
                            _destinationext = _destinationext.Substring(oc + 2, _destinationext.Length - oc - 2);
                        }
                        // When the remaining text has a "|" after position 0, the part before it
                        // is put on a line above the destination. For example, "A||B|C" gives
                        // destination "B\nA" and extended text "B\nC", and "X|Y" gives "X\n" and
                        // "X\nY".
                        int pc = _destinationext.IndexOf("|");
                        if (pc > 0)
                        {
                            _destination = _destinationext.Substring(0, pc) + "\n" + _destination;
                        }
                        // Every "|" still left, including single ones, becomes a line break in the
                        // extended text.
                        _destinationext = _destinationext.Replace("|", "\n" );

                        basketItemCollection.Add(new OperationItemClass
                        {
                            _currnumber = i,
                            image = i.ToString(),
                            id = (string)jsonOperation["id"],
                            dateplat = (string)jsonOperation["date"] + " " + (string)jsonOperation["time"],
                            nameplat = (string)jsonOperation["srcnumber"] + " " + (string)jsonOperation["srcname"],
                            nameplatext = (string)jsonOperation["dstextinfo"],
                            destinationext = _destinationext,
                            destination = _destination,
                            amountpay = string.Format("{0:###,###,###,###,##0.00}", ((long)CommUtilsClass.StrToNumber((string)jsonOperation["amount"])) / 100.0),
                           amountpaystr = (string)jsonOperation["amount"],
                           amountpayfee = string.Format("{0:###,###,###,###,##0.00}", ((long)CommUtilsClass.StrToNumber((string)jsonOperation["fee"])) / 100.0),
                            amountpayfeestr = (string)jsonOperation["fee"],
                            isOn = false,
                            currency = (string)jsonOperation["currency"]
                        });
                    }
                }
                else
                {
                    // A non-OK reply leaves the collection as it was.
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }

        /// <summary>
        /// Registers payments. When vId is empty it sends the id of every selected item; otherwise
        /// it sends only vId, whatever is selected. On OK the server's "count" and "countapp" come
        /// back as strings.
        /// </summary>
        public static void BasketExec(ObservableCollection<OperationItemClass> basketItemCollection, string vId, out string vResult, out string vClientError, out string vInternalError, out string vCount, out string vCountApp)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The counts start at "0", so an early return or a failed call reports zero.
            vCount = "0";
            vCountApp = "0";

            List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();
                    kv.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"));
                    kv.Add(new KeyValuePair<string, string>("appdata[method]", "basketRegister"));

                    kv.Add(new KeyValuePair<string, string>("cmd", "basregister"));
                    kv.Add(new KeyValuePair<string, string>("versionsms", "1"));

            int c = 0;
            if (vId == "")
            { for (int i = 0; i < basketItemCollection.Count; i++)
            {
                OperationItemClass oper = basketItemCollection[i];
                if (oper.isOn)
                {
                    // Ids are numbered by c, not by collection index, so selected items 0 and 3
                    // become id[0] and id[1], and the "count" field equals the last index plus
                    // one.
                    kv.Add(new KeyValuePair<string, string>("id[" + c.ToString() + "]", oper.id.ToString()));
                    c++;
                }
            }
            }
            else
            {
                kv.Add(new KeyValuePair<string, string>("id[" + c.ToString() + "]", vId));
                c++;
            }
            // With nothing to send, the method returns before any request, leaving vResult empty
            // rather than "OK".
            if (c == 0) { return; }
            kv.Add(new KeyValuePair<string, string>("count", c.ToString()));
            var content = new FormUrlEncodedContent(kv);
            var vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", content);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                vResult = (string)vInMs["result"];
                if (vResult == "OK")
                {
                    // Either value is null when the OK reply lacks that key.
                    vCount = (string)vInMs["count"];
                    vCountApp = (string)vInMs["countapp"];
                }
                else
                {
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }

        /// <summary>
        /// Approves the selected items with vApproveCode sent in the "otp" field. There is no
        /// single-id path here: only items with isOn set are sent. With none selected it returns
        /// early with vResult and vCount empty; on OK it returns the server's "count".
        /// </summary>
        public static void BasketApprove(ObservableCollection<OperationItemClass> basketItemCollection, string vApproveCode, out string vCount, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCount = "";

            List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();
            kv.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"));
            kv.Add(new KeyValuePair<string, string>("appdata[method]", "basketApprove"));

            kv.Add(new KeyValuePair<string, string>("cmd", "basapprove"));
            kv.Add(new KeyValuePair<string, string>("otp", vApproveCode));

            int i;
            int count = basketItemCollection.Count;
            int c = 0;
            for (i = 0; i < count; i++)
            {
                OperationItemClass oper = basketItemCollection[i];
                if (oper.isOn)
                {
                        kv.Add(new KeyValuePair<string, string>("id[" + c.ToString() + "]", oper.id.ToString()));
                        c++;
                }
            }
            if (c == 0) { return; }
            kv.Add(new KeyValuePair<string, string>("count", c.ToString()));
            var content = new FormUrlEncodedContent(kv);
            var vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", content);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                vResult = (string)vInMs["result"];
                if (vResult == "OK")
                {
                    vCount = (string)vInMs["count"];
                }
                else
                {
                    vClientError = (string)vInMs["clienterror"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }

        /// <summary>
        /// Deletes pcurritem alone, or every selected item when pcurritem is null, then builds a
        /// per-item report in vClientError from the reply. vResult becomes "OK" as soon as a
        /// request has been sent, whatever the reply, so failures show only in vClientError or
        /// vInternalError.
        /// </summary>
        public static void deleteCurrentOperation(OperationItemClass pcurritem, ObservableCollection<OperationItemClass> basketItemCollection, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();
                    kv.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"));
                    kv.Add(new KeyValuePair<string, string>("appdata[method]", "deleteBasketPayment"));

                    kv.Add(new KeyValuePair<string, string>("cmd", "delete"));

            int i;
            // The count is taken once and reused by the result loops below.
            int count = basketItemCollection.Count;
            int c = 0;
            if (pcurritem != null)
            {
                    kv.Add(new KeyValuePair<string, string>("id[" + c.ToString() + "]", pcurritem.id.ToString()));
                    c++;
            }
            else
            {
                for (i = 0; i < count; i++)
                {
                    OperationItemClass oper = basketItemCollection[i];
                    if (oper.isOn)
                    {
                            kv.Add(new KeyValuePair<string, string>("id[" + c.ToString() + "]", oper.id.ToString()));
                            c++;
                    }
                }
            }
            if (c == 0) { return; }
            kv.Add(new KeyValuePair<string, string>("count", c.ToString()));
            var content = new FormUrlEncodedContent(kv);
            var vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", content);

            // A bare "[]" reply is blanked; the else branch below adds NoConnection only for
            // non-empty text, so this case ends without an error.
            if (vRawMessage == "[]")
            {
                vRawMessage = "";
            }

            vResult = "OK";
            int j = 0;
            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                // A top-level array is wrapped as an object with a "results" key, so the same
                // parse and lookup handle both a bare array and an object reply.
                if (vRawMessage.Substring(0,1) == "[")
                {
                    vRawMessage = "{\"results\":" + vRawMessage + "}";
                }
                JObject vInMs = JObject.Parse(vRawMessage);
                j = 0;
                JArray jsonResultsArray = null;
                string _id;
                string _clienterror;
                string _err;
                try
                {
                    jsonResultsArray = (JArray)vInMs["results"];
                    j = jsonResultsArray.Count;
                }
                catch
                {
                    jsonResultsArray = null;
                    j = 0;
                }

                for (i = 0; i < j; i++)
                {
                    JToken jsonResult = jsonResultsArray[i];
                    _err = (string)jsonResult["error"];
                    _id = (string)jsonResult["id"];
                    // An entry is reported as failed when neither its id nor its error is the
                    // empty string.
                    if (_id != "" & _err != "")
                    {
                        // For a bulk delete, each failed item's amount is added and the item is
                        // deselected, so the success pass below skips it. For example, if ids 7
                        // and 9 are selected and 9 fails, the report shows 9's amount and its
                        // message first, then 7's amount followed by the OK text.
                        if (pcurritem == null)
                        {
                            for (c = 0; c < count; c++)
                            {
                                OperationItemClass oper = basketItemCollection[c];
                                if (oper.id == _id)
                                {
                                    vClientError += LocalesClass.GetMessage("PaymentAmount") + " " + oper.amountpay + " ";
                                    basketItemCollection[c].isOn = false;
                                }
                            }
                        }
                            // The server's message and a line break are added for every failed
                            // entry, also when only pcurritem was deleted.
                            vClientError += (string)jsonResult["clienterror"] + "\n";

                    }
                }
                // Items still selected after the failure pass were not flagged by the reply; each
                // gets its amount and the OK text and is deselected. When pcurritem was given, the
                // collection is not touched.
                if (pcurritem == null)
                {
                    for (i = 0; i < count; i++)
                    {
                        OperationItemClass oper = basketItemCollection[i];
                        if (oper.isOn)
                        {
                            vClientError += LocalesClass.GetMessage("PaymentAmount") + " " + oper.amountpay + " " + LocalesClass.GetMessage("OK");
                            basketItemCollection[i].isOn = false;
                        }
                    }
                }

                vInMs = null;
            }
            else
            {
                if (vRawMessage != "")
                {
                    vInternalError = LocalesClass.GetMessage("NoConnection");
                }
            }
        }

        /// <summary>
        /// Asks for the number of basket payments, returned as text in vCountPayment, which stays
        /// "0" unless the reply is OK. Unlike the other calls, a non-OK reply sets no vClientError.
        /// </summary>
        public static void BasketCount(int vIsDevData, out string vResult, out string vClientError, out string vInternalError, out string vCountPayment)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountPayment = "0";

            string _devname = App.RootPg.DevName;
            string _devplatform = App.RootPg.DevPlatform;
            string _devos = App.RootPg.DevVersionOS;
            string _typeauth = App.RootPg.SkTypeAuth;
            // A vIsDevData of 0 sends the four device fields empty; any other value sends the
            // values read from App.RootPg.
            if (vIsDevData == 0)
            {
                _devname = "";
                _devplatform = "";
                _devos = "";
                _typeauth = "";
            }
            // The key "command" is used here instead of "cmd". "devos" carries the platform, and
            // "devosdata" carries the OS version.
            var kv = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                    new KeyValuePair<string, string>("appdata[method]", "getBasketCount"),

                    new KeyValuePair<string, string>("command", "bascount"),

                    new KeyValuePair<string, string>("devname", _devname),
                    new KeyValuePair<string, string>("devos", _devplatform),
                    new KeyValuePair<string, string>("devosdata", _devos),
                    new KeyValuePair<string, string>("devtypeauth", _typeauth)
                };

            var c = new FormUrlEncodedContent(kv);
            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;

            //let's send it
            Receiver iclReceiver = new Receiver();
            string vRawMessage = iclReceiver.SendAndReceiveDoc("POST", vAddress, "", c);

            if (CommUtilsClass.VerifyJSON(vRawMessage))
            {
                JObject vInMs = JObject.Parse(vRawMessage);
                vResult = (string)vInMs["result"];

                if (vResult == "OK")
                {
                    vCountPayment = (string)vInMs["count"];
                }

                vInMs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }

        }
    }
}
