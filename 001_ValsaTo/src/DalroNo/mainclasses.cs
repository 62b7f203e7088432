/*
 * Loads a client's payment sources and reference requests from the server with form-encoded POSTs
 * and turns the JSON replies, parsed with Newtonsoft, into items in ObservableCollections that
 * Xamarin.Forms pages can bind to. Each loader clears the collection the caller passes in, sends
 * its request with the session ticket, and reports the outcome through three out strings: the
 * server's result, a client error when that result is not "OK", or an internal error when the
 * reply fails VerifyJSON. The last-used payment source lives in the shared LastPaymentSource.
 * LoadLastSource fills it from the server, SetLastSource overwrites it, and FindLastSource looks
 * it up by idsource in a collection that has already been loaded, so the collection and the last
 * source must both be loaded before that lookup.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalroNo;

namespace DalroNo
{
    /// <summary>
    /// Static helpers for payment sources: two loaders fill a caller-owned collection from the same
    /// server command, and the rest keep or locate the last-used source held in LastPaymentSource.
    /// </summary>
    public static class SourceItemClass
    {
        /// <summary>
        /// Fills the collection with sources of the given type. filterCurrency and filterType
        /// narrow the list; null for either means no filtering on that field, while an empty string
        /// keeps only sources whose field is empty.
        /// </summary>
        public static void DoInputSourceWithoutPicker(ObservableCollection<InputSourceItemClass> inputSourceItemCollection, string TypeSource, out string vResult, out string vClientError, out string vInternalError, string filterCurrency=null, string filterType=null)
        {
            // Every out starts empty, so callers can test each one against "" whichever branch
            // runs.
            vResult = ""; vClientError = ""; vInternalError = "";

            // The collection is cleared before the request, so a failed or non-OK call leaves it
            // empty rather than holding stale items.
            inputSourceItemCollection.Clear();

            var formContent1 = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "getPaymentSource"),
                new KeyValuePair<string, string>("cmd", "paysrclst"),
                new KeyValuePair<string, string>("typesource", TypeSource)
                });

            // No separator is added before "id=", so ServerAddress itself has to supply whatever
            // precedes the ticket parameter.
            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver Rec = new Receiver();

            string json = Rec.SendAndReceiveDoc("POST", vAddress, "", formContent1);
            // vIndex counts only the sources that pass the filters and becomes _currnumber, so
            // _currnumber matches the item's position in the freshly cleared collection.
            int vIndex = 0;
            if (CommUtilsClass.VerifyJSON(json) == true)
            {
                JObject parsedReply = JObject.Parse(json);
                vResult = (string)parsedReply["result"];
                if (vResult == "OK")
                {
                    int vCount = 0;
                    JArray parsedSources = null;
                    // A missing "sources" key yields a null token whose Count throws, and a
                    // non-array value fails the cast; in both cases the catch sets the count to
                    // zero and the loop adds nothing.
                    try
                    {
                        parsedSources = (JArray)parsedReply["sources"];
                        vCount = parsedSources.Count;
                    }
                    catch
                    {
                        vCount = 0;
                        parsedSources = null;
                    }
                    for (int mIndex = 0; mIndex < vCount; mIndex++)
                    {
                        JToken source = parsedSources[mIndex];
                        string vType = (string)source["typesource"];
                        string vNumber = (string)source["numbersource"];
                        // The image resource and its label are chosen from the number alone,
                        // whatever the source type is.
                        string vImageResource = CommUtilsClass.GetCardImageSource(vNumber);
                        string vNumberSourceView = (string)source["numbersource"];
                        // Card numbers are shown as four groups of four, so "1234567812345678"
                        // becomes "1234 5678 1234 5678" and any characters after the sixteenth are
                        // dropped. A shorter or null number makes Substring throw, and the catch
                        // keeps the raw value.
                        if (vType == "card")
                        {
                            try
                            {
                                vNumberSourceView = vNumberSourceView.Substring(0, 4) + " " + vNumberSourceView.Substring(4, 4) + " " + vNumberSourceView.Substring(8, 4) + " " + vNumberSourceView.Substring(12, 4);
                            }
                            catch
                            {
                                ;
                            }
                        }
                        if (filterCurrency==null || filterCurrency== (string)source["currency"])
                        {
                            if (filterType == null || filterType == vType)
                            {
                                // image receives mIndex, the position in the server's array, while
                                // _currnumber is the position in this collection, so the two
                                // differ once a filter skips a source. reststr treats rest as
                                // minor units: StrToNumber's value is cast to long, divided by
                                // 100.0 and formatted with group separators and two decimals under
                                // the current culture, so a value of 123456 shows as "1,234.56" in
                                // an English culture.
                                inputSourceItemCollection.Add(new InputSourceItemClass
                                {
                                    _currnumber = vIndex,
                                    image = mIndex.ToString(),
                                    typesource = (string)source["typesource"],
                                    idsource = (string)source["idsource"],
                                    numbersource = (string)source["numbersource"],
                                    fullnumbersource = (string)source["fullnumber"],
                                    numbersourcemask = vNumberSourceView,
                                    currency = (string)source["currency"],
                                    currencyiso = (string)source["currencyiso"],
                                    deviceid = (string)source["deviceid"],
                                    rest = (string)source["rest"],
                                    reststr = String.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)source["rest"]) / 100.0),
                                    namesource = (string)source["namesource"],
                                    namesourcefull = (string)source["namesourcefull"],
                                    imagesource = ImageSource.FromResource(vImageResource),
                                    imagelabel = CommUtilsClass.GetCardImageName(vNumber),
                                    isadditional = (string)source["isadditional"],
                                    namecard = (string)source["namecard"],
                                    dateexp = (string)source["dateexp"],
                                    iban = (string)source["iban"]
                                });

                                vIndex++;
                            }
                        }


                    }
                }
                else
                    vClientError = (string)parsedReply["clienterror"];

                parsedReply = null;
            }
            else
            {
                // When VerifyJSON rejects the reply, vResult stays "" and only the localized
                // "NoConnection" message is returned.
                vInternalError = LocalesClass.GetMessage("NoConnection");
            };
        }


        /// <summary>
        /// Uses the same request and item mapping as DoInputSourceWithoutPicker but filters only by
        /// currency. Here an empty FilterCurrency, not null, means all currencies, and a null
        /// filter keeps only sources that have no currency value.
        /// </summary>
        public static void DoInputSourceCurrency(ObservableCollection<InputSourceItemClass> inputSourceItemCollection, string TypeSource, String FilterCurrency, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";

            inputSourceItemCollection.Clear();

            var formContent1 = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("appdata[controller]", "Client"),
                new KeyValuePair<string, string>("appdata[method]", "getPaymentSource"),
                new KeyValuePair<string, string>("cmd", "paysrclst"),
                new KeyValuePair<string, string>("typesource", TypeSource)
                });

            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver Rec = new Receiver();

            string json = Rec.SendAndReceiveDoc("POST", vAddress, "", formContent1);
            int vCount = 0;
            if (CommUtilsClass.VerifyJSON(json) == true)
            {
                JObject parsedReply = JObject.Parse(json);
                vResult = (string)parsedReply["result"];
                if (vResult == "OK")
                {
                    vCount = 0;
                    JArray parsedSources = null;
                    try
                    {
                        parsedSources = (JArray)parsedReply["sources"];
                        vCount = parsedSources.Count;
                    }
                    catch
                    {
                        vCount = 0;
                        parsedSources = null;
                    }
                    // As in the loader above, vIndex advances only for sources that are added,
                    // keeping _currnumber equal to the collection position.
                    int vIndex = 0;
                    for (int mIndex = 0; mIndex < vCount; mIndex++)
                    {
                        JToken source = parsedSources[mIndex];
                        string vType = (string)source["typesource"];
                        string vNumber = (string)source["numbersource"];
                        string vImageResource = CommUtilsClass.GetCardImageSource(vNumber);
                        string vCurr = (string)source["currency"];

                        string vNumber1 = (string)source["numbersource"];
                        if (vType == "card")
                        {
                            try
                            {
                                vNumber1 = vNumber1.Substring(0, 4) + " " + vNumber1.Substring(4, 4) + " " + vNumber1.Substring(8, 4) + " " + vNumber1.Substring(12, 4);
                            }
                            catch
                            {
                                ;
                            }
                        }

                        // The single | evaluates both comparisons, which changes nothing here
                        // because neither has side effects. A source is added when its currency
                        // string equals FilterCurrency exactly, or for every source when the
                        // filter is "".
                        if ((vCurr == FilterCurrency)|(FilterCurrency==""))
                        {
                            inputSourceItemCollection.Add(new InputSourceItemClass
                            {
                                _currnumber = vIndex,
                                image = mIndex.ToString(),
                                typesource = (string)source["typesource"],
                                idsource = (string)source["idsource"],
                                numbersource = (string)source["numbersource"],
                                fullnumbersource = (string)source["fullnumber"],
                                numbersourcemask = vNumber1,
                                currency = (string)source["currency"],
                                currencyiso = (string)source["currencyiso"],
                                deviceid = (string)source["deviceid"],
                                rest = (string)source["rest"],
                                reststr = String.Format("{0:###,###,###,###,##0.00}", (long)CommUtilsClass.StrToNumber((string)source["rest"]) / 100.0),
                                namesource = (string)source["namesource"],
                                namesourcefull = (string)source["namesourcefull"],
                                imagesource = ImageSource.FromResource(vImageResource),
                                imagelabel = CommUtilsClass.GetCardImageName(vNumber),
                                isadditional = (string)source["isadditional"],
                                namecard = (string)source["namecard"],
                                dateexp = (string)source["dateexp"],
                                iban = (string)source["iban"]
                            });
                            vIndex++;
                        }


                    }
                }
                else
                    vClientError = (string)parsedReply["clienterror"];

                parsedReply = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            };
        }



        /// <summary>
        /// Fetches the last-used payment source into LastPaymentSource at most once. When idsource
        /// already holds a value from an earlier load or from SetLastSource, the method returns
        /// with all outs empty and sends no request.
        /// </summary>
        public static void LoadLastSource(out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = ""; vClientError = ""; vInternalError = "";

            // A null idsource also differs from "", so it skips the request in the same way as a
            // filled one.
            if (LastPaymentSource.idsource != "")
                return;

            var formContent1 = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                new KeyValuePair<string, string>("appdata[method]", "getClientDataCardAccount")
            });

            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver Rec = new Receiver();

            string json = Rec.SendAndReceiveDoc("POST", vAddress, "", formContent1);

            if (CommUtilsClass.VerifyJSON(json) == true)
            {
                JObject parsedReply = JObject.Parse(json);
                vResult = (string)parsedReply["result"];
                if (vResult == "OK")
                {
                    JToken sources = parsedReply["lastsrc"];
                    // If "lastsrc" is missing, indexing the null token throws and the catch leaves
                    // LastPaymentSource unchanged. If it exists without "id", typesource is still
                    // written and idsource becomes null, because the two assignments are made one
                    // after the other.
                    try
                    {
                        LastPaymentSource.typesource = (string)sources["type"];
                        LastPaymentSource.idsource = (string)sources["id"];
                    }
                    catch
                    {
                        ;
                    }
                }
                else
                    vClientError = (string)parsedReply["clienterror"];

                parsedReply = null;
            }
            else
            {
                vInternalError = LocalesClass.GetMessage("NoConnection");
            };
        }


        /// <summary>
        /// Overwrites the shared last source directly; once idsource is non-empty, later
        /// LoadLastSource calls no longer ask the server.
        /// </summary>
        public static void SetLastSource(string typesource, string idsource)
        {
            LastPaymentSource.typesource = typesource;
            LastPaymentSource.idsource = idsource;
        }

        /// <summary>
        /// Returns the index of the item whose idsource equals LastPaymentSource.idsource, or -1
        /// when nothing matches or idsource is "". The loop does not stop at a hit, so with
        /// duplicate ids the last match wins.
        /// </summary>
        public static int FindLastSource(ObservableCollection<InputSourceItemClass> inputSourceItemCollection)
        {
            int vResult = -1;

            if (LastPaymentSource.idsource != "")
            {
                for (int mIndex = 0; mIndex < inputSourceItemCollection.Count; mIndex++)
                {
                    if (inputSourceItemCollection[mIndex].idsource == LastPaymentSource.idsource)
                        vResult = mIndex;
                }
            }

            return vResult;
        }

        /// <summary>
        /// Runs the same search keyed on psource.idsource; a null psource gives -1, and with
        /// duplicate ids the last match wins. Because strings compare by value, a psource with a
        /// null idsource matches an item whose idsource is also null.
        /// </summary>
        public static int FindSelectedSource(ObservableCollection<InputSourceItemClass> inputSourceItemCollection, InputSourceItemClass psource)
        {
            int vResult = -1;

            if (psource != null)
            {
                for (int mIndex = 0; mIndex < inputSourceItemCollection.Count; mIndex++)
                {
                    if (inputSourceItemCollection[mIndex].idsource == psource.idsource)
                        vResult = mIndex;
                }
            }

            return vResult;
        }






    }




    /// <summary>
    /// Loads the client's reference requests into DepositItemClass items through a single static
    /// loader that keeps no state of its own.
    /// </summary>
    class SpravClientClass
    {

        /// <summary>
        /// Clears the collection, posts "spravreqlst" under the key "command" rather than "cmd",
        /// and on "OK" adds one item per request. vCountOper ends equal to the number of items
        /// added, and the outs follow the same convention as the payment-source loaders.
        /// </summary>
        public static void SpravLoad(ObservableCollection<DepositItemClass> SpravItemCollection, out string vResult, out string vClientError, out string vInternalError, out int vCountOper)
        {
            vResult = ""; vClientError = ""; vInternalError = ""; vCountOper = 0;

            SpravItemCollection.Clear();


            var formContent1 = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("appdata[controller]", "ClientSprav"),
                new KeyValuePair<string, string>("appdata[method]", "showSpravRequests"),
                new KeyValuePair<string, string>("command", "spravreqlst")
            });

            string vAddress = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver Rec = new Receiver();

            string json = Rec.SendAndReceiveDoc("POST", vAddress, "", formContent1);

            // Besides passing VerifyJSON, the reply must have its first "{" within the first three
            // characters or contain none, since IndexOf then returns -1, which is below 3. The
            // single & evaluates both checks.
            if (CommUtilsClass.VerifyJSON(json) == true & json.IndexOf("{") < 3)
            {
                JObject parsedReply = JObject.Parse(json);
                vResult = (string)parsedReply["result"];
                if (vResult == "OK")
                {
                    int vCount = 0;
                    JArray parsedRequests = null;
                    try
                    {
                        parsedRequests = (JArray)parsedReply["requests"];
                        vCount = parsedRequests.Count;
                    }
                    catch
                    {
                        parsedRequests = null;
                        vCount = 0;
                    }
                    // The counter and the collection are reset again here, so after an "OK" reply
                    // the collection holds only this reply's requests.
                    vCountOper = 0;
                    SpravItemCollection.Clear();
                    for (int mIndex = 0; mIndex < vCount; mIndex++)
                    {
                        JToken szRequest = parsedRequests[mIndex];
                        vCountOper = vCountOper + 1;
                        // oinrb24 carries a picture flag: "1" when statcode is "101", and "0"
                        // otherwise, including when statcode is missing.
                        string vPicture = "0";
                        if (((string)szRequest["statcode"]) != null && ((string)szRequest["statcode"]) == "101")
                            vPicture = "1";
                        // No filter applies, so _currnumber equals the collection position.
                        // docdate joins date and time with a space, amount is always "0.00", and
                        // isOn starts false.
                        SpravItemCollection.Add(new DepositItemClass
                        {
                            _currnumber = mIndex,
                            id = (string)szRequest["opId"],
                            type = (string)szRequest["optype"],
                            name = (string)szRequest["opname"],
                            docdate = (string)szRequest["date"] + " " + (string)szRequest["time"],
                            info = (string)szRequest["info"],
                            status = (string)szRequest["statcode"],
                            oinrb24 = vPicture,
                            amount = "0.00",
                            isOn = false
                        });
                    }
                }
                else
                    vClientError = (string)parsedReply["clienterror"];

                parsedReply = null;
            }
            else
            {
                // Any reply rejected by the check above, including one whose first "{" comes too
                // late, is reported as the localized "NoConnection" message with vResult left "".
                vInternalError = LocalesClass.GetMessage("NoConnection");
            };
        }

    }
}
