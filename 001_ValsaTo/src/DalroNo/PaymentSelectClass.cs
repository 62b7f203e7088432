/*
 * Wraps the server calls behind the payment screens: the client's payment menu, payment search,
 * saved addresses, region, city and category lists, and a card-to-card (P2P) payment sequence.
 * Each method builds a form-encoded POST carrying appdata[controller] and appdata[method], sends
 * it through Receiver.SendAndReceiveDoc to ConfigClass.ServerAddress with the session ticket, and
 * reads a JSON reply whose "result" field decides the branch. Outcomes come back in three out
 * strings: vResult holds the server result, vClientError the server's clienterror text when the
 * result is not OK, and vInternalError a localized NoConnection message when the reply is not
 * valid JSON. List loaders clear and refill an ObservableCollection the caller owns, and the menu
 * add and remove calls reload that menu on success. The P2P methods' outputs match later inputs:
 * the merchant id and key feed the transaction call, whose id and status feed the final page call.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Collections.Generic;

namespace DalroNo
{
    /// <summary>
    /// A holder of static request methods with no fields, so calls share no state here beyond the
    /// ConfigClass address and ticket read at call time, and each call creates its own Receiver.
    /// </summary>
    internal class PaymentSelectClass
    {
        /// <summary>
        /// Loads the client's payment menu (ClientMenuPayment/getMenuPayments) into the given
        /// collection. The collection is cleared only after an OK reply, so on a server or
        /// connection error the caller's existing items stay in place. Each entry that is added
        /// gets isOn true.
        /// </summary>
        public static void PaymentSelectLoad(ObservableCollection<PaymentSelectItemClass> paymentSelectItemCollection,
            out string vResult, out string vClientError, out string vInternalError)
        {
            // All outputs start empty so a caller can test each one for "" whatever branch runs;
            // at most one of vClientError and vInternalError is filled.
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The body names only the controller and the method; the one client-specific value in
            // this request is the ticket in the URL.
            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientMenuPayment"),
                new KeyValuePair<string, string>("appdata[method]", "getMenuPayments")});

            // The URL is built by plain concatenation, so the ticket follows "id=" directly and
            // ServerAddress has to end where a query parameter can begin.
            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            // Any reply that VerifyJSON rejects is reported as NoConnection through
            // vInternalError, and JObject.Parse is never reached for it.
            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                // A missing "result" key gives a null token, which casts to a null string, fails
                // the OK test and sends control to the clienterror branch.
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    // A missing "payments" key casts to a null JArray, so reading Count throws; a
                    // value that is not an array makes the cast itself throw. Either way the catch
                    // leaves a count of zero, and the menu ends up cleared and empty.
                    try
                    {
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["payments"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    // Clearing happens only once the reply is known to be OK, so the refill below
                    // replaces the old list in a single pass.
                    paymentSelectItemCollection.Clear();
                    // vCurrNumber counts only entries that were added, so numbering has no gaps
                    // when an entry is skipped. For example, if entries 0 and 2 convert but entry
                    // 1 throws, the added items get _currnumber 0 and 1.
                    int vCurrNumber = 0;
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        string vparamname = "";
                        string vparamvalue = "";
                        // If reading the parameter throws, for example when its value is an object
                        // or an array, the empty default stays. A key that is simply missing
                        // yields null, because casting a null token to string returns null.
                        try { vparamname = (string)vsitem["paramname"]; } catch { }
                        try { vparamvalue = (string)vsitem["paramvalue"]; } catch { }

                        // A throw while converting sid, eid, vid or name drops that one entry
                        // instead of ending the load. Missing keys do not throw; they become null
                        // fields.
                        try
                        {
                            paymentSelectItemCollection.Add(new PaymentSelectItemClass()
                            {
                                _currnumber = vCurrNumber,
                                _notnumber = 0,
                                sid = (string)vsitem["sid"],
                                eid = (string)vsitem["eid"],
                                vid = (string)vsitem["vid"],
                                name = (string)vsitem["name"],
                                paramname = vparamname,
                                paramvalue = vparamvalue,
                                isOn = true
                            });
                            vCurrNumber++;
                        }
                        catch { }
                    }
                }
                else
                {
                    // The server's clienterror text is passed through as is; if the key is absent
                    // the output becomes null rather than "".
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Searches payments (PaymentSearchMB/getPaymentSearch) by free text plus category, region,
        /// city, common and recommended filters, and fills the collection from the "results" array.
        /// The filter strings are sent as given. pselfitem may be null, in which case the category
        /// filter is sent empty.
        /// </summary>
        public static void PaymentSelectAllLoad(ObservableCollection<PaymentSelectItemClass> paymentSelectAllItemCollection, SprItemClass pselfitem, string vTextPaymentSearch,
            string pRegionId, string pCityId, string pCommonId, string pIsRecommended,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            string vWorktrendid = "";
            // A null selected category becomes an empty worktrendid, and the field is still
            // included in the request.
            if (pselfitem != null)
            {
                vWorktrendid = pselfitem.id;
            }
            // Text and filters travel as form fields that FormUrlEncodedContent URL-encodes, so
            // spaces and non-Latin characters in the search text need no escaping here.
            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSearchMB"),
                new KeyValuePair<string, string>("appdata[method]", "getPaymentSearch"),
                new KeyValuePair<string, string>("text", vTextPaymentSearch),
                new KeyValuePair<string, string>("worktrendid", vWorktrendid),
                new KeyValuePair<string, string>("regionid", pRegionId),
                new KeyValuePair<string, string>("cityid", pCityId),
                new KeyValuePair<string, string>("commonid", pCommonId),
                new KeyValuePair<string, string>("recommended", pIsRecommended)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    try
                    {
                        // Search hits come from "results", not "payments". The same handling for a
                        // missing or non-array value applies: the list is cleared and left empty.
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["results"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    paymentSelectAllItemCollection.Clear();
                    int vCurrNumber = 0;
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        // vIsOn is never reassigned from "0", so vIsON stays false and each search
                        // result is added with isOn false. The menu load, by contrast, sets true
                        // on every item.
                        string vIsOn = "0";
                        string vparamname = "";
                        string vparamvalue = "";
                        bool vIsON = false;
                        try { vparamname = (string)vsitem["paramname"]; } catch { }
                        try { vparamvalue = (string)vsitem["paramvalue"]; } catch { }
                        if (vIsOn != "0") { vIsON = true; }
                        try
                        {
                            // Besides the menu fields, search items carry vname as nameext, the
                            // category picture and emblem, and typepayment. A throw on any of
                            // these skips the entry and leaves vCurrNumber unchanged.
                            paymentSelectAllItemCollection.Add(new PaymentSelectItemClass()
                            {
                                _currnumber = vCurrNumber,
                                _notnumber = 0,
                                sid = (string)vsitem["sid"],
                                eid = (string)vsitem["eid"],
                                vid = (string)vsitem["vid"],
                                name = (string)vsitem["name"],
                                nameext = (string)vsitem["vname"],
                                paramname = vparamname,
                                paramvalue = vparamvalue,
                                pictureworktrend = (string)vsitem["pictureworktrend"],
                                emblemaimage = (string)vsitem["emblemaworktrend"],
                                typepayment = (string)vsitem["typepayment"],
                                isOn = vIsON
                            }) ;
                            vCurrNumber++;
                        }
                        catch { }
                    }
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Removes one payment from the client's menu (removePaymentFromMenu), then on OK reloads
        /// the menu into the collection so it shows the server's state. pselfitem and its name must
        /// be non-null, because the name is used before any request is sent.
        /// </summary>
        public static void DeleteFavoriteLoad(ObservableCollection<PaymentSelectItemClass> paymentSelectItemCollection, PaymentSelectItemClass pselfitem,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // The payment goes as a hand-built JSON object holding name, sid, eid and vid. Double
            // quotes are removed from the name so it stays inside its string literal; for example,
            // the name Home "Net" is sent as "name":"Home Net".
            string fPaymentJSON = "{ \"name\":\"" + pselfitem.name.Replace("\"", "") + "\"," +
                "\"sid\":\"" + pselfitem.sid + "\"," +
                "\"eid\":\"" + pselfitem.eid + "\"," +
                "\"vid\":\"" + pselfitem.vid + "\"}";
            // The JSON is the value of one form field named payment, so it is URL-encoded on top
            // of its own JSON quoting.
            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientMenuPayment"),
                new KeyValuePair<string, string>("appdata[method]", "removePaymentFromMenu"),
                new KeyValuePair<string, string>("payment", fPaymentJSON)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    // The reload writes to the same out parameters, so the final outputs describe
                    // the reload, not the removal. If the removal returns OK but the reload reply
                    // is not JSON, vResult ends as "" and vInternalError holds the NoConnection
                    // message.
                    PaymentSelectLoad(paymentSelectItemCollection, out vResult, out vClientError, out vInternalError);
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Adds pselfitem to the client's menu (addPaymenttoMenu) and reloads the menu on OK. The
        /// outputs are handled the same way as in DeleteFavoriteLoad, and pselfitem.name must be
        /// non-null.
        /// </summary>
        public static void AddFavoriteLoad(ObservableCollection<PaymentSelectItemClass> paymentSelectItemCollection, PaymentSelectItemClass pselfitem,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            // Unlike the removal body, this JSON also carries paramname and paramvalue, so the
            // added entry keeps its parameter pair. A null paramname concatenates as empty, giving
            // "paramname":"".
            string fPaymentJSON = "{ \"name\":\"" + pselfitem.name.Replace("\"", "") + "\"," +
                "\"sid\":\"" + pselfitem.sid + "\"," +
                "\"eid\":\"" + pselfitem.eid + "\"," +
                "\"vid\":\"" + pselfitem.vid + "\"," +
                "\"paramname\":\"" + pselfitem.paramname + "\"," +
                "\"paramvalue\":\"" + pselfitem.paramvalue + "\"}";
            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "ClientMenuPayment"),
                new KeyValuePair<string, string>("appdata[method]", "addPaymenttoMenu"),
                new KeyValuePair<string, string>("payment", fPaymentJSON)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    // On OK the menu is refreshed from the server, and the refresh's outputs
                    // replace this call's result and error strings.
                    PaymentSelectLoad(paymentSelectItemCollection, out vResult, out vClientError, out vInternalError);
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Loads the client's saved addresses (Payment/getClientAddressData) from the "address"
        /// array. The entries are not wrapped in a per-item try/catch, so a conversion error in any
        /// field propagates to the caller after the collection has already been cleared and partly
        /// refilled.
        /// </summary>
        public static void PaymentClientAddressLoad(ObservableCollection<ClientAddressItemClass> paymentAddressItemCollection,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "getClientAddressData")
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    try
                    {
                        // A missing or non-array "address" value leaves the address list cleared
                        // and empty.
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["address"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    paymentAddressItemCollection.Clear();
                    // _currnumber is the array index x, because no entry is skipped in this loop.
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        // The full name is last, first and middle joined by single spaces. A
                        // missing part concatenates as empty, so lastname A, firstname B and no
                        // middlename give "A B " with a trailing space.
                        string vfio = (string)vsitem["lastname"] + " " + (string)vsitem["firstname"] + " " + (string)vsitem["middlename"];
                        paymentAddressItemCollection.Add(new ClientAddressItemClass()
                        {
                            _currnumber = x,
                            id = (string)vsitem["id"],
                            city = (string)vsitem["city"],
                            address = (string)vsitem["address"],
                            lastname = (string)vsitem["lastname"],
                            firstname = (string)vsitem["firstname"],
                            middlename = (string)vsitem["middlename"],
                            regionid = (string)vsitem["regionid"],
                            cityid = (string)vsitem["cityid"],
                            fio = vfio
                        });
                    }

                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Loads regions (getClientRegionData) from the "region" array into id and name items. Each
        /// entry's iscity value is kept as text in nameext.
        /// </summary>
        public static void PaymentClientRegionLoad(ObservableCollection<SprItemClass> paymentRegionCollection,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "getClientRegionData")
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    try
                    {
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["region"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    paymentRegionCollection.Clear();
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        paymentRegionCollection.Add(new SprItemClass()
                        {
                            _currnumber = x,
                            id = (string)vsitem["id"],
                            name = (string)vsitem["name"],
                            nameext = (string)vsitem["iscity"]
                        });
                    }
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Loads the cities of vRegionId (getClientCityData) from the "city" array into plain id
        /// and name items. The region id is sent as given, and _currnumber follows the array index.
        /// </summary>
        public static void PaymentClientCityLoad(ObservableCollection<SprItemClass> paymentCityCollection, string vRegionId,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "getClientCityData"),
                new KeyValuePair<string, string>("regionid", vRegionId)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    try
                    {
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["city"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    paymentCityCollection.Clear();
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        paymentCityCollection.Add(new SprItemClass()
                        {
                            _currnumber = x,
                            id = (string)vsitem["id"],
                            name = (string)vsitem["name"]
                        });
                    }
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Sends one address to setClientAddressData, with vAddressId as addrid and vCommand as
        /// optype. The other parameters map to server fields as follows: vCityName to regionname,
        /// vBuild to house, vCorp to block, vFlat to flat, and the three name parts to lname, fname
        /// and pname. No collection is refreshed here; PaymentClientAddressLoad does that on its
        /// own.
        /// </summary>
        public static void PaymentAddressSave(string vAddressId, string vRegionid, string vCityid, string vCityName,
            string vStreetId, string vStreetName, string vBuild, string vCorp, string vFlat, 
            string vLastName, string vFirstName, string vMiddleName, string vCommand,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "setClientAddressData"),
                new KeyValuePair<string, string>("addrid", vAddressId),
                new KeyValuePair<string, string>("regionid", vRegionid),
                new KeyValuePair<string, string>("cityid", vCityid),
                new KeyValuePair<string, string>("regionname", vCityName),
                new KeyValuePair<string, string>("streetid", vStreetId),
                new KeyValuePair<string, string>("streetname", vStreetName),
                new KeyValuePair<string, string>("house", vBuild),
                new KeyValuePair<string, string>("block", vCorp),
                new KeyValuePair<string, string>("flat", vFlat),
                new KeyValuePair<string, string>("lname", vLastName),
                new KeyValuePair<string, string>("fname", vFirstName),
                new KeyValuePair<string, string>("pname", vMiddleName),
                new KeyValuePair<string, string>("optype", vCommand)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                // Only a non-OK result is acted on; on OK, vResult carries "OK" back and both
                // error strings stay empty.
                if (vResult != "OK")
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Deletes the address with vAddressId through deleteClientAddressData. Like the save, it
        /// reports status only and leaves any address collection as it was.
        /// </summary>
        public static void PaymentAddressDelete(string vAddressId, out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "deleteClientAddressData"),
                new KeyValuePair<string, string>("addrid", vAddressId)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Loads payment categories (getClientPaymentGroupWorktrendData) from the "worktrend"
        /// array, taking each icon from "emblema" into pictureworktrend, then appends one extra
        /// category built locally with a fixed id and icon and the localized PaymentCategory name.
        /// </summary>
        public static void PaymentClientWorktrendLoad(ObservableCollection<SprItemClass> paymentWorktrendCollection,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "getClientPaymentGroupWorktrendData")
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    int vcntArr = 0;
                    Newtonsoft.Json.Linq.JArray vArr = null;
                    try
                    {
                        vArr = (Newtonsoft.Json.Linq.JArray)vjResult["worktrend"];
                        vcntArr = vArr.Count;
                    }
                    catch
                    {
                        vcntArr = 0;
                        vArr = null;
                    }
                    paymentWorktrendCollection.Clear();
                    // Server categories get _currnumber 0 to n-1, and the locally added entry
                    // after the loop takes n, the next free index; with three server categories it
                    // becomes number 3. It is added even when the array is missing, and is then
                    // number 0.
                    for (int x = 0; x < vcntArr; x++)
                    {
                        var vsitem = vArr[x];
                        paymentWorktrendCollection.Add(new SprItemClass()
                        {
                            _currnumber = x,
                            id = (string)vsitem["id"],
                            name = (string)vsitem["name"],
                            pictureworktrend = (string)vsitem["emblema"]
                        });
                    }
                    //add category all
                    paymentWorktrendCollection.Add(new SprItemClass()
                    {
                        _currnumber = vcntArr,
                        id = "99999",
                        name = LocalesClass.GetMessage("PaymentCategory"),
                        pictureworktrend = "f51e"
                    });

                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Checks a card for P2P use (PaymentSchedule/verifyCardForP2P with cmd ver). On OK it
        /// returns the server's desc text; vDesc stays "" on any other outcome, and becomes null if
        /// an OK reply has no desc.
        /// </summary>
        public static void PaymentCardP2PVerify(string vCardId,
            out string vResult, out string vClientError, out string vInternalError,
            out string vDesc)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            vDesc = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                new KeyValuePair<string, string>("appdata[method]", "verifyCardForP2P"),
                new KeyValuePair<string, string>("cardid", vCardId),
                new KeyValuePair<string, string>("cmd", "ver")
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    vDesc = (string)vjResult["desc"];
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Fetches the merchant id and key (getMerchantTranserFromCard with cmd merchanttocard).
        /// Both stay "" unless the result is OK, and a key missing from an OK reply makes that
        /// output null.
        /// </summary>
        public static void PaymentCardP2PGetMerchant(
            out string vResult, out string vClientError, out string vInternalError,
            out string vMerchantId, out string vMerchantKey)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            vMerchantId = "";
            vMerchantKey = "";


            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "getMerchantTranserFromCard"),
                new KeyValuePair<string, string>("cmd", "merchanttocard")
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    vMerchantId = (string)vjResult["merchantid"];
                    vMerchantKey = (string)vjResult["merchantkey"];
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Starts a P2P payment (StartPaymentCreateP2P) with the merchant id and key, amount,
        /// description and the success and failure return URLs. On OK it returns the transaction
        /// id, its status and url_pay. The lang field is the current locale lowercased, so
        /// ConfigClass.locale must be non-null.
        /// </summary>
        public static void PaymentCardP2PCreateTransaction(string vMerchantId, string vMerchantKey,
            string vAmount, string vDesc, 
            string vHttpOk, string vHTTPError,
            out string vResult, out string vClientError, out string vInternalError,
            out string vTransactionId, out string vStatus, out string vHTTPTransaction)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            vTransactionId = "";
            vStatus = "";
            vHTTPTransaction = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "Payment"),
                new KeyValuePair<string, string>("appdata[method]", "StartPaymentCreateP2P"),
                new KeyValuePair<string, string>("merchantid", vMerchantId),
                new KeyValuePair<string, string>("merchantkey", vMerchantKey),
                new KeyValuePair<string, string>("amount", vAmount),
                new KeyValuePair<string, string>("desc", vDesc),
                new KeyValuePair<string, string>("url_ok", vHttpOk),
                new KeyValuePair<string, string>("url_bad", vHTTPError),
                new KeyValuePair<string, string>("lang", ConfigClass.locale.ToLower())
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult == "OK")
                {
                    // These three values are read only on OK, and any missing key becomes null
                    // rather than "".
                    vTransactionId = (string)vjResult["id"];
                    vStatus = (string)vjResult["status"];
                    vHTTPTransaction = (string)vjResult["url_pay"];
                }
                else
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }

        /// <summary>
        /// Records the P2P payment against the card (PaymentSchedule/createPaymentP2P with cmd
        /// P2P). The description is sent as destination, and the transaction id and status as
        /// idagregator and statusid. Only the result status comes back.
        /// </summary>
        public static void PaymentCardP2PCreateUrlPage(string vCardId,
            string vAmount, string vDesc, 
            string vTransactionId, string vStatus,
            out string vResult, out string vClientError, out string vInternalError)
        {
            vResult = "";
            vClientError = "";
            vInternalError = "";

            FormUrlEncodedContent vhttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
                new KeyValuePair<string, string>("appdata[method]", "createPaymentP2P"),
                new KeyValuePair<string, string>("cmd", "P2P"),
                new KeyValuePair<string, string>("cardid", vCardId),
                new KeyValuePair<string, string>("amountpay", vAmount),
                new KeyValuePair<string, string>("destination", vDesc),
                new KeyValuePair<string, string>("idagregator", vTransactionId),
                new KeyValuePair<string, string>("statusid", vStatus)
            });

            string vUrl = ConfigClass.ServerAddress + "id=" + ConfigClass.ticket;
            Receiver vReceiver = new Receiver();

            string vReceiverContent = vReceiver.SendAndReceiveDoc("POST", vUrl, "", vhttpContent);

            if (CommUtilsClass.VerifyJSON(vReceiverContent))
            {
                var vjResult = Newtonsoft.Json.Linq.JObject.Parse(vReceiverContent);
                vResult = (string)vjResult["result"];
                if (vResult != "OK")
                {
                    vClientError = (string)vjResult["clienterror"];
                }
                vjResult = null;
            }
            else
                vInternalError = LocalesClass.GetMessage("NoConnection");
        }
    }
}
