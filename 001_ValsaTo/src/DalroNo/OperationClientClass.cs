/*
 * Wraps the server calls for card, account, payment, debt, registry and currency-exchange
 * operations. Each static method builds an application/x-www-form-urlencoded body, posts it to
 * ConfigClass.ServerAddress with ConfigClass.ticket appended as the id value, and gets the reply
 * text back from Receiver.SendAndReceiveDoc before parsing it with Newtonsoft.Json. Every reply is
 * read the same way: a "result" of "OK" carries data, any other value comes with a "clienterror"
 * text, and a reply that fails CommUtilsClass.VerifyJSON becomes the localized NoConnection
 * message. List loaders clear and refill a caller's ObservableCollection<OperationItemClass>,
 * putting each reply's fields into its properties under whatever names fit. The isOn flags the UI
 * sets on those items later pick the entries that the batch calls send back. Apart from those
 * collections, the only state the methods touch is the client address read and written through
 * ValsaTo.App.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalroNo
{
    /// <summary>
    /// Holds only static methods, so it is never instantiated. Every method reports through out
    /// parameters rather than a return value: vResult "OK" means success, a non-empty vClientError
    /// holds the server's own text, and a non-empty vInternalError means the reply could not be
    /// read.
    /// </summary>
    internal class OperationClientClass
    {
        /// <summary>
        /// Loads the current operations for one account and card pair into operationItemCollection
        /// and sets vCountOper to the number of "opers" entries. The collection is cleared only
        /// after an OK reply, so on a server refusal or a failed connection the list the caller
        /// already shows is kept.
        /// </summary>
        public static void OperationLoad(ObservableCollection<OperationItemClass> operationItemCollection, string vAccount, string vCard, out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            // Every out value starts empty, and the count starts at zero, so every exit path
            // leaves defined values. vResult stays "" when no reply could be parsed, which lets
            // callers tell a lost connection from a refusal by the server.
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            // The controller and method pair routes the request on the server. The account number
            // and card id are sent as given, so an empty string goes out as an empty field rather
            // than being omitted.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                                   new KeyValuePair<string, string>("appdata[method]", "getCurrentOperationData"),
                                   new KeyValuePair<string, string>("accountnum", vAccount),
                                   new KeyValuePair<string, string>("cardid", vCard)
                                  }); // application/x-www-form-urlencoded' request body
            // The concatenation adds no separator of its own, so any "?" or "&" that makes id= a
            // valid query parameter must already end ServerAddress.
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            // The POST happens inside SendAndReceiveDoc, which hands back the reply as a string.
            // This method goes on only after that call returns.
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // The reply is accepted when VerifyJSON passes and its first "{" sits at index 0, 1 or
            // 2. A reply whose first brace appears at index 3 or later is treated like a failed
            // connection.
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                // The result is compared as exact, case-sensitive text. Any value other than "OK",
                // including a missing key, sends control to the clienterror branch.
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    // A missing "opers" key, or a value that is not an array, lands in the catch
                    // and becomes an empty list instead of an exception. An OK reply without
                    // operations therefore still clears the collection below.
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    // From here the collection is rebuilt in server order, and each item's
                    // _currnumber equals its index in the reply.
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // dstinfo is pipe-delimited text. An optional "||" splits off a leading
                        // part, and single "|" separators divide the rest into display lines.
                        string _destinationext = (string)j["dstinfo"];
                        string _destination = "";
                        // Worked example for "A||B|C": p is 1, so _destination becomes "A" and
                        // _destinationext becomes "B|C" (Substring from p + 2 with length Length -
                        // p - 2). A "||" at index 0 is ignored, because the test is p > 0.
                        int p = _destinationext.IndexOf("||");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p);
                            _destinationext = _destinationext.Substring(p + 2, _destinationext.Length - p - 2);
                        }
                        // The first segment of the remainder is placed before the earlier prefix.
                        // Continuing the example, "B|C" turns _destination into "B\nA". Without
                        // any "||", the prefix is empty and "B|C" gives "B\n".
                        p = _destinationext.IndexOf("|");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p) + "\n" + _destination;
                        }
                        // All remaining pipes become line breaks, so "B|C" shows as "B\nC". The
                        // first segment therefore appears in both destination and destinationext.
                        _destinationext = _destinationext.Replace("|", "\n");
                        // Amount and fee are read as whole numbers of hundredths: StrToNumber's
                        // result is cast to long and divided by 100d. So "123456" becomes 1234.56
                        // and prints as "1,234.56" under the custom pattern, with group and
                        // decimal marks taken from the current culture, and "5" prints as "0.05".
                        // The raw strings are kept beside the formatted ones, and isOn starts
                        // false so nothing is preselected.
                        operationItemCollection.Add(
                            new OperationItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    serviceid = (string)j["sid"],
                                    elementserviceid = (string)j["eid"],
                                    dateplat = (string)j["date"] + " " + (string)j["time"],
                                    nameplat = (string)j["srcnumber"] + " " + (string)j["srcname"],
                                    nameplatext = (string)j["dstextinfo"],
                                    destinationext = _destinationext,
                                    destination = _destination,
                                    currency = (string)j["currency"],
                                    amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amount"]) / 100d))),
                                    amountpaystr = (string)j["amount"],
                                    amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["fee"]) / 100d))),
                                    amountpayfeestr = (string)j["fee"],
                                    status = (string)j["statcode"],
                                    statustext = (string)j["stattext"],
                                    typename = (string)j["typepaymentname"],
                                    identpayer = (string)j["identpayer"],
                                    isOn = false
                                });
                    }
                }
                else
                {
                    // On a non-OK result the server's clienterror text is passed through
                    // unchanged. The collection keeps its old contents and vCountOper stays 0.
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                // A reply that fails the checks above becomes the localized NoConnection text.
                // vResult remains "" on this path.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Same flow and item mapping as OperationLoad, but for a period. vDateStart and
        /// vDateFinish go out as d1 and d2 in whatever text format the caller supplies, and the
        /// "opers" list of the reply replaces the collection's contents.
        /// </summary>
        public static void OperationArchiveLoad(ObservableCollection<OperationItemClass> operationItemCollection, string vAccount, string vCard, 
                                                string vDateStart, string vDateFinish,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            // Besides the routing pair, this body carries command "arcops", the same command value
            // that OperationCurrencyExchangeLoad sends to a different server method.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                                   new KeyValuePair<string, string>("appdata[method]", "getArchiveOperationData"),
                                   new KeyValuePair<string, string>("command", "arcops"),
                                   new KeyValuePair<string, string>("accountnum", vAccount),
                                   new KeyValuePair<string, string>("cardid", vCard),
                                   new KeyValuePair<string, string>("d1", vDateStart),
                                   new KeyValuePair<string, string>("d2", vDateFinish)
                                  }); // application/x-www-form-urlencoded' request body
            // The endpoint is identical for every call in this class; only the form fields choose
            // what the server does.
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // Same acceptance test as the current-operations loader: readable JSON whose first
            // brace lies within the first three characters.
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        string _destinationext = (string)j["dstinfo"];
                        string _destination = "";
                        // Example without a double pipe: for "Shop|Order 5", p is -1 and the
                        // prefix stays empty. The next step then makes destination "Shop\n" and
                        // destinationext "Shop\nOrder 5".
                        int p = _destinationext.IndexOf("||");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p);
                            _destinationext = _destinationext.Substring(p + 2, _destinationext.Length - p - 2);
                        }
                        p = _destinationext.IndexOf("|");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p) + "\n" + _destination;
                        }
                        _destinationext = _destinationext.Replace("|", "\n");
                        // sid and eid map to serviceid and elementserviceid exactly as in
                        // OperationLoad, so current and archive loads produce items with the same
                        // set of filled properties.
                        operationItemCollection.Add(
                            new OperationItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    serviceid = (string)j["sid"],
                                    elementserviceid = (string)j["eid"],
                                    dateplat = (string)j["date"] + " " + (string)j["time"],
                                    nameplat = (string)j["srcnumber"] + " " + (string)j["srcname"],
                                    nameplatext = (string)j["dstextinfo"],
                                    destinationext = _destinationext,
                                    destination = _destination,
                                    currency = (string)j["currency"],
                                    amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amount"]) / 100d))),
                                    amountpaystr = (string)j["amount"],
                                    amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["fee"]) / 100d))),
                                    amountpayfeestr = (string)j["fee"],
                                    status = (string)j["statcode"],
                                    statustext = (string)j["stattext"],
                                    typename = (string)j["typepaymentname"],
                                    identpayer = (string)j["identpayer"],
                                    isOn = false
                                });
                    }
                }
                else
                {
                    // The server's refusal text is the only output on this path. The collection
                    // and vCountOper keep their prior state and reset value.
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }



        /// <summary>
        /// Loads the client's requests of type vTypeId between two dates, using the ClientOperation
        /// controller rather than ClientOperationMB. Request fields are stored in operation
        /// properties: the request type id goes into destination, the request name into nameplat,
        /// the request info into nameplatext and the print type into destinationext.
        /// </summary>
        public static void OperationRequestAllLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                string vDateStart, string vDateFinish, string vTypeId,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            // datestart, datefinish and typeid are sent exactly as given. Date formatting is left
            // entirely to the caller.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                                   new KeyValuePair<string, string>("appdata[method]", "getClientRequestAllData"),
                                   new KeyValuePair<string, string>("command", "requestall"),
                                   new KeyValuePair<string, string>("datestart", vDateStart),
                                   new KeyValuePair<string, string>("datefinish", vDateFinish),
                                   new KeyValuePair<string, string>("typeid", vTypeId)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The request list also arrives under "opers". A missing or non-array
                        // value leaves zero items after the clear.
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // reqinfo is not split like dstinfo; every "|" simply becomes a line
                        // break, so "a|b|c" shows as three lines in nameplatext.
                        string _destinationext = (string)j["reqinfo"];
                        _destinationext = _destinationext.Replace("|", "\n");
                        // Requests carry no money, so all four amount properties get the literal
                        // "0" (not the formatted "0.00"). None of them is left unset.
                        operationItemCollection.Add(
                            new OperationItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    destination = (string)j["typerequestid"],
                                    dateplat = (string)j["reqdate"] + " " + (string)j["reqtime"],
                                    nameplat = (string)j["reqname"],
                                    nameplatext = _destinationext,
                                                                     
                                    status = (string)j["statcode"],
                                    statustext = (string)j["stattext"],
                                    destinationext = (string)j["typeprn"],
                                    amountpay = "0",
                                    amountpaystr = "0",
                                    amountpayfee = "0",
                                    amountpayfeestr = "0",
                                    isOn = false
                                });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// First step of the registry flow. It loads registry summaries for the period, one item
        /// per "opers" entry, with regid in id, opcount in countoper and the amount formatted from
        /// hundredths. Items the user ticks (isOn) in this collection are what OperationExecReeLoad
        /// sends back.
        /// </summary>
        public static void OperationStartReeLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                string vDateStart, string vDateFinish,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            // Method registryArchiveData with command "whatipay" selects the registry summaries.
            // d1 and d2 bound the period in the same way as in the archive loader.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"),
                                   new KeyValuePair<string, string>("appdata[method]", "registryArchiveData"),
                                   new KeyValuePair<string, string>("command", "whatipay"),
                                   new KeyValuePair<string, string>("d1", vDateStart),
                                   new KeyValuePair<string, string>("d2", vDateFinish)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            // The reply is read synchronously, like every other call here, and checked with both
            // VerifyJSON and the brace-position test.
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // Only id, nameplat, countoper and the amount pair are set; other
                        // properties keep OperationItemClass defaults. isOn false means nothing is
                        // selected until the user ticks an item.
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)j["regid"],
                                nameplat = (string)j["dstinfo"],
                                countoper = (string)j["opcount"],
                                amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amount"]) / 100d))),
                                amountpaystr = (string)j["amount"],
                                isOn = false
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Second step of the registry flow. It takes the ticked entries of
        /// operationReeStartItemCollection, requests the operations behind them for the same
        /// period, and fills operationReeItemCollection with the result. Unlike the other loaders,
        /// the result collection is emptied even when nothing is ticked or the request fails.
        /// </summary>
        public static void OperationExecReeLoad(ObservableCollection<OperationItemClass> operationReeStartItemCollection,
                                                ObservableCollection<OperationItemClass> operationReeItemCollection, 
                                                string vDateStart, string vDateFinish,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOperRee)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOperRee = 0;
            // The body is built as a growing list because the number of id fields depends on the
            // selection.
            List<KeyValuePair<string, string>> vq2 = new List<KeyValuePair<string, string>>();
            vq2.Add( new KeyValuePair<string, string>("appdata[controller]", "ClientOperationMB"));
            vq2.Add(new KeyValuePair<string, string>("appdata[method]", "viewRegistryData"));
            vq2.Add(new KeyValuePair<string, string>("cmd", "regsview"));
            vq2.Add(new KeyValuePair<string, string>("d1", vDateStart));
            vq2.Add(new KeyValuePair<string, string>("d2", vDateFinish));
            // The collection is cleared before the selection check. With no ticked entries the
            // method therefore returns with an empty result list, vResult "" and no error text.
            operationReeItemCollection.Clear();
            int countstart = operationReeStartItemCollection.Count;
            int iRecRee = 0;
            // Selected ids are numbered densely from zero, whatever their position in the start
            // list: ticking items 0 and 3 sends id[0] and id[1] followed by count 2.
            for (int i = 0; i < countstart; i++)
            {
                OperationItemClass j = operationReeStartItemCollection[i];
                if (j.isOn)
                {
                    vq2.Add(new KeyValuePair<string, string>("id[" + iRecRee.ToString() + "]", j.id.ToString()));
                    iRecRee++;
                }
            }
            // Returning here sends no request at all, and both error strings stay empty.
            if (iRecRee == 0) { return; }
           
            // count equals the number of id[n] fields added above and is appended after them.
            // FormUrlEncodedContent keeps list order, so count is the last field of the body.
            vq2.Add(new KeyValuePair<string, string>("count", iRecRee.ToString()));
            var q2 = new FormUrlEncodedContent(vq2); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // The reply is accepted under the same two conditions as the registry summary load.
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOperRee = count;
                    operationReeItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        string _destinationext = (string)j["dstinfo"];
                        string _destination = "";
                        // Same dstinfo split as in the other loaders. For instance "X||Y" yields
                        // destination "X" and destinationext "Y", since the remainder contains no
                        // further pipe.
                        int p = _destinationext.IndexOf("||");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p);
                            _destinationext = _destinationext.Substring(p + 2, _destinationext.Length - p - 2);
                        }
                        p = _destinationext.IndexOf("|");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p) + "\n" + _destination;
                        }
                        _destinationext = _destinationext.Replace("|", "\n");
                        // Registry operation items leave serviceid and elementserviceid unset,
                        // unlike the current and archive loaders.
                        operationReeItemCollection.Add(
                            new OperationItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    dateplat = (string)j["date"] + " " + (string)j["time"],
                                    nameplat = (string)j["srcnumber"] + " " + (string)j["srcname"],
                                    nameplatext = (string)j["dstextinfo"],
                                    destinationext = _destinationext,
                                    destination = _destination,
                                    currency = (string)j["currency"],
                                    amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amount"]) / 100d))),
                                    amountpaystr = (string)j["amount"],
                                    amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["fee"]) / 100d))),
                                    amountpayfeestr = (string)j["fee"],
                                    status = (string)j["statcode"],
                                    statustext = (string)j["stattext"],
                                    typename = (string)j["typepaymentname"],
                                    identpayer = (string)j["identpayer"],
                                    isOn = false
                                });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Loads the destination template list as id and name pairs into a SprItemClass collection.
        /// The collection is cleared before the request, so any failure leaves it empty. The reply
        /// only has to pass VerifyJSON; the brace-position test of the operation loaders is not
        /// applied here.
        /// </summary>
        public static void DestTransferLoad(ObservableCollection<SprItemClass> destItemCollection,
                                                out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            destItemCollection.Clear();
            // Only the routing pair is sent; the list does not depend on any parameter from the
            // caller.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "getDestTemplateListMB")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The list is stored under "destination" rather than "opers". A missing or
                        // non-array value leaves the collection empty, because it was already
                        // cleared above.
                        ja = (JArray)rs["destination"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // _currnumber records the position in the server's list. Each SprItemClass
                        // item carries only id and name here.
                        destItemCollection.Add(
                            new SprItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    name = (string)j["name"]
                                });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Asks the server to look up a receiver by account number, inn and iban, sending all three
        /// inputs whether empty or not. It returns the receiver's name, account, mfo, inn,
        /// destination and iban values through the six Out parameters.
        /// </summary>
        public static void execSearchRec(string vAccountRec, string vInnRec, string vIbanRec,
                                        out string vResult, out string vClientError, out string vInternalError, 
                                        out string vNameOut, out string vTransferOut, out string vMfoOut, out string vInnOut, out string vDestOut, out string vIbanOut)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vNameOut = "";
            vTransferOut = "";
            vMfoOut = ""; 
            vInnOut = "";
            vDestOut = "";
            vIbanOut = "";
            // Routed to the Payment controller's searchReceiver method; the three search values
            // travel as accountrec, innrec and ibanrec.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "searchReceiver"),
                                   new KeyValuePair<string, string>("accountrec", vAccountRec),
                                   new KeyValuePair<string, string>("innrec", vInnRec),
                                   new KeyValuePair<string, string>("ibanrec", vIbanRec)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // Only VerifyJSON guards this parse. There is no brace-position test, so any reply it
            // accepts goes straight to JObject.Parse.
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    // On OK all six outputs are copied from the top level of the reply. A key
                    // absent from the reply comes back as null rather than "", since Newtonsoft
                    // converts a missing token to a null string.
                    vNameOut = (string)rs["namerec"];
                    vTransferOut = (string)rs["accountrec"];
                    vMfoOut = (string)rs["mforec"];
                    vInnOut = (string)rs["innrec"];
                    vDestOut = (string)rs["destination"];
                    vIbanOut = (string)rs["ibanrec"];
                }
                else
                {
                    // On refusal the six receiver outputs stay "" and only vClientError is set.
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Asks the server for the fee on a payment of vAmount from a source described by type, id
        /// and number, and returns it as text in vFee. vCurrency is sent twice, as src[ccy] and as
        /// pay[currency], so this call always prices the payment in the source's own currency.
        /// vSession is passed through as the session field.
        /// </summary>
        public static void getFeeTransfer(string vSession, string vTypeSource, string vIdSource, string vNumberSource, string vCurrency, string vAmount,
                                        out string vResult, out string vClientError, out string vInternalError, out string vFee)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vFee = "";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "feePayment"),
                                   new KeyValuePair<string, string>("cmd", "fee"),
                                   new KeyValuePair<string, string>("session", vSession),
                                   new KeyValuePair<string, string>("src[type]", vTypeSource),
                                   new KeyValuePair<string, string>("src[id]", vIdSource),
                                   new KeyValuePair<string, string>("src[number]", vNumberSource),
                                   new KeyValuePair<string, string>("src[ccy]", vCurrency),
                                   new KeyValuePair<string, string>("pay[amount]", vAmount),
                                   new KeyValuePair<string, string>("pay[currency]", vCurrency),
                                  }); // application/x-www-form-urlencoded' request body
            // Same endpoint as every other call here; the Payment controller's feePayment method
            // with cmd "fee" selects the fee calculation.
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    vFee = (string)rs["fee"];
                    // An OK reply with an empty fee is turned into a failure: vResult becomes
                    // "ERROR" and the localized TransferNotFee text fills vClientError. A caller
                    // that only tests for "OK" therefore never goes ahead with a blank fee.
                    if(vFee=="")
                    {
                        vResult = "ERROR";
                        vClientError = LocalesClass.GetMessage("TransferNotFee");
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Asks the server to build a payment template from operation vId and, for transfer-type
        /// operations, returns the template's fields through the vtmp outputs. It reads the locally
        /// stored client address first and, when none is stored, adopts the address id the template
        /// carries.
        /// </summary>
        public static void TemplateOperationLoad(string vId, 
                                        out string vResult, out string vClientError, out string vInternalError,
                                        out string vtmpAmount, out string vtmpSrcCurrency, out string vtmpDstType, 
                                        out string vtmpDstCurrency, out string vtmpDstNumber, out string vtmpDstMfo,
                                        out string vtmpDstInn, out string vtmpDstName, out string vtmpDestination, 
                                        out string vtmpIban, out string vTypeTransfer)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vTypeTransfer = "";
            vtmpAmount = "";
            vtmpSrcCurrency = "";
            vtmpDstType = "";
            vtmpDstCurrency = "";
            vtmpDstNumber = "";
            vtmpDstMfo = "";
            vtmpDstInn = ""; 
            vtmpDstName = "";
            vtmpDestination = "";
            vtmpIban = "";
            string vResAddress, vAddress;
            vResAddress = ""; vAddress = "";
            // The stored address is read before the request so it can be compared after the reply.
            // vAddress is overwritten later from the template.
            ValsaTo.App.GetClientAddress(out vResAddress, out vAddress);
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "createPayTemplate"),
                                   new KeyValuePair<string, string>("opid", vId),
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    // templatedata is taken before paymenttype is checked, but it is only read
                    // when the type test below passes.
                    JToken j = (JToken)rs["templatedata"];
                    try
                    { vTypeTransfer = (string)rs["paymenttype"]; }
                    catch { }
                    // Template fields are filled only for a non-empty type other than "payment".
                    // For "payment", all vtmp outputs stay "" and the caller receives only
                    // vTypeTransfer.
                    if (vTypeTransfer != "" & vTypeTransfer != "payment")
                    {
                        vtmpDstType = (string)j["type"];
                        vtmpAmount = (string)j["amount"];
                        vtmpSrcCurrency = (string)j["srccurrency"];
                        vtmpDstCurrency = (string)j["dstcurrency"];
                        vtmpDstNumber = (string)j["number"];
                        vtmpDstMfo = (string)j["bank"];
                        vtmpDstInn = (string)j["code"];
                        vtmpDstName = (string)j["name"];
                        vtmpDestination = (string)j["destination"];
                        vtmpIban = (string)j["iban"];
                        vAddress = (string)j["addressid"];
                        // & binds tighter than &&, so the condition reads: no stored address, and
                        // the template's addressid is neither "" nor null. Only then is the
                        // template address saved through SetClientAddress with an empty second
                        // argument, so an address the client already has is never replaced.
                        if (vResAddress == "" && vAddress != "" & vAddress != null)
                        {
                            ValsaTo.App.SetClientAddress(vAddress, "");
                        }
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Loads operations for an account and card through the ClientOperation getArchiveData
        /// method with countopers fixed at "1000" and command "curops". Each "opers" entry is
        /// itself an array of positional objects, and there is no vCountOper output; the number of
        /// items is available only from the collection.
        /// </summary>
        public static void OperationLastLoad(ObservableCollection<OperationItemClass> operationItemCollection, string vAccount, string vCard,
                                                out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                                   new KeyValuePair<string, string>("appdata[method]", "getArchiveData"),
                                   new KeyValuePair<string, string>("command", "curops"),
                                   new KeyValuePair<string, string>("countopers", "1000"),
                                   new KeyValuePair<string, string>("acc", vAccount),
                                   new KeyValuePair<string, string>("crd", vCard)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // The reply is accepted only under both conditions, VerifyJSON and a first brace
            // within the first three characters.
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken ji = (JToken)ja[i];
                        // Positions are fixed: [0] holds id, date and time; [1] the source number
                        // and name; [2] the destination info; [3] currency, amount and fee; [4]
                        // the status code and text.
                        JToken j = (JToken)ji[0];
                        JToken j_cr = (JToken)ji[1];
                        JToken j_des = (JToken)ji[2];
                        JToken j_ord = (JToken)ji[3];
                        JToken j_sta = (JToken)ji[4];
                        // dstinfo comes from element [2] but is split exactly as elsewhere. For
                        // "P||Q|R", destination becomes "Q\nP" and destinationext becomes "Q\nR".
                        string _destinationext = (string)j_des["dstinfo"];
                        string _destination = "";
                        int p = _destinationext.IndexOf("||");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p);
                            _destinationext = _destinationext.Substring(p + 2, _destinationext.Length - p - 2);
                        }
                        p = _destinationext.IndexOf("|");
                        if (p > 0)
                        {
                            _destination = _destinationext.Substring(0, p) + "\n" + _destination;
                        }
                        _destinationext = _destinationext.Replace("|", "\n");
                        // Amount and fee come from element [3] and are divided by 100 as
                        // elsewhere, so "-2500" shows as "-25.00". serviceid, typename and
                        // identpayer are not set by this loader.
                        operationItemCollection.Add(
                            new OperationItemClass
                                {
                                    _currnumber = i,
                                    id = (string)j["id"],
                                    dateplat = (string)j["date"] + " " + (string)j["time"],
                                    nameplat = (string)j_cr["srcnumber"] + " " + (string)j_cr["srcname"],
                                    nameplatext = (string)j_des["dstextinfo"],
                                    destinationext = _destinationext,
                                    destination = _destination,
                                    currency = (string)j_ord["currency"],
                                    amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j_ord["amount"]) / 100d))),
                                    amountpaystr = (string)j_ord["amount"],
                                    amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j_ord["fee"]) / 100d))),
                                    amountpayfeestr = (string)j_ord["fee"],
                                    status = (string)j_sta["statcode"],
                                    statustext = (string)j_sta["stattext"],
                                    isOn = false
                                });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }



        /// <summary>
        /// Loads recent transactions through the ClientWidget controller, with countopers fixed at
        /// "20" and command "lasttrans". Each entry holds nested objects, and amounts are passed
        /// through as the server formats them rather than being divided by 100.
        /// </summary>
        public static void TransactionLastLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientWidget"),
                                   new KeyValuePair<string, string>("appdata[method]", "getTransWidgetData"),
                                   new KeyValuePair<string, string>("command", "lasttrans"),
                                   new KeyValuePair<string, string>("countopers", "20")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        ja = (JArray)rs["opers"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // Fields come from the nested objects: the date from account.date, the
                        // card number from card.number, the destination text from dst.dst, and
                        // currency and amount from pay.
                        JToken j_acc = (JToken)j["dst"];
                        JToken j_or = (JToken)j["pay"];
                        JToken j_cr = (JToken)j["card"];
                        JToken j_ac = (JToken)j["account"];
                        JToken j_sr = (JToken)j["src"];
                        // The colour defaults to the error colour from PrgConstants. The next line
                        // swaps in the ListIntoAdd_Text colour when the amount text has no minus
                        // sign, so "-150.00" keeps the error colour and "150.00" gets the other
                        // one. Any text without "-", including an empty one, counts as
                        // non-negative.
                        Color currentcolor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconError"));
                        if (((string)j_or["amount"]).IndexOf("-")<0) { currentcolor = Color.FromHex(PrgConstants.GetMessageSelect("ListIntoAdd_Text")); }
                        // id is the list index as text, since no server id is read for these
                        // entries. destination and destinationext both carry dst.dst, and both fee
                        // properties hold the formatted zero "0.00".
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = i.ToString(),
                                dateplat = (string)j_ac["date"],
                                nameplat = (string)j_cr["number"],
                                destinationext = (string)j_acc["dst"],
                                destination = (string)j_acc["dst"],
                                currency = (string)j_or["currency"],
                                amountpay = (string)j_or["amount"],
                                amountpaystr = (string)j_or["amount"],
                                amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (0)),
                                amountpayfeestr = string.Format("{0:###,###,###,###,##0.00}", (0)),
                                amountcolor = currentcolor,
                                isOn = false
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Requests a printable document for one operation through the PaymentBasket print method
        /// and returns the file name the server reports under "name". The single id is sent in the
        /// indexed form the batch calls use, id[0] followed by count 1, so the server sees a
        /// one-element selection.
        /// </summary>
        public static void printCurrentOperation(string vOperationId,
                                                out string vResult, out string vClientError, out string vInternalError, out string vFileName)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vFileName = "";
            int iRec = 0;
            List<KeyValuePair<string, string>> vq2 = new List<KeyValuePair<string, string>>() { 
                                   new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
                                   new KeyValuePair<string, string>("appdata[method]", "printBasketPayment"),
                                   new KeyValuePair<string, string>("cmd", "print"),
                                   new KeyValuePair<string, string>("id[" + iRec.ToString() + "]", vOperationId)
                                  };
            // iRec is incremented after id[0] is built, so count reports the number of ids
            // actually added, which is 1.
            iRec++;
            vq2.Add(new KeyValuePair<string, string>("count", iRec.ToString()));
            var q2 = new FormUrlEncodedContent(vq2); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    vFileName = (string)rs["name"];
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Loads the client's outstanding debts from "payments" into the collection, storing debt
        /// fields under operation names: dateplat holds the contract number behind a fixed prefix,
        /// timeplat the document date, nameplatext the debt name and nameplat the receiving
        /// account. DebtExec later sends exactly these properties back for the ticked items.
        /// </summary>
        public static void OperationDebtLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                                   new KeyValuePair<string, string>("appdata[method]", "getClientDebtData"),
                                   new KeyValuePair<string, string>("command", "debtlist")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The list key here is "payments". As in the other loaders, a missing or
                        // non-array value produces an empty list once the collection is cleared.
                        ja = (JArray)rs["payments"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // The prefix is stored inside dateplat, so the docnum[n] field DebtExec
                        // sends includes it too. The fee is formatted from the string "0" and its
                        // raw value is "0"; currency and currencyiso hold the two currency codes
                        // from the reply.
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)j["id"],
                                dateplat = "дог. " + (string)j["docnum"],
                                timeplat = (string)j["docdate"],
                                nameplatext = (string)j["debtname"],
                                currency = (string)j["currnbu"],
                                currencyiso = (string)j["curriso"],
                                nameplat = (string)j["accountrec"],
                                amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amount"]) / 100d))),
                                amountpaystr = (string)j["amount"],
                                amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber("0") / 100d))),
                                amountpayfeestr = "0",
                                isOn = false
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Pays the debts ticked (isOn) in operdebtItemCollection from the given card, account and
        /// currency. It then writes a line per selected debt into vClientError and unticks every
        /// selected item. vResult is set to "OK" once the request has been sent, even when the
        /// reply cannot be read, so the outcome of each debt must be read from the vClientError
        /// text.
        /// </summary>
        public static void DebtExec(ObservableCollection<OperationItemClass> operdebtItemCollection,
                                    string vCardId, string vAccount, string vCurrency, string vDevice,
                                    out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            List<KeyValuePair<string, string>> vq2 = new List<KeyValuePair<string, string>>();
            vq2.Add(new KeyValuePair<string, string>("appdata[controller]", "Payment"));
            vq2.Add(new KeyValuePair<string, string>("appdata[method]", "registerPaymentDebt"));
            vq2.Add(new KeyValuePair<string, string>("cmd", "debtpay"));
            vq2.Add(new KeyValuePair<string, string>("cardid", vCardId));
            vq2.Add(new KeyValuePair<string, string>("account", vAccount));
            vq2.Add(new KeyValuePair<string, string>("currency", vCurrency));
            vq2.Add(new KeyValuePair<string, string>("device", vDevice));
            int countoper = operdebtItemCollection.Count;
            int iRec = 0;
            // Each ticked debt adds six indexed fields under the same n, numbered densely. With
            // the second and third of three debts ticked, the body carries the id[0] to docdate[0]
            // set for one and the [1] set for the other, then count 2. amount uses the raw
            // hundredths string, not the formatted one.
            for (int i = 0; i < countoper; i++)
            {
                OperationItemClass j = operdebtItemCollection[i];
                if(j.isOn)
                {
                    vq2.Add(new KeyValuePair<string, string>("id[" + iRec.ToString() + "]", j.id.ToString()));
                    vq2.Add(new KeyValuePair<string, string>("amount[" + iRec.ToString() + "]", j.amountpaystr.ToString()));
                    vq2.Add(new KeyValuePair<string, string>("debtname[" + iRec.ToString() + "]", j.nameplatext.ToString()));
                    vq2.Add(new KeyValuePair<string, string>("accountdebt[" + iRec.ToString() + "]", j.nameplat.ToString()));
                    vq2.Add(new KeyValuePair<string, string>("docnum[" + iRec.ToString() + "]", j.dateplat.ToString()));
                    vq2.Add(new KeyValuePair<string, string>("docdate[" + iRec.ToString() + "]", j.timeplat.ToString()));
                    iRec++;
                }

            }
            // With nothing ticked no request is sent and vResult stays "", which sets this case
            // apart from the "OK" assigned after a send.
            if (iRec==0) { return; }
            vq2.Add(new KeyValuePair<string, string>("count", iRec.ToString()));
            var q2 = new FormUrlEncodedContent(vq2); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // An empty array reply is blanked. If the blank then fails VerifyJSON, the final
            // branch skips the NoConnection message, and the call ends with vResult "OK" and no
            // texts.
            if (ss == "[]") { ss = ""; }
            vResult = "OK";
            if (CommUtilsClass.VerifyJSON(ss))
            {
                // A reply that is a bare array is wrapped as an object so JObject.Parse can read
                // it. For example, [{"id":"7","error":"1"}] becomes
                // {"results":[{"id":"7","error":"1"}]}.
                if (ss.Substring(0, 1) == "[")
                {
                    ss = "{\"results\":" + ss + "}";
                }
                var rs = JObject.Parse(ss);
                int count = 0;
                JArray ja = null;
                try
                {
                    ja = (JArray)rs["results"];
                    count = ja.Count;
                }
                catch { count = 0; ja = null; }
                // An entry with both id and error non-empty reports a failure. Each debt whose id
                // matches gets a PaymentAmount line with its formatted amount and is unticked,
                // then the entry's clienterror text and a separator line are appended.
                for (int i = 0; i < count; i++)
                {
                    JToken j = (JToken)ja[i];
                    string nn = (string)j["error"];
                    string id = (string)j["id"];
                    if (id!="" & nn!="")
                    {
                        for (int k = 0; k < countoper; k++)
                        {
                            OperationItemClass j2 = operdebtItemCollection[k];
                            if (j2.id == id)
                            {
                                // Matching compares the id text exactly. A debt whose id appears
                                // in several failure entries gets a line for each of them.
                                vClientError = vClientError + LocalesClass.GetMessage("PaymentAmount") + " " + j2.amountpay + " ";
                                operdebtItemCollection[k].isOn = false;
                            }
                        }
                        vClientError = vClientError +  (string)j["clienterror"] + "\n____________________\n";
                    }
                }
                // Whatever is still ticked was not reported as failed, so it is reported with the
                // localized OK text and unticked; after this loop no item is selected. For ticked
                // debts of 10.00 and 20.00 where the reply flags only the first, vClientError
                // holds the 10.00 line with its error, then the 20.00 line marked OK.
                for (int i = 0; i < countoper; i++)
                {
                    OperationItemClass j = operdebtItemCollection[i];
                    if(j.isOn)
                    {
                        vClientError = vClientError + LocalesClass.GetMessage("PaymentAmount") + " " + j.amountpay + " " + LocalesClass.GetMessage("OK") + "\n____________________\n";
                        operdebtItemCollection[i].isOn = false;
                    }

                }
                rs = null;
            }
            else
            {
                // Only a non-empty unreadable reply counts as a lost connection; vResult keeps the
                // "OK" assigned above either way.
                if (ss != "") { vInternalError = LocalesClass.GetMessage("NoConnection"); }
            }
        }


        /// <summary>
        /// Loads currency-exchange requests for a period from "currexchange". The fee properties
        /// are reused for the received side: amountpay and amountpaystr hold the amount sent, and
        /// amountpayfee and amountpayfeestr the amount received, each formatted from hundredths.
        /// destination carries the rate text, and the four currency properties hold both sides'
        /// codes.
        /// </summary>
        public static void OperationCurrencyExchangeLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                string vDateStart, string vDateFinish,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "getRequestCurrencyExchangeData"),
                                   new KeyValuePair<string, string>("command", "arcops"),
                                   new KeyValuePair<string, string>("d1", vDateStart),
                                   new KeyValuePair<string, string>("d2", vDateFinish)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The list key is "currexchange". A missing or non-array value leaves the
                        // collection empty after the clear.
                        ja = (JArray)rs["currexchange"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // Status keys differ from those in the operation loaders (statuscode and
                        // statusname instead of statcode and stattext) but land in the same status
                        // and statustext properties. destinationext is explicitly set to "".
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)j["id"],
                                dateplat = (string)j["date"] + " " + (string)j["time"],
                                nameplat = (string)j["srcnumber"] + " " + (string)j["srcname"],
                                nameplatext = (string)j["dstnumber"] + " " + (string)j["dstname"],
                                destinationext = "",
                                destination = (string)j["rate"],
                                currency = (string)j["srccurrency"],
                                currencyiso = (string)j["srccurrencyiso"],
                                currencyrec = (string)j["dstcurrency"],
                                currencyreciso = (string)j["dstcurrencyiso"],
                                amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amountsend"]) / 100d))),
                                amountpaystr = (string)j["amountsend"],
                                amountpayfee = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amountrec"]) / 100d))),
                                amountpayfeestr = (string)j["amountrec"],
                                status = (string)j["statuscode"],
                                statustext = (string)j["statusname"],
                                isOn = false
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Asks for an exchange quote between a source and a destination card or account, and
        /// returns the server's send amount, receive amount, fee and rate as text. The amounts and
        /// the rate match the values OperationCurrencyExec takes as vAmountSend, vAmountRec and
        /// vRate.
        /// </summary>
        public static void OperationCurrencyRateLoad(string vTypeSend, string vIdSend, string vNumberSend, string vTypeRec, string vIdRec, string vNumberRec,
                                                     string vAmountSend, string vCurrencySend, string vCurrencyRec, string vAmountCurrency,
                                                     out string vResult, out string vClientError, out string vInternalError, out string vAmountSendIn, 
                                                     out string vAmountRec, out string vAmountFee, out string vRate)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vAmountSendIn = "";
            vAmountRec = "";
            vAmountFee = "";
            vRate = "";
            // vAmountSend travels as amount and vAmountCurrency as currencyamount. The src and dst
            // fields carry the two currencies themselves, next to each side's type, id and number.
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "getCurrencyExchangeRateNew"),
                                   new KeyValuePair<string, string>("command", "cuexrate"),
                                   new KeyValuePair<string, string>("amount", vAmountSend),
                                   new KeyValuePair<string, string>("currencyamount", vAmountCurrency),
                                   new KeyValuePair<string, string>("srctype", vTypeSend),
                                   new KeyValuePair<string, string>("srcid", vIdSend),
                                   new KeyValuePair<string, string>("srcnumber", vNumberSend),
                                   new KeyValuePair<string, string>("src", vCurrencySend),
                                   new KeyValuePair<string, string>("dsttype", vTypeRec),
                                   new KeyValuePair<string, string>("dstid", vIdRec),
                                   new KeyValuePair<string, string>("dstnumber", vNumberRec),
                                   new KeyValuePair<string, string>("dst", vCurrencyRec)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    vAmountSendIn = (string)rs["amountsend"];
                    vAmountRec = (string)rs["amountrec"];
                    vAmountFee = (string)rs["amountfee"];
                    vRate = (string)rs["rate"];
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Registers a currency exchange with the given sides, amounts and rate, and returns the
        /// server's request id in vIdReq plus its notsms flag. versionsms is always sent as "1".
        /// The returned id is the reqid that OperationCurrencyApprove sends together with the code
        /// it posts as otp.
        /// </summary>
        public static void OperationCurrencyExec(string vTypeSend, string vIdSend, string vNumberSend, string vCurrencySend,  
            string vTypeRec, string vIdRec, string vNumberRec, string vCurrencyRec,
            string vAmountSend, string vAmountRec, string vRate,
            out string vResult, out string vClientError, out string vInternalError, out string vIdReq, out string vNotSms)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vIdReq = "";
            // vNotSms starts as "0", not "", and keeps that value on every path except an OK
            // reply, which overwrites it with notsms.
            vNotSms = "0";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "registerCurrencyExchange"),
                                   new KeyValuePair<string, string>("command", "cuexcreate"),
                                   new KeyValuePair<string, string>("srctype", vTypeSend),
                                   new KeyValuePair<string, string>("srcid", vIdSend),
                                   new KeyValuePair<string, string>("srcnumber", vNumberSend),
                                   new KeyValuePair<string, string>("srcccy", vCurrencySend),
                                   new KeyValuePair<string, string>("dsttype", vTypeRec),
                                   new KeyValuePair<string, string>("dstid", vIdRec),
                                   new KeyValuePair<string, string>("dstnumber", vNumberRec),
                                   new KeyValuePair<string, string>("dstccy", vCurrencyRec),
                                   new KeyValuePair<string, string>("amt", vAmountSend),
                                   new KeyValuePair<string, string>("amtrec", vAmountRec),
                                   new KeyValuePair<string, string>("rate", vRate),
                                   new KeyValuePair<string, string>("versionsms", "1")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // The currency calls apply the brace-position test as the list loaders do, while the
            // fee, search, template and transfer calls here rely on VerifyJSON alone.
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    // idrequest is only returned to the caller and is not kept anywhere in this
                    // class, so the caller must hold it for the approval call.
                    vIdReq = (string)rs["idrequest"];
                    vNotSms = (string)rs["notsms"];
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Confirms an exchange registered by OperationCurrencyExec: vIdReq is that call's returned
        /// id and vCode is posted as otp. Only the outcome is returned; no data is read from an OK
        /// reply.
        /// </summary>
        public static void OperationCurrencyApprove(string vIdReq, string vCode,
                                                    out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "approveCurrencyExchange"),
                                   new KeyValuePair<string, string>("command", "cuexapprove"),
                                   new KeyValuePair<string, string>("reqid", vIdReq),
                                   new KeyValuePair<string, string>("otp", vCode)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                // The test is inverted compared with the other methods because there is nothing to
                // read on success; only a non-OK result copies clienterror.
                if (vResult != "OK")
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Fetches the number, holder name and expiry text of card vId through the ClientCard
        /// controller. The three outputs stay "" unless the reply's result is OK.
        /// </summary>
        public static void OperationCardParam(string vId,
                                                out string vResult, out string vClientError, out string vInternalError, out string vCardNum, out string vCardHolder, out string vCardDateFinish)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCardNum = "";
            vCardHolder = "";
            vCardDateFinish = "";
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                                   new KeyValuePair<string, string>("appdata[method]", "ShowCardParam"),
                                   new KeyValuePair<string, string>("command", "cardparams"),
                                   new KeyValuePair<string, string>("cardid", vId)
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    vCardNum = (string)rs["cardnumber"];
                    vCardHolder = (string)rs["cardname"];
                    vCardDateFinish = (string)rs["expdate"];
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Loads the client's individual transfers from "trans", storing fields in properties whose
        /// names do not match their content. accountrec goes into statustext, innrec into
        /// currencyiso, mforec into currencyreciso and countfield into serviceid, and namelabel and
        /// message1 to message3 go into elementserviceid, schedule_id, datefinish and
        /// datenextstart. Code reading these items must use this mapping, not the property names.
        /// </summary>
        public static void IndividualTransLoad(ObservableCollection<OperationItemClass> operationItemCollection,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                                   new KeyValuePair<string, string>("appdata[method]", "getRequestIndividualTransfer"),
                                   new KeyValuePair<string, string>("command", "indtranslst")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The list key is "trans". A missing or non-array value leaves an empty
                        // collection after the clear.
                        ja = (JArray)rs["trans"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // The field triples map in order: fname1, fval1 and fph1 go to srctype,
                        // srcname and srcnumber; the second triple to schedule_date, schedule_dom
                        // and schedule_dow; the third to schedule_name, schedule_time and
                        // schedule_action. isOn and the amount properties are left at their
                        // defaults.
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)j["id"],
                                nameplat = (string)j["namerec"],
                                nameplatext = (string)j["ibanrec"],
                                destinationext = (string)j["icon"],
                                destination = (string)j["destination"],
                                statustext = (string)j["accountrec"],
                                currencyiso = (string)j["innrec"],
                                currencyreciso = (string)j["mforec"],
                                serviceid = (string)j["countfield"],
                                srctype = (string)j["fname1"],
                                srcname = (string)j["fval1"],
                                srcnumber = (string)j["fph1"],
                                schedule_date = (string)j["fname2"],
                                schedule_dom = (string)j["fval2"],
                                schedule_dow = (string)j["fph2"],
                                schedule_name = (string)j["fname3"],
                                schedule_time = (string)j["fval3"],
                                schedule_action = (string)j["fph3"],
                                elementserviceid = (string)j["namelabel"],
                                schedule_id = (string)j["message1"],
                                datefinish = (string)j["message2"],
                                datenextstart = (string)j["message3"]
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Loads the client's documents from the ClientSafe controller's "discover" list. typename
        /// goes to destination, the card and account names to nameplat and nameplatext, the
        /// document amount is formatted from hundredths, and the isprint value is kept in
        /// destinationext.
        /// </summary>
        public static void OperationDiscover(ObservableCollection<OperationItemClass> operationItemCollection,
                                                out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vCountOper = 0;
            var q2 = new FormUrlEncodedContent(new[]
                                  {
                                   new KeyValuePair<string, string>("appdata[controller]", "ClientSafe"),
                                   new KeyValuePair<string, string>("appdata[method]", "getClientDataDiscover"),
                                   new KeyValuePair<string, string>("command", "discoverlst")
                                  }); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss) & (ss.IndexOf("{") < 3))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    int count = 0;
                    JArray ja = null;
                    try
                    {
                        // The list key is "discover". A missing or non-array value yields zero
                        // items after the clear.
                        ja = (JArray)rs["discover"];
                        count = ja.Count;
                    }
                    catch { count = 0; ja = null; }
                    vCountOper = count;
                    operationItemCollection.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        JToken j = (JToken)ja[i];
                        // status is fixed at "100" for every item, whatever the document, and the
                        // fee pair is the literal "0"; none of these items takes a status from the
                        // server.
                        operationItemCollection.Add(
                            new OperationItemClass
                            {
                                _currnumber = i,
                                id = (string)j["id"],
                                destination = (string)j["typename"],
                                dateplat = (string)j["datedoc"] + " " + (string)j["timedoc"],
                                nameplat = (string)j["cardname"],
                                nameplatext = (string)j["accountname"],
                                amountpay = string.Format("{0:###,###,###,###,##0.00}", (((long)CommUtilsClass.StrToNumber((string)j["amountdoc"]) / 100d))),
                                amountpaystr = (string)j["amountdoc"],
                                destinationext = (string)j["isprint"],
                                status = "100",
                                amountpayfee = "0",
                                amountpayfeestr = "0",
                                isOn = false
                            });
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Builds a fee request for a transfer and returns the fee text, plus an info text for
        /// card-number and IBAN transfers. vTypeTransfer picks the recipient fields: "0" or "4"
        /// send the own card or account id according to vrTypeSource, "1" sends a card number, "2"
        /// an IBAN, and "3" full details with name and inn. Any other value sends no recipient
        /// fields.
        /// </summary>
        public static void GetTransferFeeData(string vDeviceId, string vTypeSource, string vIdSource, string vTypeTransfer, string vrTypeSource, string vrIdSource,
                string vNumberSource, string vrNumberSource, string vrCurrency, string vRecTransfer, string vCurrency, string vDest, string vMfoRec, string vNameRec, string vInnRec,
                string vIbanRec, string vCountryRec, string vAmount, string vAccountSelf,
                out string vResult, out string vClientError, out string vInternalError, out string vFee, out string vInfo)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vFee = "";
            vInfo = "";
            string vResAddress, vAddress;
            vResAddress = ""; vAddress = "";
            ValsaTo.App.GetClientAddress(out vResAddress, out vAddress);
            List<KeyValuePair<string, string>> vq2 = new List<KeyValuePair<string, string>>();
            vq2.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentMB"));
            vq2.Add(new KeyValuePair<string, string>("appdata[method]", "getTransferFee"));
            vq2.Add(new KeyValuePair<string, string>("deviceid", vDeviceId));
            vq2.Add(new KeyValuePair<string, string>("amount", vAmount));
            vq2.Add(new KeyValuePair<string, string>("accountself", vAccountSelf));
            // The source counts as a card only when vTypeSource is exactly "card". Any other
            // value, including "", sends vIdSource as accountid. Both fields are always present,
            // one of them empty.
            if (vTypeSource == "card")
            {
                vq2.Add(new KeyValuePair<string, string>("cardid", vIdSource));
                vq2.Add(new KeyValuePair<string, string>("accountid", ""));
            }
            else
            {
                vq2.Add(new KeyValuePair<string, string>("cardid", ""));
                vq2.Add(new KeyValuePair<string, string>("accountid", vIdSource));
            }
            // Each branch adds the same six recipient keys, empty where they do not apply. For
            // example, vTypeTransfer "2" sends cardidrec, accountidrec, cardrec, namerec and
            // innrec empty, and ibanrec set to vIbanRec.
            if (vTypeTransfer == "0" | vTypeTransfer=="4")
            {
                //на свою картку/свой рахунок
                if (vrTypeSource == "card")
                {
                    vq2.Add(new KeyValuePair<string, string>("cardidrec", vrIdSource));
                    vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                }
                else
                {
                    vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                    vq2.Add(new KeyValuePair<string, string>("accountidrec", vrIdSource));
                }
                vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                vq2.Add(new KeyValuePair<string, string>("ibanrec", ""));
                vq2.Add(new KeyValuePair<string, string>("namerec", ""));
                vq2.Add(new KeyValuePair<string, string>("innrec", ""));
            }
            else if (vTypeTransfer == "1" | vTypeTransfer == "2")
            {
                //номер картки/IBAN
                vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                if (vTypeTransfer == "1")
                {
                    vq2.Add(new KeyValuePair<string, string>("cardrec", vRecTransfer));
                    vq2.Add(new KeyValuePair<string, string>("ibanrec", ""));
                }
                else
                {
                    vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                    vq2.Add(new KeyValuePair<string, string>("ibanrec", vIbanRec));
                }
                vq2.Add(new KeyValuePair<string, string>("namerec", ""));
                vq2.Add(new KeyValuePair<string, string>("innrec", ""));
            }
            else if(vTypeTransfer=="3")
            {
                //реквизиты
                vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                vq2.Add(new KeyValuePair<string, string>("ibanrec", vIbanRec));
                vq2.Add(new KeyValuePair<string, string>("namerec", vNameRec));
                vq2.Add(new KeyValuePair<string, string>("innrec", vInnRec));
            }
            var q2 = new FormUrlEncodedContent(vq2); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            // Only VerifyJSON guards this parse, as in the other transfer calls.
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    vFee = (string)rs["fee"];
                    // info is read only for card-number and IBAN transfers ("1" or "2"); for other
                    // types vInfo stays "" even if the reply contains it.
                    if (vTypeTransfer == "1" | vTypeTransfer == "2")
                    {
                        try
                        {
                            vInfo = (string)rs["info"];
                        }
                        catch { vInfo = ""; }
                    }
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }


        /// <summary>
        /// Registers a transfer with the same source and recipient selection as GetTransferFeeData
        /// and returns the server's requestid in vId. It also sends the stored client address id, a
        /// destination text and, for detail transfers, a country. When vIsSchedule is 1 it adds a
        /// second source and the schedule settings; otherwise every schedule field is sent empty or
        /// "0".
        /// </summary>
        public static void CreateTransferPaymentData(string vDeviceId, string vTypeSource, string vIdSource, string vTypeTransfer, string vrTypeSource, string vrIdSource,
                        string vNumberSource, string vrNumberSource, string vrCurrency, string vRecTransfer, string vCurrency, string vDest, string vMfoRec, string vNameRec, string vInnRec,
                        string vIbanRec, string vCountryRec, string vAmount, string vAccountSelf, int vIsSchedule, string vElementschedule, string vNday, string vExecschedulenow,
                        string vDatefinishschedule, string vScheduleIdOld, string vExecschedulecredit, string v2DeviceId, string v2TypeSource, string v2IdSource,
                        string v2NumberSource, string v2Currency,
                    out string vResult, out string vClientError, out string vInternalError, out string vId)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";
            vId = "";
            string vResAddress, vAddress;
            vResAddress = ""; vAddress = "";
            // The address is read when the call runs rather than passed in, and only vResAddress
            // is sent, as addressid.
            ValsaTo.App.GetClientAddress(out vResAddress, out vAddress);
            List<KeyValuePair<string, string>> vq2 = new List<KeyValuePair<string, string>>();
            vq2.Add(new KeyValuePair<string, string>("appdata[controller]", "PaymentMB"));
            vq2.Add(new KeyValuePair<string, string>("appdata[method]", "createTransferPayment"));
            vq2.Add(new KeyValuePair<string, string>("deviceid", vDeviceId));
            vq2.Add(new KeyValuePair<string, string>("addressid", vResAddress));
            vq2.Add(new KeyValuePair<string, string>("amount", vAmount));
            vq2.Add(new KeyValuePair<string, string>("accountself", vAccountSelf));
            if (vTypeSource == "card")
            {
                vq2.Add(new KeyValuePair<string, string>("cardid", vIdSource));
                vq2.Add(new KeyValuePair<string, string>("accountid", ""));
            }
            else
            {
                vq2.Add(new KeyValuePair<string, string>("cardid", ""));
                vq2.Add(new KeyValuePair<string, string>("accountid", vIdSource));
            }
            // destination is sent in every recipient branch, while countryrec carries vCountryRec
            // only for detail transfers ("3") and is empty otherwise.
            if (vTypeTransfer == "0" | vTypeTransfer == "4")
            {
                //на свою картку/свой рахунок
                if (vrTypeSource == "card")
                {
                    vq2.Add(new KeyValuePair<string, string>("cardidrec", vrIdSource));
                    vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                }
                else
                {
                    vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                    vq2.Add(new KeyValuePair<string, string>("accountidrec", vrIdSource));
                }
                vq2.Add(new KeyValuePair<string, string>("ibanrec", vIbanRec));
                vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                vq2.Add(new KeyValuePair<string, string>("ibanrec", ""));
                vq2.Add(new KeyValuePair<string, string>("namerec", ""));
                vq2.Add(new KeyValuePair<string, string>("innrec", ""));
                vq2.Add(new KeyValuePair<string, string>("destination", vDest));
                vq2.Add(new KeyValuePair<string, string>("countryrec", ""));
            }
            else if (vTypeTransfer == "1" | vTypeTransfer == "2")
            {
                //номер картки/IBAN
                vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                if (vTypeTransfer == "1")
                {
                    vq2.Add(new KeyValuePair<string, string>("cardrec", vRecTransfer));
                    vq2.Add(new KeyValuePair<string, string>("ibanrec", ""));
                }
                else
                {
                    vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                    vq2.Add(new KeyValuePair<string, string>("ibanrec", vIbanRec));
                }
                vq2.Add(new KeyValuePair<string, string>("namerec", ""));
                vq2.Add(new KeyValuePair<string, string>("innrec", ""));
                vq2.Add(new KeyValuePair<string, string>("destination", vDest));
                vq2.Add(new KeyValuePair<string, string>("countryrec", ""));
            }
            else if (vTypeTransfer == "3")
            {
                //реквизиты
                vq2.Add(new KeyValuePair<string, string>("cardidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("accountidrec", ""));
                vq2.Add(new KeyValuePair<string, string>("cardrec", ""));
                vq2.Add(new KeyValuePair<string, string>("ibanrec", vIbanRec));
                vq2.Add(new KeyValuePair<string, string>("namerec", vNameRec));
                vq2.Add(new KeyValuePair<string, string>("innrec", vInnRec));
                vq2.Add(new KeyValuePair<string, string>("destination", vDest));
                vq2.Add(new KeyValuePair<string, string>("countryrec", vCountryRec));
            }
            // Only the value 1 turns scheduling on; 0 or any other number takes the else branch
            // and sends isschedule "0".
            if (vIsSchedule == 1)
            {
                // The second source is optional. A null or empty v2TypeSource sends all three
                // second-source fields empty, while "card" routes v2IdSource to cardid2 and any
                // other type routes it to accountid2, always together with v2DeviceId.
                if (v2TypeSource != null && v2TypeSource!="")
                {
                    if (v2TypeSource == "card")
                    {
                        vq2.Add(new KeyValuePair<string, string>("cardid2", v2IdSource));
                        vq2.Add(new KeyValuePair<string, string>("accountid2", ""));
                    }
                    else
                    {
                        vq2.Add(new KeyValuePair<string, string>("cardid2", ""));
                        vq2.Add(new KeyValuePair<string, string>("accountid2", v2IdSource));
                    }
                    vq2.Add(new KeyValuePair<string, string>("deviceid2", v2DeviceId));
                }
                else
                {
                    vq2.Add(new KeyValuePair<string, string>("cardid2", ""));
                    vq2.Add(new KeyValuePair<string, string>("accountid2", ""));
                    vq2.Add(new KeyValuePair<string, string>("deviceid2", ""));
                }
                // isschedule echoes vIsSchedule, which is 1 on this path. The remaining schedule
                // values go through as given, with vExecschedulecredit under schedulelimit and
                // vScheduleIdOld under scheduleold.
                vq2.Add(new KeyValuePair<string, string>("isschedule", vIsSchedule.ToString()));
                vq2.Add(new KeyValuePair<string, string>("elschedule", vElementschedule));
                vq2.Add(new KeyValuePair<string, string>("nday", vNday));
                vq2.Add(new KeyValuePair<string, string>("isschedulenow", vExecschedulenow));
                vq2.Add(new KeyValuePair<string, string>("datefinishschedule", vDatefinishschedule));
                vq2.Add(new KeyValuePair<string, string>("schedulelimit", vExecschedulecredit));
                vq2.Add(new KeyValuePair<string, string>("scheduleold", vScheduleIdOld));
            }
            else
            {
                // The schedule keys are still sent when scheduling is off, so the request always
                // has the same field set: isschedule and isschedulenow are "0" and the rest are
                // empty.
                vq2.Add(new KeyValuePair<string, string>("cardid2", ""));
                vq2.Add(new KeyValuePair<string, string>("accountid2", ""));
                vq2.Add(new KeyValuePair<string, string>("deviceid2", ""));
                vq2.Add(new KeyValuePair<string, string>("isschedule", "0"));
                vq2.Add(new KeyValuePair<string, string>("elschedule", ""));
                vq2.Add(new KeyValuePair<string, string>("nday", ""));
                vq2.Add(new KeyValuePair<string, string>("isschedulenow", "0"));
                vq2.Add(new KeyValuePair<string, string>("datefinishschedule", ""));
                vq2.Add(new KeyValuePair<string, string>("schedulelimit", ""));
                vq2.Add(new KeyValuePair<string, string>("scheduleold", ""));
            }



            var q2 = new FormUrlEncodedContent(vq2); // application/x-www-form-urlencoded' request body
            string q = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver r = new Receiver();
            string ss = r.SendAndReceiveDoc("POST", q, "", q2);
            if (CommUtilsClass.VerifyJSON(ss))
            {
                var rs = JObject.Parse(ss);
                vResult = (string)rs["result"];
                if (vResult == "OK")
                {
                    // requestid identifies the created transfer; no other value from an OK reply
                    // is read.
                    vId = (string)rs["requestid"];
                }
                else
                {
                    vClientError = (string)rs["clienterror"];
                }
                rs = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            }
        }
    }
}
